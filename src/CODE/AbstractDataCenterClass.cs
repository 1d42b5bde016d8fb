/*
 * Abstract base for a device data center: it holds the event delegates, connection flag and
 * communication counters, plus a JBUS memory object (JMC) and an AllDataClass (ADC). Derived
 * classes implement the send, receive and reset steps, and ReNewADC passes JMC on to ADC.
 */
using System;
using InerFace;

namespace CODE
{
    public abstract class AbstractDataCenterClass
    {
        public ConnecyDelegate ConnectEvent;
        public DisConnecyDelegate DisConnectEvent;
        public WarningDelegate WarningEvent;
        public AlarmDelegate AlarmEvent;
        public bool MachineConnect;
        public int ReceiveStatus;
        public int ErrorTime;
        public int TotalSendTime;
        public int SuccessTime;
        public int NoResponeTime;
        public int CrcErrorTime;
        public bool DoneAll;
        public int MyIndex;
        public bool AllReaded;

        /// <summary>
        /// Read-only view of MachineConnect, which stays publicly writable as a field.
        /// </summary>
        public bool GetMachineConnect
        {
            get { return MachineConnect; }
        }

        public string GetStepCommand()
        {
            return MyCommand;
        }

        public JBUS_Tool.JBUSMemClass JMC = new JBUS_Tool.JBUSMemClass();
        public AllDataClass ADC = new AllDataClass();
        public byte MyID = 1;
        public string Stage = "Start";
        /// <summary>
        /// Both MyCommand and Stage begin as "Start"; GetStepCommand returns MyCommand.
        /// </summary>
        public string MyCommand = "Start";

        public abstract void Reset();
        public abstract void ProcessControl(String Result);
        public abstract byte[] GetSendByte();     //請求回應資料    
        public abstract void InData(byte[] ReceiveData);
        /// <summary>
        /// ADC only receives JMC's contents when this is called.
        /// </summary>
        public void ReNewADC()
        {
            ADC.InJbusData(JMC);
        }
        public abstract void ClearVal();
        /// <summary>
        /// SendByte is passed by ref, so an implementation can replace the caller's array.
        /// </summary>
        public abstract bool DataInAndMakeSendByte(byte[] ReceByte, ref byte[] SendByte);
    }
}
