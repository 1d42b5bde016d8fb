using System.ServiceProcess;
using SysXml;
using CODE;


namespace UPSMonitorService
{
    /// <summary>
    /// Takes no arguments, so handlers get no details of the change.
    /// </summary>
    public delegate void ScheduleChangeDelegate();
}
