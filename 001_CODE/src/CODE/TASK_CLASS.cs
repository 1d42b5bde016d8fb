namespace CODE
{
    /// <summary>
    /// Warning and alarm handlers get the source data center, event index and whether the event
    /// turned on or off.
    /// </summary>
    public delegate void WarningDelegate(AbstractDataCenterClass DataCenter,
                                       int EventIndex,
                                       bool OnOFF);

    public delegate void AlarmDelegate(AbstractDataCenterClass DataCenter,
                                       int EventIndex,
                                       bool OnOFF);

    public delegate void ConnecyDelegate(AbstractDataCenterClass Me);

    public delegate void DisConnecyDelegate(AbstractDataCenterClass Me);

    public delegate void ReceiveDataDelagte(System.Net.Sockets.Socket  MySocket ,  byte[] Data);
}
