/*
 * Gives callers one byte-level link interface over four transports: a serial port, a TCP socket,
 * and two HID device classes reached through Win32 SetupAPI and feature reports. Each SetDevice
 * takes a comma-separated pair of settings, and each Connect closes any prior link before opening
 * a new one. The expected order is therefore SetDevice, then Connect, then SendByte and
 * GetReceive. DisConnect clears both the connected and the setting flag in every class. Received
 * data is returned by resizing the caller's array, and failures mostly surface as false or a zero
 * count rather than exceptions.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;


namespace LanbeRix
{
    //繼承的類別
    //======================================================
    public abstract class ModelClass
    {
        public abstract void SetDevice(string InData);                                              //設定裝置
        public abstract bool Connect();                                                             //連結到裝置
        public abstract bool DisConnect();                                                          //中斷裝置
        public abstract int SendByte(byte[] InData);                                                //送出資料
        /// <summary>
        /// What the returned count means differs by transport: RS232 and RJ45 return the bytes
        /// read, while the HID classes return the full report length.
        /// </summary>
        public abstract int GetReceive(ref byte[] InData);                                          //接收資料
        public abstract byte[] GetMakeLinkSetByte();                                                //連結控制碼
        /// <summary>
        /// RS232's getter ignores the stored value and always reports true.
        /// </summary>
        public abstract bool IsSetting { get; set; }                                                //是否已經設定完成
        public abstract bool GetIsConnect { get; }                                                  //是否已經連結
        public abstract string GetConnectType { get; }                                              //通訊方式

        
    }


    //RS232
    //======================================================
    class RS232 : ModelClass
    {
        
        private System.IO.Ports.SerialPort Rs232Obj;                                                //Rs232物件
        private bool ConState;
        private bool SetState;

        //建構元
       public RS232()
        {
            // The serial port object lives as long as the instance; Connect and DisConnect only
            // open and close it.
            Rs232Obj = new System.IO.Ports.SerialPort();                                            //初始化一個物件
            
        }
       public RS232(string InData)
        {
            Rs232Obj = new System.IO.Ports.SerialPort();                                            //初始化一個物件
            SetDevice(InData);
        }

        //設定RS232物件
        public override void SetDevice(string InData)
        {
            string[] RzData;
            // Example: "COM3,9600" selects port COM3 at 9600 baud. A missing second field or a
            // non-numeric baud throws out of SetDevice, which has no catch.
            RzData = InData.Split(',');                                                             //切出com port的號碼和Baud rate
            // The port has to be closed before PortName changes, because SerialPort throws if it
            // is assigned while open.
            DisConnect();                                                                           //先關閉物件

            //======================================================================================
            Rs232Obj.PortName = RzData[0];                                                          //設定Com解資料   
            Rs232Obj.BaudRate = Convert.ToInt32(RzData[1]);
            // The frame format is fixed at 8 data bits, no parity and one stop bit; only the port
            // and the baud rate come from InData.
            Rs232Obj.Parity = System.IO.Ports.Parity.None;
            Rs232Obj.DataBits = 8;
            Rs232Obj.StopBits = System.IO.Ports.StopBits.One;

        }

        //連結到RS232
        public override bool Connect()
        {
            try
            {
                // Closing first lets Connect be called repeatedly, since opening an already open
                // port throws.
                DisConnect();                                                                       //中斷舊的連線
                Rs232Obj.Open();
                ConState = Rs232Obj.IsOpen;
                return ConState;
            }

            catch (Exception E)
            {
                // Open failures, such as a missing or busy port, are printed and reported as
                // false.
                System.Console.WriteLine(E.ToString());
                return false;
            }
        }

        //關閉RS232
        public override bool DisConnect()
        {
            try
            {
                Rs232Obj.Close();
                ConState = false;
                SetState = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        //送出資料
        public override int SendByte(byte[] InData)
        {
            try
            {      
                // A write that cannot finish within 150 ms throws, and the method returns 0.
                Rs232Obj.WriteTimeout = 150;
                // Discarding unread input drops stale bytes, so the next GetReceive holds only
                // what arrived after this send.
                Rs232Obj.DiscardInBuffer();
                Rs232Obj.Write(InData, 0, InData.Length);
                return (InData.Length);
            }
            catch 
            {
                return 0;
            }
        }

        //接收資料
        public override int GetReceive(ref byte[] InData)
        {
            int Len;

            try
            {
                // Takes only what is already buffered and does not wait. With nothing pending, the
                // caller's array becomes empty and 0 is returned.
                Len = Rs232Obj.BytesToRead;
                Array.Resize(ref InData, Len);
                Array.Clear (InData, 0, InData.Length);
                if (Len > 0)
                {
                    Rs232Obj.Read(InData, 0, Len);
                }
                return Len;
            }
            catch
            {
                // On a port error the caller gets a fresh empty array.
                InData = new byte[0];
                return 0;
            }
        }

        //產生連結串列
        public override byte[] GetMakeLinkSetByte()
        {
            // The serial link has no set sequence here: an empty array is returned and a message
            // is printed.
            byte[] A = new byte[0];
            Console.WriteLine("Connect Obj ErrorSet");
            return A;
        }

        public override bool IsSetting
        {
            get
            {
                // Always true, whatever the setter stored.
                return true;
            }

            set
            {
                SetState = value;
            }
        }

        public override bool GetIsConnect
        {
            get
            {
                // Reads the live port state rather than ConState.
                return Rs232Obj.IsOpen;
            }
        }

        public override string GetConnectType
        {
            get
            {
                return ("RS232");
            }
        }           
    }


    //USB
    //=========================================================================
    class USB : ModelClass
    {
        /// <summary>
        /// These defaults apply only if SetDevice never runs, in which case ProductID stays 0.
        /// </summary>
        int VendorID = 0x0001;
        int ProductID;
        bool ConState;
        bool SetState;
        /// <summary>
        /// The Win32 handle is kept as an int. -1 marks no open device, and Connect returns true
        /// only while it holds the matched device.
        /// </summary>
        int DeviceHandle;
        /// <summary>
        /// Filled by Connect. Its FeatureReportByteLength sizes every report sent and received.
        /// </summary>
        HidApiDeclarations.HIDP_CAPS Capabilities = new HidApiDeclarations.HIDP_CAPS();

        /// <summary>
        /// Allocated by Connect. SendByte before a successful Connect meets a null buffer, and the
        /// catch returns 0.
        /// </summary>
        byte[] OutFeatureReportBuffer;
        byte[] InFeatureReportBuffer;

        //建構元
        public USB()
        {
        }
        public USB(string InData)
        {
            SetDevice(InData);
        }

        //設定裝置
        public override void SetDevice(string InData)
        {
            string[] RzData;
            RzData = InData.Split(',');                                                             //切出ProductID和VendorID
            DisConnect();                                                                           //先關閉物件
            // The order is product then vendor, both decimal: "2,1" gives ProductID 2 and VendorID
            // 1. A missing field throws out of SetDevice.
            ProductID = Convert.ToInt32 (RzData[0]);
            VendorID = Convert.ToInt32(RzData[1]);
        }



        public override bool Connect()
        {
            try
            {
                DisConnect();
                if (GetUSBDevice() == true)
                {
                    IntPtr npd = IntPtr.Zero;
                    // The capabilities come from the device's preparsed data, which is freed as
                    // soon as the caps are copied out.
                    HidApiDeclarations.HidD_GetPreparsedData(DeviceHandle, ref npd);
                    HidApiDeclarations.HidP_GetCaps(npd, ref Capabilities);
                    HidApiDeclarations.HidD_FreePreparsedData(ref npd);

                    // Both buffers are exactly one feature report long.
                    OutFeatureReportBuffer = new byte[Capabilities.FeatureReportByteLength];
                    InFeatureReportBuffer = new byte[Capabilities.FeatureReportByteLength];
                    // ConState becomes true only after the buffers exist, so a true GetIsConnect
                    // means SendByte has a buffer to use.
                    ConState = true;
                    return ConState;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

    
        public override bool DisConnect()
        {
            
            try
            {
                // Runs even when no device was opened yet, because SetDevice and Connect both call
                // it first. Any exception only turns into false.
                FileIOApiDeclarations.CloseHandle(DeviceHandle);
                DeviceHandle = -1;
                ConState = false;
                SetState = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override int SendByte(byte[] InData)
        {
            bool W;
            try
            {
                // The buffer is cleared and InData is copied from index 0, so InData[0] must
                // already hold the report ID that HidD_SetFeature sends first. Shorter input is
                // zero-padded; longer input overruns the buffer, and the method returns 0.
                Array.Clear(OutFeatureReportBuffer, 0, OutFeatureReportBuffer.Length);
                for (int i = 0; i < InData.Length; i++)
                {
                    OutFeatureReportBuffer[i] = InData[i];
                }
                
                // The whole report is always sent: with a 9-byte report and 4 input bytes, 9 bytes
                // go out and 9 is returned.
                W = HidApiDeclarations.HidD_SetFeature(DeviceHandle, ref OutFeatureReportBuffer[0], Capabilities.FeatureReportByteLength);
                if (W)
                {
                    return Capabilities.FeatureReportByteLength;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public override int GetReceive(ref byte[] InData)
        {
            bool W;
            // The caller's array becomes exactly one report long before the read, even if the read
            // then fails.
            Array.Resize(ref InData, Capabilities.FeatureReportByteLength);
            try
            {
                Array.Clear(InData, 0, InData.Length);

                // Report ID 0 is requested, and the returned array still starts with that ID byte.
                InData[0] = 0x00;
                W = HidApiDeclarations.HidD_GetFeature(DeviceHandle, ref InData[0], Capabilities.FeatureReportByteLength);
                if (W)
                {
                    return Capabilities.FeatureReportByteLength;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public override byte[] GetMakeLinkSetByte()
        {
            // Builds a new array on each call, so callers may change it; ATSUSB returns the same
            // bytes.
            byte[] A = new byte[11] { 0, 1, 8, 0, 6, 25, 100, 0, 3, 142, 153 };
            return A;
        }

        public override bool IsSetting
        {
            get
            {
                return SetState;
            }
            set
            {
                SetState = value;
            }
        }

        public override bool GetIsConnect
        {
            get
            {
                return ConState;
            }
        }

        public override string GetConnectType
        {
            get
            {
                return ("USB");
            }
        }


        /// <summary>
        /// Works in two passes. The first collects the path of every present HID interface. The
        /// second opens each path and keeps the first whose vendor and product IDs match this
        /// object's.
        /// </summary>
        private bool GetUSBDevice()                                                                 //連接USB的物件
        {
            Guid HidGuid = Guid.Empty;                                                              //HID UUID
            IntPtr MyDeviceInterfaceSetHandle = IntPtr.Zero;                                        //USB主機化產生的handle
            DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA MyDeviceInterfaceData = new DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA();
                                                                                                    //USB定義用的結構
            
            int Status = 0;
            int MyDeviceIndex = 0;
            int ListBufLen = 0;
            IntPtr MyMemory;                                                                        //用來接收字串指標
            // Holds up to 128 paths. More interfaces overrun the array, and the exception ends
            // Connect with false.
            string[] DevicePathName = new string[128];
            bool DevicerFound = false;

            //設定HID使用GUID
            HidApiDeclarations.HidD_GetHidGuid(ref HidGuid);
            //GetDevice初始化
            MyDeviceInterfaceSetHandle = DeviceManagementApiDeclarations.SetupDiGetClassDevs(ref HidGuid, null, 0,
                                            (DeviceManagementApiDeclarations.DIGCF_PRESENT | DeviceManagementApiDeclarations.DIGCF_DEVICEINTERFACE));

            // Enumeration index i is stored in DevicePathName[i], so the array fills without gaps.
            // The second pass relies on this when it stops at the first null.
            while (true)                                                                            //搜尋所有已經接上的USB物件
            {
                //初始化
                MyDeviceInterfaceData.cbSize = Marshal.SizeOf(MyDeviceInterfaceData);

                //取得設備結構
                Status = DeviceManagementApiDeclarations.SetupDiEnumDeviceInterfaces(MyDeviceInterfaceSetHandle, 0, ref HidGuid,
                            MyDeviceIndex, ref MyDeviceInterfaceData);
                // 完成FOR結束
                if (Status == 0)
                    break;

                //取得ListBufLen
                DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(MyDeviceInterfaceSetHandle,
                            ref MyDeviceInterfaceData, IntPtr.Zero, 0, ref ListBufLen, IntPtr.Zero);
                //產生檔名
                MyMemory = Marshal.AllocHGlobal(ListBufLen);                                        //取得ListBufLen大小的記憶體
                // The earlier call with no buffer only reports the needed size in ListBufLen.
                // Before the second call fills the buffer, its first 4 bytes are set to the
                // structure's size field, 4 plus one character's size.
                Marshal.WriteInt32(MyMemory, 4 + Marshal.SystemDefaultCharSize);
                DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(MyDeviceInterfaceSetHandle,
                ref MyDeviceInterfaceData, MyMemory, ListBufLen, ref ListBufLen, IntPtr.Zero);

                // The path string follows the 4-byte size field, so it is read from offset 4. The
                // copy is made before the memory is freed.
                IntPtr pDevicePathName = new IntPtr(MyMemory.ToInt32() + 4);
                DevicePathName[MyDeviceIndex] = Marshal.PtrToStringAuto(pDevicePathName);

                Marshal.FreeHGlobal(MyMemory);                                                      //釋放記憶體
                MyDeviceIndex = MyDeviceIndex + 1;
            }
            // The device list is released here; only the copied path strings are used afterwards.
            DeviceManagementApiDeclarations.SetupDiDestroyDeviceInfoList(MyDeviceInterfaceSetHandle);  //釋放裝置清單
                        

            //取得設備名稱
            HidApiDeclarations.HIDD_ATTRIBUTES Attributes = new HidApiDeclarations.HIDD_ATTRIBUTES();
            FileIOApiDeclarations.SECURITY_ATTRIBUTES sa = new FileIOApiDeclarations.SECURITY_ATTRIBUTES();

            // The second pass restarts at index 0 over the collected paths.
            MyDeviceIndex = 0;
            do                                                                                      //掃描所有的USB上的裝置找出相同的名稱
            {
                sa.lpSecurityDescriptor = 0;
                sa.bInheritHandle = Convert.ToInt32(true);
                sa.nLength = Marshal.SizeOf(sa);

                // Each path is opened for read and write with shared read and write access. A
                // failed open returns -1, and that path is skipped.
                DeviceHandle = FileIOApiDeclarations.CreateFile(DevicePathName[MyDeviceIndex],
                FileIOApiDeclarations.GENERIC_READ | FileIOApiDeclarations.GENERIC_WRITE,      
                    (FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE),
                ref sa, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);


                if (DeviceHandle != -1)
                {
                    Attributes.Size = Marshal.SizeOf(Attributes);

                    Status= HidApiDeclarations.HidD_GetAttributes(DeviceHandle, ref Attributes);

                    // A match keeps its handle in DeviceHandle for Connect. A Status of 0 means
                    // the attributes could not be read, which counts as no match.
                    if ((Status != 0) && (Attributes.VendorID == VendorID) && (Attributes.ProductID == ProductID))
                    {
                        DevicerFound = true;
                    }
                    else
                    {
                        FileIOApiDeclarations.CloseHandle(DeviceHandle);                            //不是要找的裝置,關閉
                        DeviceHandle = -1;
                    }
                }
                // The loop tests the slot after the one just probed, so it stops at the first null
                // path or at a match. With several matching devices, the lowest index wins.
                MyDeviceIndex = MyDeviceIndex + 1;
            }while (!((DevicerFound == true) || (DevicePathName[MyDeviceIndex] == null)));           //如果搜尋到裝置或是搜尋完畢將離開

            // When nothing matches, every handle opened here is closed again and DeviceHandle is -1.
            return (DevicerFound);
        }
    }

    //RJ45
    //=========================================================
    class RJ45:ModelClass
    {

        /// <summary>
        /// A closed Socket cannot be reused, so Connect builds a new one on every call.
        /// </summary>
        private Socket SocketObj = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);                  //建立一個Socket物件
        IPAddress IPAddr;
        IPEndPoint ConIPEndPoint;
        private bool ConState;
        private bool SetState;

         //建構元
        public RJ45()
        {
        }
        public RJ45(string InData)
        {
            SetDevice(InData);
        }

        //設定裝置
        public override void SetDevice(string InData)
        {
            string[] RzData;
            RzData = InData.Split(',');                                                             //切出IP和Port
            DisConnect();                                                                           //先關閉物件
            // Expects IPv4 text and a port, such as "a.b.c.d,port". IPAddress.Parse and the port
            // conversion throw on bad text, and the socket is IPv4 only.
            IPAddr = IPAddress.Parse(RzData[0]);
            ConIPEndPoint = new IPEndPoint(IPAddr, Convert.ToInt32 (RzData[1]));
        }   

        public override bool Connect()
        {
            try
            {
                 DisConnect();
                SocketObj = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // In non-blocking mode BeginConnect returns at once, and the 200 ms sleep is the
                // only wait. A handshake slower than that makes Connect return false even if the
                // connection completes later.
                SocketObj.Blocking = false;
                SocketObj.BeginConnect(ConIPEndPoint, new AsyncCallback(ConnectCallBack), SocketObj);     //連線至指定IP
                Thread.Sleep(200);
                ConState= SocketObj.Connected;
                return ConState;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing is done on completion; Connect reads SocketObj.Connected after its sleep
        /// instead.
        /// </summary>
        private void ConnectCallBack(IAsyncResult ar)
        {
        }

        public override bool DisConnect()
        {
            try
            {
                // The flags are cleared before Close, so they read false even if Close throws.
                ConState = false;
                SetState = false;
                SocketObj.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override int SendByte(byte[] InData)
        {
            try
            {
                SocketObj.SendTimeout = 150;
                SocketObj.Send(InData, InData.Length, SocketFlags.None);
                return (InData.Length);
            }
            catch(SocketException)
            {
                // A SocketException marks the link down and returns 0. Other exceptions, for
                // example from a null InData, reach the caller.
                ConState=false;
                return 0;
            }
        }

        public override int GetReceive(ref byte[] InData)
        {
            // Starts empty, so a call with no pending bytes hands back a zero-length array.
            Array.Resize(ref InData, 0);
            try
            {
                int Length;
                // Takes only bytes already available and never waits for more.
                Length = SocketObj.Available;
                if (Length > 0)
                {
                    Array.Resize(ref InData, Length);
                    Array.Clear(InData, 0, InData.Length);
                    SocketObj.Receive(InData, Length, SocketFlags.None);
                }

                return Length;
            }
            catch
            {
                InData = new byte[0];
                return 0;
            }

        }

        public override byte[] GetMakeLinkSetByte()
        {                                                                                                                       //連結用字串
            // A fixed six-byte sequence, built as a new array on each call.
            byte[] A = new byte[6] { 0, 6, 23, 0, 0, 3 };
            return A;
        }

        public override bool IsSetting
        {
            get
            {
                return SetState;
            }
            set
            {
                SetState = value;
            }
        }

        public override bool GetIsConnect
        {
            get
            {
                return ConState;
            }
        }

        public override string GetConnectType
        {
            get
            {
                return ("RJ45");
            }
        }           
    }

    //ATS-320 USB
    //=========================================================
    class ATSUSB : ModelClass
    {
        /// <summary>
        /// These defaults apply when the parameterless constructor is used and SetDevice never
        /// runs.
        /// </summary>
        int VendorID = 1240;
        int ProductID = 92;
        bool ConState;
        bool SetState;
        int DeviceHandle;
        /// <summary>
        /// Every report sent starts with this ID, and GetReceive asks the device for the same ID.
        /// </summary>
        byte FeatureReportID = 5;
        HidApiDeclarations.HIDP_CAPS Capabilities = new HidApiDeclarations.HIDP_CAPS();

        byte[] OutFeatureReportBuffer;
        byte[] InFeatureReportBuffer;

        

        
        //建構元
        public ATSUSB()
        {
        }
        public ATSUSB(string InData)
        {
            SetDevice(InData);
        }

        //設定裝置
        public override void SetDevice(string InData)
        {
            string[] RzData;
            RzData = InData.Split(',');                                                             //切出ProductID和VendorID

            DisConnect();                                                                           //先關閉物件
            // Hex is chosen only when the first field starts with a lowercase "0x" and is longer
            // than 2 characters; the second field then uses the same base. Examples: "0x10,0x20"
            // gives 16 and 32, "0x10,32" gives 16 and 50 because "32" is read as hex, and "16,32"
            // gives 16 and 32. An uppercase "0X" goes to decimal parsing and throws.
            if (RzData[0].Length > 2)
            {
                if (RzData[0].Substring(0, 2).Equals("0x"))
                {
                    ProductID = Convert.ToInt32(RzData[0], 16);
                    VendorID = Convert.ToInt32(RzData[1], 16);
                }
                else
                {
                    ProductID = Convert.ToInt32(RzData[0]);
                    VendorID = Convert.ToInt32(RzData[1]);
                }
            }
            else
            {
                ProductID = Convert.ToInt32(RzData[0]);
                VendorID = Convert.ToInt32(RzData[1]);
            }            
        }



        public override bool Connect()
        {
            try
            {
                DisConnect();
                if (GetUSBDevice() == true)
                {
                    IntPtr npd = IntPtr.Zero;
                    HidApiDeclarations.HidD_GetPreparsedData(DeviceHandle, ref npd);
                    HidApiDeclarations.HidP_GetCaps(npd, ref Capabilities);
                    // As in USB, the report length read here sizes both buffers and every receive
                    // report.
                    HidApiDeclarations.HidD_FreePreparsedData(ref npd);

                    OutFeatureReportBuffer = new byte[Capabilities.FeatureReportByteLength];
                    InFeatureReportBuffer = new byte[Capabilities.FeatureReportByteLength];
                    ConState = true;
                    return ConState;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        public override bool DisConnect()
        {

            try
            {
                FileIOApiDeclarations.CloseHandle(DeviceHandle);
                DeviceHandle = -1;
                ConState = false;
                SetState = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override int SendByte(byte[] InData)
        {
            bool W;
            try
            {
                Array.Clear(OutFeatureReportBuffer, 0, OutFeatureReportBuffer.Length);
                // The report ID fills byte 0 and InData starts at byte 1, so at most one report
                // length minus one byte fits. Longer input makes Array.Copy throw, and the method
                // returns 0.
                OutFeatureReportBuffer[0] = FeatureReportID;
                Array.Copy(InData, 0, OutFeatureReportBuffer, 1, InData.Length);
                W = HidApiDeclarations.HidD_SetFeature(DeviceHandle, ref OutFeatureReportBuffer[0], Capabilities.FeatureReportByteLength);
                if (W)
                {
                    // Success returns the full report length, not InData.Length.
                    return Capabilities.FeatureReportByteLength;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public override int GetReceive(ref byte[] InData)
        {
            bool W;
            // InData starts empty. A reply whose type byte matches no branch, or whose length byte
            // is 0, leaves it empty while the method still returns the report length, so callers
            // must check InData.Length.
            Array.Resize(ref InData, 0);
            // The receive report is allocated on each call, one feature report long.
            byte[] InReport = new byte[Capabilities.FeatureReportByteLength];
            try
            {
                InReport[0] = FeatureReportID;
                W = HidApiDeclarations.HidD_GetFeature(DeviceHandle, ref InReport[0], Capabilities.FeatureReportByteLength);
                if (W)
                {
                    // InReport[0] is the report ID, so InData takes the reply from InReport[1]
                    // onward; InReport[2] selects the layout.
                    if ((InReport[2] == 3) || (InReport[2] == 0x83))
                    {
                        if (InReport[3] != 0)
                        {
                            // For 3 or 0x83, the length byte at InReport[3] sets the size: a value
                            // of 4 copies 9 bytes, InReport[1] through InReport[9].
                            Array.Resize(ref InData, InReport[3] + 5);
                            Array.Copy(InReport, 1, InData, 0, InReport[3] + 5);
                        }
                    }
                    else if ((InReport[2] == 6) || (InReport[2] == 0x86))
                    {
                        // For 6 or 0x86, and likewise for 0x10 below, a fixed 8 bytes are copied.
                        Array.Resize(ref InData, 8);
                        Array.Copy(InReport, 1, InData, 0, 8);
                    }
                    else if (InReport[2] == 0x10)
                    {
                        Array.Resize(ref InData, 8);
                        Array.Copy(InReport, 1, InData, 0, 8);
                    }
                    
                    return Capabilities.FeatureReportByteLength;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public override byte[] GetMakeLinkSetByte()
        {
            // The same 11 bytes as the USB class returns.
            byte[] A = new byte[11] { 0, 1, 8, 0, 6, 25, 100, 0, 3, 142, 153 };
            return A;
        }

        public override bool IsSetting
        {
            get
            {
                return SetState;
            }
            set
            {
                SetState = value;
            }
        }

        public override bool GetIsConnect
        {
            get
            {
                return ConState;
            }
        }

        public override string GetConnectType
        {
            get
            {
                // Reports "USB" just like the USB class, so this string does not tell the two
                // apart.
                return ("USB");
            }
        }


        /// <summary>
        /// The same two-pass search as USB.GetUSBDevice, matched against this class's vendor and
        /// product IDs.
        /// </summary>
        private bool GetUSBDevice()                                                                 //連接USB的物件
        {
            Guid HidGuid = Guid.Empty;                                                              //HID UUID
            IntPtr MyDeviceInterfaceSetHandle = IntPtr.Zero;                                        //USB主機化產生的handle
            DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA MyDeviceInterfaceData = new DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA();
            //USB定義用的結構

            int Status = 0;
            int MyDeviceIndex = 0;
            int ListBufLen = 0;
            IntPtr MyMemory;                                                                        //用來接收字串指標
            string[] DevicePathName = new string[128];
            bool DevicerFound = false;

            //設定HID使用GUID
            HidApiDeclarations.HidD_GetHidGuid(ref HidGuid);
            //GetDevice初始化
            MyDeviceInterfaceSetHandle = DeviceManagementApiDeclarations.SetupDiGetClassDevs(ref HidGuid, null, 0,
                                            (DeviceManagementApiDeclarations.DIGCF_PRESENT | DeviceManagementApiDeclarations.DIGCF_DEVICEINTERFACE));

            while (true)                                                                            //搜尋所有已經接上的USB物件
            {
                //初始化
                MyDeviceInterfaceData.cbSize = Marshal.SizeOf(MyDeviceInterfaceData);

                //取得設備結構
                Status = DeviceManagementApiDeclarations.SetupDiEnumDeviceInterfaces(MyDeviceInterfaceSetHandle, 0, ref HidGuid,
                            MyDeviceIndex, ref MyDeviceInterfaceData);
                // 完成FOR結束
                if (Status == 0)
                    break;

                //取得ListBufLen
                DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(MyDeviceInterfaceSetHandle,
                            ref MyDeviceInterfaceData, IntPtr.Zero, 0, ref ListBufLen, IntPtr.Zero);
                //產生檔名
                MyMemory = Marshal.AllocHGlobal(ListBufLen);                                        //取得ListBufLen大小的記憶體
                Marshal.WriteInt32(MyMemory, 4 + Marshal.SystemDefaultCharSize);
                DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(MyDeviceInterfaceSetHandle,
                ref MyDeviceInterfaceData, MyMemory, ListBufLen, ref ListBufLen, IntPtr.Zero);

                IntPtr pDevicePathName = new IntPtr(MyMemory.ToInt32() + 4);
                DevicePathName[MyDeviceIndex] = Marshal.PtrToStringAuto(pDevicePathName);

                Marshal.FreeHGlobal(MyMemory);                                                      //釋放記憶體
                MyDeviceIndex = MyDeviceIndex + 1;
            }
            DeviceManagementApiDeclarations.SetupDiDestroyDeviceInfoList(MyDeviceInterfaceSetHandle);  //釋放裝置清單


            //取得設備名稱
            HidApiDeclarations.HIDD_ATTRIBUTES Attributes = new HidApiDeclarations.HIDD_ATTRIBUTES();
            FileIOApiDeclarations.SECURITY_ATTRIBUTES sa = new FileIOApiDeclarations.SECURITY_ATTRIBUTES();

            MyDeviceIndex = 0;
            do                                                                                      //掃描所有的USB上的裝置找出相同的名稱
            {
                sa.lpSecurityDescriptor = 0;
                sa.bInheritHandle = Convert.ToInt32(true);
                sa.nLength = Marshal.SizeOf(sa);

                DeviceHandle = FileIOApiDeclarations.CreateFile(DevicePathName[MyDeviceIndex],
                FileIOApiDeclarations.GENERIC_READ | FileIOApiDeclarations.GENERIC_WRITE,
                    (FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE),
                ref sa, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);


                // -1 means the path could not be opened, so it is skipped.
                if (DeviceHandle != -1)
                {
                    Attributes.Size = Marshal.SizeOf(Attributes);

                    Status = HidApiDeclarations.HidD_GetAttributes(DeviceHandle, ref Attributes);

                    if ((Status != 0) && (Attributes.VendorID == VendorID) && (Attributes.ProductID == ProductID))
                    {
                        DevicerFound = true;
                    }
                    else
                    {
                        FileIOApiDeclarations.CloseHandle(DeviceHandle);                            //不是要找的裝置,關閉
                        // Setting -1 keeps a rejected device's closed handle from being mistaken
                        // for the kept one.
                        DeviceHandle = -1;
                    }
                }
                MyDeviceIndex = MyDeviceIndex + 1;
            } while (!((DevicerFound == true) || (DevicePathName[MyDeviceIndex] == null)));           //如果搜尋到裝置或是搜尋完畢將離開

            // A found device stays open in DeviceHandle, and Connect reads its capabilities next.
            return (DevicerFound);
        }
    }
}
