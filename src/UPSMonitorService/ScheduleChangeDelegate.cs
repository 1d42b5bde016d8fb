using System.Net.Sockets;
using CODE;
using System.Windows.Forms;

namespace UPSMonitorService
{
    /// <summary>
    /// Callback with no arguments used to report a schedule change.
    /// </summary>
    public delegate void ScheduleChangeDelegate();
}
