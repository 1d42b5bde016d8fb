/*
 * Start loads the settings, chooses the link type from the ConnectType text, opens the event
 * database and builds one manage object per configured machine. Each machine's connect,
 * disconnect, alarm and warning callbacks are routed to handlers that write a timestamped row with
 * the machine index, event index, on/off flag and kind. When the web server is enabled, incoming
 * socket data is offered to the machine whose ID matches the first byte, and its reply is sent
 * back. A worker thread loops over the machines, running each one's step commands through
 * DoCommand and feeding the results to ProcessControl. Stop clears the flag and joins the thread
 * before stopping the server and disconnecting the link.
 */
using System.Net.Sockets;

namespace UPSMonitorService
{
    /// <summary>
    /// 服務的引擎: 依設定建立連線與每台機器的資料中心, 以工作執行緒逐步執行其指令,
    /// 記錄事件到 Event.mdb, 並在 WebServer Enable 時以 JBUS 回應 TCP 用戶端.
    /// </summary>
    class DataCenterClass
    {
        // 事件種類 (Event 表的 Kind 欄)
        public const int KindConnect = 0;
        public const int KindDisConnect = 1;
        public const int KindAlarm = 2;
        public const int KindWarning = 3;

        public Setting MySetting = new Setting();
        public LanbeRix.ModelClass MyLink;
        public CODE.UPSMEGAManageClass[] MyDataCenter = new CODE.UPSMEGAManageClass[0];
        private CODE.EventDataBase MyEventDataBase = new CODE.EventDataBase();
        private CODE.SocketServer MyServer;
        private System.Threading.Thread MyThread;
        /// <summary>
        /// Written by the thread that calls Start and Stop and read by the worker loop; volatile
        /// makes the change visible so Run can end.
        /// </summary>
        private volatile bool Going;

        public void Start(string InPath)
        {
            MySetting.SetPath(InPath);
            MySetting.LoadSetting();
            switch (MySetting.ConnectType)
            {
                case "RS232": MyLink = new LanbeRix.RS232(MySetting.ConnectSetting); break;
                case "USB": MyLink = new LanbeRix.USB(MySetting.ConnectSetting); break;
                case "RJ45": MyLink = new LanbeRix.RJ45(MySetting.ConnectSetting); break;
                case "ATSUSB": MyLink = new LanbeRix.ATSUSB(MySetting.ConnectSetting); break;
                // An unknown type returns before the database, machines, server or thread are set
                // up, so a later Stop finds MyThread and MyServer null.
                default:
                    System.Console.WriteLine("Unknown Connect Type:" + MySetting.ConnectType);
                    return;
            }
            MyEventDataBase.Init(InPath + "\\Event.mdb");

            MyDataCenter = new CODE.UPSMEGAManageClass[MySetting.MachineCount];
            for (int i = 0; i < MyDataCenter.Length; i++)
            {
                // MachineID and MachineName are indexed up to MachineCount - 1, and each ID is
                // cast to byte, which keeps its low 8 bits.
                MyDataCenter[i] = new CODE.UPSMEGAManageClass((byte)MySetting.MachineID[i]);
                MyDataCenter[i].MyName = MySetting.MachineName[i];
                MyDataCenter[i].MyIndex = i;
                MyDataCenter[i].ConnectEvent = OnConnect;
                MyDataCenter[i].DisConnectEvent = OnDisConnect;
                MyDataCenter[i].AlarmEvent = OnAlarm;
                MyDataCenter[i].WarningEvent = OnWarning;
            }

            // The receive handler searches MyDataCenter, so the machines are built before the
            // server starts.
            if (MySetting.WebServerEnable)
            {
                MyServer = new CODE.SocketServer();
                MyServer.ReceiveDataEvent += OnServerReceive;
                MyServer.StartService(InPath);
            }

            // Going is set before the thread starts so that Run's first check sees true.
            Going = true;
            MyThread = new System.Threading.Thread(Run);
            MyThread.Start();
        }

        public void Stop()
        {
            Going = false;
            if (MyThread != null)
                MyThread.Join();
            if (MyServer != null)
                MyServer.StopService();
            if (MyLink != null)
                MyLink.DisConnect();
        }

        private void Run()
        {
            // Going is checked only after a full pass over all machines, so Stop waits for that
            // pass to finish, including any Sleep steps.
            while (Going)
            {
                foreach (CODE.UPSMEGAManageClass DataCenter in MyDataCenter)
                {
                    // 連線共用: 一台機器從 Send 到 Receive 的交換做完, 另一台才能用連線
                    do
                    {
                        // The step command is fetched, run on the link, and its result handed to
                        // ProcessControl, which moves Stage on and decides whether this machine
                        // keeps the link for another step.
                        DataCenter.ProcessControl(DoCommand(DataCenter, DataCenter.GetStepCommand()));
                    }
                    while (DataCenter.Stage == "WaitReceiveRead" || DataCenter.Stage == "ReceiveRead");
                }
            }
        }

        /// <summary>
        /// Carries out one step command on the link and gives back the result ProcessControl takes.
        /// </summary>
        public string DoCommand(CODE.UPSMEGAManageClass DataCenter, string Command)
        {
            // Commands take the form Name;argument, so "Sleep;500" puts 500 in Part[1] and sleeps
            // 500 ms; unrecognised names fall through and return an empty string.
            string[] Part = Command.Split(';');
            switch (Part[0])
            {
                case "TestConnect":
                    bool Connect = MyLink.GetIsConnect;
                    // Callbacks fire only when the link state differs from the machine's stored
                    // flag, so each transition writes one database row; this is the only command
                    // whose result is not empty.
                    if (Connect != DataCenter.MachineConnect)
                    {
                        DataCenter.MachineConnect = Connect;
                        if (Connect && DataCenter.ConnectEvent != null)
                            DataCenter.ConnectEvent(DataCenter);
                        else if (!Connect && DataCenter.DisConnectEvent != null)
                            DataCenter.DisConnectEvent(DataCenter);
                    }
                    return Connect ? "true" : "false";
                case "Connect":
                    MyLink.Connect();
                    // The link setup bytes are sent on the first Connect step; once IsSetting is
                    // true, later Connect steps skip them.
                    if (!MyLink.IsSetting)
                    {
                        MyLink.SendByte(MyLink.GetMakeLinkSetByte());
                        MyLink.IsSetting = true;
                    }
                    break;
                case "Sleep":
                    System.Threading.Thread.Sleep(System.Convert.ToInt32(Part[1]));
                    break;
                case "Send":
                    // 另一台機器已中斷的連線不再寫入, 這台會收不到回應
                    if (MyLink.GetIsConnect)
                        MyLink.SendByte(DataCenter.GetSendByte());
                    break;
                case "Receive":
                    // The buffer starts empty and GetReceive fills it through ref; whatever it
                    // leaves, even nothing, is passed to InData.
                    byte[] Buffer = new byte[0];
                    MyLink.GetReceive(ref Buffer);
                    DataCenter.InData(Buffer);
                    break;
                case "DisConnect":
                    MyLink.DisConnect();
                    break;
            }
            return "";
        }

        private void OnServerReceive(Socket MySocket, byte[] Data)
        {
            foreach (CODE.UPSMEGAManageClass DataCenter in MyDataCenter)
            {
                byte[] Reply = new byte[0];
                // The first byte is matched against each machine's ID, and every matching machine
                // whose DataInAndMakeSendByte returns true sends its own reply.
                if (DataCenter.MyID == Data[0] && DataCenter.DataInAndMakeSendByte(Data, ref Reply))
                    MySocket.Send(Reply);
            }
        }

        private void OnConnect(CODE.AbstractDataCenterClass Me)
        {
            // Connect and disconnect rows use event index 0 and carry true or false in the on/off
            // column.
            MyEventDataBase.WriteDataBase(System.DateTime.Now, Me.MyIndex, 0, true, KindConnect);
        }
        private void OnDisConnect(CODE.AbstractDataCenterClass Me)
        {
            MyEventDataBase.WriteDataBase(System.DateTime.Now, Me.MyIndex, 0, false, KindDisConnect);
        }
        private void OnAlarm(CODE.AbstractDataCenterClass DataCenter, int EventIndex, bool OnOFF)
        {
            MyEventDataBase.WriteDataBase(System.DateTime.Now, DataCenter.MyIndex, EventIndex, OnOFF, KindAlarm);
        }
        private void OnWarning(CODE.AbstractDataCenterClass DataCenter, int EventIndex, bool OnOFF)
        {
            MyEventDataBase.WriteDataBase(System.DateTime.Now, DataCenter.MyIndex, EventIndex, OnOFF, KindWarning);
        }
    }
}
