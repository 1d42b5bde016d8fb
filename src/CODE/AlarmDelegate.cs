/*
 * Declares callback signatures: alarm and warning callbacks get a data center, an event index and
 * an on/off flag, connect callbacks get the data center, and socket receive gets raw bytes.
 */
using System.Net.Sockets;

namespace CODE
{
    public delegate void AlarmDelegate(AbstractDataCenterClass DataCenter, int EventIndex, bool OnOFF);
    public delegate void WarningDelegate(AbstractDataCenterClass DataCenter, int EventIndex, bool OnOFF);
    public delegate void ConnecyDelegate(AbstractDataCenterClass Me);
    public delegate void DisConnecyDelegate(AbstractDataCenterClass Me);
    public delegate void DoneDelegate(int Res , CommandClass Val);

    public delegate void ReceiveDataDelagte(Socket MySocket, byte[] Data);
}
