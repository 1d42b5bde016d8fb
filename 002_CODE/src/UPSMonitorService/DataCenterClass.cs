using System.Net.Sockets;
using System.Windows.Forms;
using InerFace;

namespace UPSMonitorService
{
}
