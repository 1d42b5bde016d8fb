/*
 * Runs Service1 as a console process when started interactively, and otherwise under the Windows
 * service controller.
 */
using System.ServiceProcess;

namespace UPSMonitorService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            if (System.Environment.UserInteractive)
            {
                Service1 service = new Service1();
                string[] args = { "a", "b" }; 
                service.start(args); 
                System.Console.WriteLine("the service is started"); 

                // Blocks until a line is entered, keeping the service running until stop is
                // called.
                System.Console.ReadLine(); 

                service.stop(); 
                System.Console.WriteLine("the service is stopped"); 
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
				{
					new Service1()
				};
                // Blocks while the service control manager drives the service.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
