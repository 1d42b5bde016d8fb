/*
 * Holds the UPS monitor service's settings as public fields with built-in defaults and moves them
 * to and from four text files in the folder given to SetPath: Set.imy, Config.imy, Panel.imy and
 * Argument.imy. Each loader returns early and leaves the current values when its file is missing.
 * Loaders read values by line position, not by key name. They take the text after the first colon,
 * or the whole line for values the savers write without a key, so each Save method and its Load
 * method must keep the same line order. Argument.imy holds three passwords encrypted with
 * CODE.Security under a time string that is stored, itself encrypted, in the same file.
 */
namespace UPSMonitorService
{
    public class Setting
    {
        /// <summary>
        /// Folder for every .imy file; while it is empty the paths become "\Set.imy" and so on.
        /// </summary>
        private string StartPath = "";
        public string ConnectType = "RS232";
        public string ConnectSetting = "COM1,38400";
        public int MachineCount = 1;
        /// <summary>
        /// Set.imy always holds this many ID lines and name lines regardless of MachineCount, since
        /// both LoadSetIMY and SaveSetIMY loop to MaxMachineCount.
        /// </summary>
        public int MaxMachineCount = 64;
        /// <summary>
        /// Only four defaults here; LoadSetIMY and SaveSetIMY grow both arrays to MaxMachineCount.
        /// </summary>
        public int[] MachineID = new int[] { 1, 2, 3, 4 };
        public string[] MachineName = new string[] { "Machine1", "Machine2", "Machine3", "Machine4" };
        public int DataLiveLong = 3;
        public int LanguageIndex = 1;
        public bool WebServerEnable = false;
        public string WebServerPassword = "change-me";
        public string MailServce = "";
        public int MailPort = 25;
        public bool MailSSL = false;
        public string MailID = "";
        public string MailPassword = "";
        public string MailSendMail = "";
        public string MailReceiveMail = "";
        /// <summary>
        /// Flag arrays are indexed by event number. Config.imy stores each as one line of T/F
        /// characters, one per element: 128 for warnings, 16 for alarms.
        /// </summary>
        public bool[] MailWarningSnedEnable = new bool[128];
        public bool[] MailAlarmSnedEnable = new bool[16];
        public int SMSHost = 0;
        public string SMSID = "";
        public string SMSPassword = "";
        public string PhoneNumber = "";
        public bool[] SMSWarningSnedEnable = new bool[128];
        public bool[] SMSAlarmSnedEnable = new bool[16];
        public bool[] EventToUPSTurnOff = new bool[128];
        public int[] EventToUPSTurnOffDelayTime = new int[128];
        public bool[] EventToPCTurnOff = new bool[128];
        public int[] EventToPCTurnOffDelayTime = new int[128];
        public int DataTimeSpan = 1;
        public int[] MainScreenMeterDataIndex = new int[3];
        public int[] GraphLineIndex = new int[2];
        public int[] MeterArrayIndex = new int[9];
        public bool PowerFailEnableShutdown = true;
        public bool BatteryLowEnableShutdown = true;
        public int PowerFailShutdownDelayTime = 300;
        public int BatteryLowShutdownDelayTime = 300;
        public bool ShutdownPlanPCshutdownEnable = true;
        public bool ShutdownPlanUPSshutdownEnable = true;
        public int PCshutdownDelayTime = 30;
        public int UPSshutdownDelayTime = 30;
        public bool ExeProgramEnable = false;
        public string ExeProgramPath = "";
        public void SetPath(string InPath)
        {
            StartPath = InPath;
        }
        /// <summary>
        /// An exception in one loader, such as a malformed number, stops the loaders after it from
        /// running.
        /// </summary>
        public void LoadSetting()
        {
            LoadSetIMY();
            LoadConfig();
            LoadArgument();
            LoadPanel();

        }
        public void LoadSetIMY()
        {
            int Index = 0;
            if (!CODE.FileTool.CheckFileExits(StartPath + "\\Set.imy"))
            {
                System.Console.WriteLine("Set.imy File Miss");
                return;
            }
            string SetData = CODE.FileTool.ReadFile(StartPath + "\\Set.imy");
            SetData = SetData.Replace("\r", "");
            string[] TmpArrayLine = SetData.Split("\n".ToCharArray());
            string[] TmpArrayData = new string[TmpArrayLine.Length];
            for (int i = 0; i < TmpArrayLine.Length; i++)
            {
                // Only the text between the first and second colon is kept, so "Connect
                // Setting:COM1,38400" gives "COM1,38400" and any later colon cuts the value. A
                // line with no colon leaves null, which Convert.ToInt32 turns into 0.
                string[] KeyValue = TmpArrayLine[i].Split(":".ToCharArray());
                if (KeyValue.Length >= 2)
                {
                    TmpArrayData[i] = KeyValue[1];
                }
            }
            ConnectType = TmpArrayData[0];
            ConnectSetting = TmpArrayData[1];
            MachineCount = System.Convert.ToInt32(TmpArrayData[2]);
            Index = 3;
            MachineID = new int[MaxMachineCount];
            MachineName = new string[MaxMachineCount];
            //讀出通訊代碼
            for (int i = 0; i < MaxMachineCount; i++)
            {
                MachineID[i] = System.Convert.ToInt32(TmpArrayData[Index]);
                Index++;
            }
            //讀出名稱
            for (int i = 0; i < MaxMachineCount; i++)
            {
                // Names are saved without a key, so the whole line is taken, colons included.
                MachineName[i] = TmpArrayLine[Index];
                Index++;
            }
            DataLiveLong = System.Convert.ToInt32(TmpArrayData[Index]);
            Index++;
            LanguageIndex = System.Convert.ToInt32(TmpArrayData[Index]);
            Index++;
            // Only the exact upper-case "TRUE" enables the web server.
            if (TmpArrayData[Index] == "TRUE")
            {
                WebServerEnable = true;
            }
            else
            {
                WebServerEnable = false;
            }
            Index++;
            DataTimeSpan = System.Convert.ToInt32(TmpArrayData[Index]);
        }
        /// <summary>
        /// Writes Set.imy in the line order LoadSetIMY expects; the \r in each \r\n is stripped
        /// again on load.
        /// </summary>
        public void SaveSetIMY()
        {
            string TmpStr = "";
            TmpStr += "Connect Type:" + ConnectType + "\r\n";
            TmpStr += "Connect Setting:" + ConnectSetting + "\r\n";
            TmpStr += "Machine Count:" + MachineCount.ToString() + "\r\n";
            // 預設只有4台, 檔案要寫滿 MaxMachineCount 台
            System.Array.Resize(ref MachineID, MaxMachineCount);
            // Resize pads new slots with 0 for IDs and null for names, and a null name is written
            // as an empty line.
            System.Array.Resize(ref MachineName, MaxMachineCount);
            for (int i = 0; i < MaxMachineCount; i++)
            {
                TmpStr += "Machine ID:" + MachineID[i].ToString() + "\r\n";
            }
            for (int i = 0; i < MaxMachineCount; i++)
            {
                TmpStr += MachineName[i] + "\r\n";
            }
            TmpStr += "Data Live Months:" + DataLiveLong + "\r\n";
            TmpStr += "Language:" + LanguageIndex.ToString() + "\r\n";
            if (WebServerEnable)
            {
                TmpStr += "WebServer Enable:TRUE\r\n";
            }
            else
            {
                TmpStr += "WebServer Enable:FALSE\r\n";
            }

            TmpStr += "Time Span:" + DataTimeSpan.ToString() + "\r\n";
            CODE.FileTool.WriteFile(StartPath + "\\Set.imy", TmpStr);
        }
        /// <summary>
        /// Config.imy holds, by file line: 0 mail server, 1 port, 2 SSL, 3 to 5 mail account and
        /// addresses, 6 and 7 mail alarm and warning flags, 8 SMS host, 9 SMS account, 10 phone, 11
        /// and 12 SMS alarm and warning flags, 13 to 21 shutdown and program options, and 22
        /// program path. The account, address, phone, flag and path lines are taken whole because
        /// SaveConfig writes them without a key.
        /// </summary>
        public void LoadConfig()
        {
            if (!CODE.FileTool.CheckFileExits(StartPath + "\\Config.imy"))
            {
                System.Console.WriteLine("Config.imy File Miss");
                return;
            }

            string SetData = CODE.FileTool.ReadFile(StartPath + "\\Config.imy");
            SetData = SetData.Replace("\r", "");

            string[] TmpArrayLine = SetData.Split("\n".ToCharArray());
            string[] TmpArrayData = new string[TmpArrayLine.Length];
            for (int i = 0; i < TmpArrayLine.Length; i++)
            {
                string[] KeyValue = TmpArrayLine[i].Split(":".ToCharArray());
                if (KeyValue.Length >= 2)
                {
                    TmpArrayData[i] = KeyValue[1];
                }
            }
            MailServce = TmpArrayData[0];
            MailPort = System.Convert.ToInt32(TmpArrayData[1]);
            if (TmpArrayData[2].Equals("TRUE"))
            {
                MailSSL = true;
            }
            else
            {
                MailSSL = false;
            }

            MailID = TmpArrayLine[3];
            MailSendMail = TmpArrayLine[4];
            MailReceiveMail = TmpArrayLine[5];
            // Character i sets flag i, with T giving true and anything else false. The line must
            // be no longer than the array (16 here), and flags past the end of a shorter line keep
            // their values.
            for (int i = 0; i < TmpArrayLine[6].Length; i++)
            {
                if (TmpArrayLine[6].Substring(i, 1).Equals("T"))
                {
                    MailAlarmSnedEnable[i] = true;
                }
                else
                {
                    MailAlarmSnedEnable[i] = false;
                }
            }
            for (int i = 0; i < TmpArrayLine[7].Length; i++)
            {
                if (TmpArrayLine[7].Substring(i, 1).Equals("T"))
                {
                    MailWarningSnedEnable[i] = true;
                }
                else
                {
                    MailWarningSnedEnable[i] = false;
                }
            }
            SMSHost = System.Convert.ToInt32(TmpArrayData[8]);
            SMSID = TmpArrayLine[9];
            PhoneNumber = TmpArrayLine[10];
            for (int i = 0; i < TmpArrayLine[11].Length; i++)
            {
                if (TmpArrayLine[11].Substring(i, 1).Equals("T"))
                {
                    SMSAlarmSnedEnable[i] = true;
                }
                else
                {
                    SMSAlarmSnedEnable[i] = false;
                }
            }
            for (int i = 0; i < TmpArrayLine[12].Length; i++)
            {
                if (TmpArrayLine[12].Substring(i, 1).Equals("T"))
                {
                    SMSWarningSnedEnable[i] = true;
                }
                else
                {
                    SMSWarningSnedEnable[i] = false;
                }
            }
            // These flags compare with the single letter T, unlike the TRUE/FALSE used for SSL.
            if (TmpArrayData[13] == "T")//PowerFailEnableShutdown
            {
                PowerFailEnableShutdown = true;
            }
            else
            {
                PowerFailEnableShutdown = false;
            }
            if (TmpArrayData[14] == "T")//BatteryLowEnableShutdown
            {
                BatteryLowEnableShutdown = true;
            }
            else
            {
                BatteryLowEnableShutdown = false;
            }
            PowerFailShutdownDelayTime = System.Convert.ToInt32(TmpArrayData[15]);
            BatteryLowShutdownDelayTime = System.Convert.ToInt32(TmpArrayData[16]);
            if (TmpArrayData[17] == "T")
            {
                ShutdownPlanPCshutdownEnable = true;
            }
            else
            {
                ShutdownPlanPCshutdownEnable = false;
            }
            if (TmpArrayData[18] == "T")
            {
                ShutdownPlanUPSshutdownEnable = true;
            }
            else
            {
                ShutdownPlanUPSshutdownEnable = false;
            }
            PCshutdownDelayTime = System.Convert.ToInt32(TmpArrayData[19]);
            UPSshutdownDelayTime = System.Convert.ToInt32(TmpArrayData[20]);
            if (TmpArrayData[21] == "T")
            {
                ExeProgramEnable = true;
            }
            else
            {
                ExeProgramEnable = false;
            }
            ExeProgramPath = TmpArrayLine[22];


            // Writes back the text just read, now with \r removed, so afterwards the file's lines
            // end with \n alone; the content is otherwise the same.
            CODE.FileTool.WriteFile(StartPath + "\\Config.imy", SetData);
        }
        /// <summary>
        /// Writes Config.imy in LoadConfig's order. Account, address, phone and path values go on
        /// bare lines so colons inside them survive reload, and each flag array becomes one T/F
        /// line exactly as long as the array.
        /// </summary>
        public void SaveConfig()
        {

            string TmpStr = "";
            TmpStr += "Mail Servce:" + MailServce + "\r\n";
            TmpStr += "Mail Port:" + MailPort.ToString() + "\r\n";
            if (MailSSL)
            {
                TmpStr += "MAIL SSL:TRUE\r\n";
            }
            else
            {
                TmpStr += "MAIL SSL:FALSE\r\n";
            }
            TmpStr += MailID + "\r\n";
            TmpStr += MailSendMail + "\r\n";
            TmpStr += MailReceiveMail + "\r\n";
            string TmpString = "";
            for (int i = 0; i < MailAlarmSnedEnable.Length; i++)
            {
                if (MailAlarmSnedEnable[i])
                {
                    TmpString += "T";
                }
                else
                {
                    TmpString += "F";
                }
            }
            TmpStr += TmpString + "\r\n";
            TmpString = "";
            for (int i = 0; i < MailWarningSnedEnable.Length; i++)
            {
                if (MailWarningSnedEnable[i])
                {
                    TmpString += "T";
                }
                else
                {
                    TmpString += "F";
                }
            }
            TmpStr += TmpString + "\r\n";

            TmpStr += "SMS Server:" + SMSHost.ToString() + "\r\n";
            TmpStr += SMSID + "\r\n";
            TmpStr += PhoneNumber + "\r\n";
            TmpString = "";
            for (int i = 0; i < SMSAlarmSnedEnable.Length; i++)
            {
                if (SMSAlarmSnedEnable[i])
                {
                    TmpString += "T";
                }
                else
                {
                    TmpString += "F";
                }
            }
            TmpStr += TmpString + "\r\n";
            TmpString = "";
            for (int i = 0; i < SMSWarningSnedEnable.Length; i++)
            {
                if (SMSWarningSnedEnable[i])
                {
                    TmpString += "T";
                }
                else
                {
                    TmpString += "F";
                }
            }
            TmpStr += TmpString + "\r\n";
            if (PowerFailEnableShutdown)
            {
                TmpStr += "PowerFailEnableShutdown:T\r\n";
            }
            else
            {
                TmpStr += "PowerFailEnableShutdown:F\r\n";
            }
            if (BatteryLowEnableShutdown)
            {
                TmpStr += "BatteryLowEnableShutdown:T\r\n";
            }
            else
            {
                TmpStr += "BatteryLowEnableShutdown:F\r\n";
            }
            TmpStr += "PowerFailShutdownDelayTime:" + PowerFailShutdownDelayTime.ToString() + "\r\n";
            TmpStr += "BatteryLowShutdownDelayTime:" + BatteryLowShutdownDelayTime.ToString() + "\r\n";
            if (ShutdownPlanPCshutdownEnable)
            {
                TmpStr += "ShutdownPlanPCshutdownEnable:T\r\n";
            }
            else
            {
                TmpStr += "ShutdownPlanPCshutdownEnable:F\r\n";
            }
            if (ShutdownPlanUPSshutdownEnable)
            {
                TmpStr += "ShutdownPlanUPSshutdownEnable:T\r\n";
            }
            else
            {
                TmpStr += "ShutdownPlanUPSshutdownEnable:F\r\n";
            }
            TmpStr += "PCshutdownDelayTime:" + PCshutdownDelayTime.ToString() + "\r\n";
            TmpStr += "UPSshutdownDelayTime:" + UPSshutdownDelayTime.ToString() + "\r\n";
            if (ExeProgramEnable)
            {
                TmpStr += "ExeProgramEnable:T\r\n";
            }
            else
            {
                TmpStr += "ExeProgramEnable:F\r\n";
            }
            TmpStr += ExeProgramPath + "\r\n";

            CODE.FileTool.WriteFile(StartPath + "\\Config.imy", TmpStr);

        }
        /// <summary>
        /// Every MeterArray value is followed by a comma, so nine values 1 to 9 give
        /// "1,2,3,4,5,6,7,8,9,". That splits into ten items with an empty last one, which LoadPanel
        /// never reads.
        /// </summary>
        public void SavePanel()
        {
            string TmpStr = "";
            string TmpString = "";
            for (int i = 0; i < 3; i++)
            {
                TmpStr += "MainScreenDataIndex" + (i + 1).ToString() + ":" + MainScreenMeterDataIndex[i].ToString() + "\r\n";
            }
            for (int i = 0; i < 2; i++)
            {
                TmpStr += "GraphLineIndex" + (i + 1).ToString() + ":" + GraphLineIndex[i].ToString() + "\r\n";
            }
            TmpString = "";
            for (int i = 0; i < MeterArrayIndex.Length; i++)
            {
                TmpString += MeterArrayIndex[i].ToString() + ",";
            }
            TmpStr += "MeterArray:" + TmpString + "\r\n";
            CODE.FileTool.WriteFile(StartPath + "\\Panel.imy", TmpStr);
        }
        public void LoadPanel()
        {
            if (!CODE.FileTool.CheckFileExits(StartPath + "\\Panel.imy"))
            {
                System.Console.WriteLine("Panel.imy File Miss");
                return;
            }

            string SetData = CODE.FileTool.ReadFile(StartPath + "\\Panel.imy");
            SetData = SetData.Replace("\r", "");
            string[] TmpArrayLine = SetData.Split("\n".ToCharArray());
            string[] TmpArrayData = new string[TmpArrayLine.Length];
            for (int i = 0; i < TmpArrayLine.Length; i++)
            {
                string[] KeyValue = TmpArrayLine[i].Split(":".ToCharArray());
                if (KeyValue.Length >= 2)
                {
                    TmpArrayData[i] = KeyValue[1];
                }
            }
            MainScreenMeterDataIndex[0] = System.Convert.ToInt32(TmpArrayData[0]);
            MainScreenMeterDataIndex[1] = System.Convert.ToInt32(TmpArrayData[1]);
            MainScreenMeterDataIndex[2] = System.Convert.ToInt32(TmpArrayData[2]);
            GraphLineIndex[0] = System.Convert.ToInt32(TmpArrayData[3]);
            GraphLineIndex[1] = System.Convert.ToInt32(TmpArrayData[4]);
            string[] MeterItems = TmpArrayData[5].Split(",".ToCharArray());
            for (int i = 0; i < MeterArrayIndex.Length; i++)
            {
                MeterArrayIndex[i] = System.Convert.ToInt32(MeterItems[i]);
            }

        }
        /// <summary>
        /// Argument.imy holds a time string, encrypted under a fixed key, on its first line. The
        /// next three lines hold the web, mail and SMS passwords, encrypted with that time string
        /// as key. If no 8-character time string is recovered, all three passwords keep their
        /// current values.
        /// </summary>
        public void LoadArgument()
        {
            if (!CODE.FileTool.CheckFileExits(StartPath + "\\Argument.imy"))
            {
                System.Console.WriteLine("Argument.imy File Miss");
                return;
            }

            string SetData = CODE.FileTool.ReadFile(StartPath + "\\Argument.imy");
            SetData = SetData.Replace("\r", "");
            string[] TmpArrayLine = SetData.Split("\n".ToCharArray());
            if (TmpArrayLine.Length == 0 || TmpArrayLine[0].Equals(""))
            {
                return;
            }
            string TemTimeString = CODE.Security.Decrypt(TmpArrayLine[0], "KEY8CHAR");
            // DES needs an 8-byte key. A saved time such as 14:05:09 has 8 characters, while a
            // failed Decrypt returns "" and loading stops here.
            if (TemTimeString.Length != 8)
            {
                return;
            }
            // A password line that fails to decrypt becomes an empty string rather than throwing,
            // but a missing line throws.
            WebServerPassword = CODE.Security.Decrypt(TmpArrayLine[1], TemTimeString);
            MailPassword = CODE.Security.Decrypt(TmpArrayLine[2], TemTimeString);
            SMSPassword = CODE.Security.Decrypt(TmpArrayLine[3], TemTimeString);
        }
        /// <summary>
        /// Each save uses the current time as a fresh key, so saves at different seconds give
        /// different ciphertext for the same passwords. The time string must come out as 8
        /// characters for LoadArgument to accept it.
        /// </summary>
        public void SaveArgument()
        {
            string TmpStr = "";
            string TimeString = System.DateTime.Now.ToString("HH:mm:ss");
            TmpStr += CODE.Security.Encrypt(TimeString, "KEY8CHAR") + "\r\n";
            TmpStr += CODE.Security.Encrypt(WebServerPassword, TimeString) + "\r\n";
            TmpStr += CODE.Security.Encrypt(MailPassword, TimeString) + "\r\n";
            TmpStr += CODE.Security.Encrypt(SMSPassword, TimeString) + "\r\n";
            CODE.FileTool.WriteFile(StartPath + "\\Argument.imy", TmpStr);
        }

    }
}
