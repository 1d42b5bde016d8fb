using System.ServiceProcess;

namespace UPSMonitorService
{
    /// <summary>
    /// The service: ServiceBase.Run and the interactive start/stop both reach OnStart/OnStop.
    /// </summary>
    public class Service1 : ServiceBase
    {
        private DataCenterClass MyDataCenter = new DataCenterClass();

        public Service1()
        {
            ServiceName = "UPSMonitorService";
        }
        /// <summary>
        /// OnStart and OnStop are protected, so these wrappers let a host outside the service
        /// controller run the same start and stop.
        /// </summary>
        public void start(string[] args)
        {
            OnStart(args);
        }
        public void stop()
        {
            OnStop();
        }
        protected override void OnStart(string[] args)
        {
            // 設定檔與資料庫都在程式所在的資料夾
            MyDataCenter.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        }
        protected override void OnStop()
        {
            MyDataCenter.Stop();
        }
    }
}
