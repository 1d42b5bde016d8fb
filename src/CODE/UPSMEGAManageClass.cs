/*
 * Polls a UPS with ASCII commands, stores the parsed readings in JMC word memory, and serves that
 * memory to Modbus-style read requests. An outside caller drives ProcessControl as a state
 * machine. Each call advances Stage and sets MyCommand, which can be connect, test, sleep, send,
 * receive or disconnect. GetSendByte only yields bytes in the SendRead stage and InData only
 * accepts them in ReceiveRead, so the caller must fetch and deliver data between ProcessControl
 * calls. InData passes the reply text to TakeReply, which parses it by the current command's Kind
 * and writes scaled values, flag bits or an identification string into JMC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CODE
{
    public class UPSMEGAManageClass : AbstractDataCenterClass
    {

        /// <summary>
        /// Used as a first-in first-out queue. CheckUserCommand always takes entry 0 and
        /// ReceiveRead removes it only after an accepted reply, so a failing priority command is
        /// tried again on later cycles.
        /// </summary>
        List<CommandClass> PriorityCommandStack = new List<CommandClass>();
        /// <summary>
        /// Walked in a loop through CommandIndex and never shrunk. It must hold at least one entry,
        /// because CheckUserCommand indexes it whenever no priority command waits.
        /// </summary>
        List<CommandClass> BasicCommandStack = new List<CommandClass>();

        /// <summary>
        /// Index of the next basic command. It advances only on an accepted reply and is reset to 0
        /// on wrap-around and on DisConnect.
        /// </summary>
        public int CommandIndex = 0;
        /// <summary>
        /// Its Kind tells TakeReply how to parse the reply, so it must not change between the Send
        /// and Receive steps.
        /// </summary>
        public CommandClass CurrentCommand = new CommandClass();
        public bool WorkOnPriorityCommand = false;
        public string MyName = "";

        public UPSMEGAManageClass(byte ID) : base()
        {
            // IsInMemRange repeats these two bounds (0x200 words from 0xE000, 0x40 from 0xF000),
            // so both places must change together.
            JMC.AddMem(0xE000, 0x200);
            JMC.AddMem(0xF000, 0x40);

            // Thirteen basic commands. Q1 (Kind 0) is sent 11 times per pass, against one each of
            // I (Kind 1) and F (Kind 2). Each command sleeps 50 before sending and 500 before
            // reading, in the units of the caller's Sleep command.
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "I\r", 1, 50, 500);
            AddReadDataCommand(false, "F\r", 2, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);
            AddReadDataCommand(false, "Q1\r", 0, 50, 500);

            MyID = ID;
        }

        public void AddReadDataCommand(bool Poriority, string Command,int Kind,int SendTime, int ReadTime)
        {
            CommandClass Cmd = new CommandClass();
            Cmd.Kind = Kind;
            Cmd.Description = Command;
            Cmd.ReadWaitTime = ReadTime;
            Cmd.SendWaitTime = SendTime;
            Cmd.SendData = Encoding.ASCII.GetBytes(Command);

            if (Poriority)
                PriorityCommandStack.Add(Cmd);
            else
                BasicCommandStack.Add(Cmd);
        }

        /// <summary>
        /// Advances one step per call. Result is read only in TestConnect, where it must be exactly
        /// "true" or "false". ReceiveStatus is cleared at the end, so a receive step with no InData
        /// call counts as no response.
        /// </summary>
        public override void ProcessControl(string Result)
        {
           switch (Stage)
            {
                case "Start":
                    Stage = "TestConnect";
                    MyCommand = "TestConnect";
                    break;
                case "TestConnect":
                     if(Result == "true")
                     {
                         Stage = "CheckUserCommand";
                         MyCommand = "Null";
                     }
                     else if (Result == "false")
                     {
                         Stage = "WaitConnect";
                         MyCommand = "Sleep;250";
                     }
                     else
                     {
                         Console.Write("TestConnect進入不可能的Result = " + Result);
                     }
                    break;
                case "WaitConnect":
                     Stage = "Connect";
                     MyCommand = "Connect";
                    break;
                case "Connect":
                     Stage = "TestConnect";
                     MyCommand = "TestConnect";
                     break;

                case "CheckUserCommand":
                     // The choice is remade on every retry, so a priority command queued during
                     // basic-command retries takes over at the next attempt.
                     if(PriorityCommandStack.Count > 0)
                     {
                         WorkOnPriorityCommand = true;
                         CurrentCommand = PriorityCommandStack[0];
                     }
                     else
                     {
                         WorkOnPriorityCommand = false;
                         CurrentCommand = BasicCommandStack[CommandIndex];
                     }
                     Stage = "WaitSendRead";
                     MyCommand = "Sleep;" + CurrentCommand.SendWaitTime.ToString();
                    break;

                case "WaitSendRead":
                     Stage = "SendRead";
                     MyCommand = "Send";
                    break;

                case "SendRead":
                     Stage = "WaitReceiveRead";
                     MyCommand = "Sleep;" + CurrentCommand.ReadWaitTime.ToString();
                    break;

                case "WaitReceiveRead":
                     Stage = "ReceiveRead";
                     MyCommand = "Receive";
                     break;

                case "ReceiveRead":
                     // Every receive attempt is counted. Status 0 (no bytes) goes to
                     // NoResponeTime, 1 (accepted) to SuccessTime, and 2 (bytes that TakeReply
                     // rejected) to CrcErrorTime.
                     TotalSendTime++;
                     if(ReceiveStatus == 0)
                     {
                         NoResponeTime++;
                     }
                     else
                     {
                         if (ReceiveStatus == 1)
                             SuccessTime++;
                         else if (ReceiveStatus == 2)
                             CrcErrorTime++;
                     }
                     if (ReceiveStatus == 1)
                     {
                         if (WorkOnPriorityCommand)
                             PriorityCommandStack.RemoveAt(0);
                         else
                         {
                             CommandIndex++;
                             // With 13 basic commands, the 13th accepted reply sets CommandIndex
                             // back to 0 and DoneAll to true.
                             if (CommandIndex >= BasicCommandStack.Count)
                             {
                                 CommandIndex = 0;
                                 DoneAll = true;
                             }
                         }
                         // After each accepted reply the cycle returns to Start, so the connection
                         // is tested again before the next command.
                         Stage = "Start";
                         MyCommand = "Null";
                     }
                     else
                     {
                         // In this class ErrorTime is cleared only when it reaches 3, so it counts
                         // failures since the last disconnect, not only back-to-back ones. Below 3
                         // the same command is retried without a new connection test.
                         ErrorTime++;
                         if (ErrorTime >= 3)
                         {
                             ErrorTime = 0;
                             Stage = "DisConnect";
                             MyCommand = "DisConnect";
                         }
                         else
                         {
                             Stage = "CheckUserCommand";
                             MyCommand = "Null";
                         }
                     }
                    break;
                case "DisConnect":
                     // Disconnecting also sets DoneAll and restarts the basic list from index 0,
                     // while pending priority commands stay queued.
                     DoneAll = true;
                     Stage = "Start";
                     CommandIndex = 0;
                     MyCommand = "Null";
                     break;
                default:
                    Console.Write("ProcessControl進入不可能的stage = " + Stage);
                    break;
            }
            ReceiveStatus = 0;
        }

        /// <summary>
        /// Any stage other than SendRead logs and returns an empty array.
        /// </summary>
        public override byte[] GetSendByte()
        {
            byte[] A = new byte[0];
            switch(Stage)
            {
                case "SendRead":
                    A = CurrentCommand.SendData;
                    break;
                default :
                    Console.Write("GetSendByte進入不可能的stage = " + Stage);
                    break;
            }
            return A;
        }

        /// <summary>
        /// Decodes the bytes as ASCII. ProcessControl reads the resulting status on its next call.
        /// </summary>
        public override void InData(byte[] ReceiveData)
        {
            switch(Stage)
            {
                case "ReceiveRead" :
                    if(ReceiveData.Length == 0)
                    {
                        ReceiveStatus = 0;
                    }
                    else if (TakeReply(Encoding.ASCII.GetString(ReceiveData)))
                    {
                        ReceiveStatus = 1;
                    }
                    else
                    {
                        ReceiveStatus = 2;
                    }
                    break;
                default:
                    Console.Write("InData進入不可能的Stage中STage為" + Stage);
                    break;
            }
        }
        // Q1: 輸入電壓, 輸入故障電壓, 輸出電壓, 負載%, 頻率, 電池電壓, 溫度 -> 0xE000..0xE006
        private static readonly int[] Q1Scale = { 10, 10, 10, 1, 10, 100, 10 };
        // F: 額定電壓, 額定電流, 電池電壓, 頻率 -> 0xE010..0xE013
        private static readonly int[] FScale = { 10, 1, 100, 10 };

        /// <summary>
        /// Checks a whole reply to CurrentCommand and stores it in JMC; false leaves JMC as it was.
        /// </summary>
        private bool TakeReply(string Reply)
        {
            // The reply needs a leading marker and a trailing carriage return, and Text drops
            // both. For example, "(208.4 140.0 208.4 034 59.9 2.05 35.0 00110000\r" yields eight
            // Items.
            if (Reply.Length < 2 || !Reply.EndsWith("\r"))
                return false;
            string Text = Reply.Substring(1, Reply.Length - 2);
            // Doubled spaces produce empty items, which then fail the count or number checks.
            string[] Items = Text.Split(' ');
            switch (CurrentCommand.Kind)
            {
                case 0:
                    // "(MMM.M NNN.N PPP.P QQQ RR.R S.SS TT.T b7b6b5b4b3b2b1b0\r"
                    if (Reply[0] != '(' || Items.Length != 8 || Items[7].Length != 8 || Items[7].Trim('0', '1') != "")
                        return false;
                    // With the sample reply this stores 2084, 1400, 2084, 34, 599, 205 and 350 at
                    // 0xE000..0xE006.
                    if (!SetScaledWords(Items, Q1Scale, 0xE000))
                        return false;
                    int OldBits = JMC.GetWord(0xE007);
                    // The leftmost character is bit 7, so "00110000" parses to 48, with bits 4 and
                    // 5 set.
                    int NewBits = Convert.ToInt32(Items[7], 2);
                    JMC.SetWord(0xE007, NewBits);
                    // Events fire only for bits that differ from the word last stored at 0xE007,
                    // passing the bit number and its new state.
                    for (int Bit = 0; Bit < 8; Bit++)
                    {
                        bool On = ((NewBits >> Bit) & 1) == 1;
                        if (On == (((OldBits >> Bit) & 1) == 1))
                            continue;
                        // bit 4: UPS failed
                        if (Bit == 4)
                        {
                            if (AlarmEvent != null)
                                AlarmEvent(this, Bit, On);
                        }
                        else if (WarningEvent != null)
                            WarningEvent(this, Bit, On);
                    }
                    return true;
                case 1:
                    // "#公司 型號 版本\r"
                    if (Reply[0] != '#')
                        return false;
                    // Everything after '#' is stored, spaces included, with no item count check.
                    JMC.SetString(0xF000, Text, 0x80);
                    return true;
                case 2:
                    // "#MMM.M QQQ SS.SS RR.R\r"
                    if (Reply[0] != '#' || Items.Length != 4)
                        return false;
                    // "#220.0 005 48.00 50.0\r" stores 2200, 5, 4800 and 500 at 0xE010..0xE013.
                    return SetScaledWords(Items, FScale, 0xE010);
            }
            // Any other Kind is rejected, which InData records as status 2.
            return false;
        }

        /// <summary>
        /// Writes Items[i] x Scale[i] to the words from Adress on; when one is not a number, nothing is written.
        /// </summary>
        private bool SetScaledWords(string[] Items, int[] Scale, int Adress)
        {
            // Items needs at least Scale.Length entries, and callers check the exact count first.
            int[] Values = new int[Scale.Length];
            for (int i = 0; i < Scale.Length; i++)
            {
                double Value;
                if (!double.TryParse(Items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out Value))
                    return false;
                // Math.Round rounds halves to even by default. As a double, 2.05 x 100 is just
                // under 205 and still rounds to 205.
                Values[i] = (int)Math.Round(Value * Scale[i]);
            }
            for (int i = 0; i < Values.Length; i++)
                JMC.SetWord(Adress + i, Values[i]);
            return true;
        }

        /// <summary>
        /// Restarts from the connection test but keeps CommandIndex, both command lists and the
        /// counters.
        /// </summary>
        public override void Reset()
        {
            Stage = "Start";
            MyCommand = "Null";
        }
        public override void ClearVal()
        {
        }
        /// <summary>
        /// Handles function 0x03 only. Bytes 2-3 give the big-endian start word, and only byte 5,
        /// the low byte of the count, is used. A rejected request returns false and leaves SnedByte
        /// untouched.
        /// </summary>
        public override bool DataInAndMakeSendByte(byte[] ReceByte, ref byte[] SnedByte)
        {
            if (ReceByte == null || ReceByte.Length < 6)
                return false;
            if(SolarObj.JbusTool.DataCheck(ReceByte))
            {
                if (ReceByte[1] == 0x03)
                {
                    // The byte count must fit one byte, so at most 127 words. For example, 01 03
                    // E0 00 00 08 asks for 8 words from 0xE000, giving DataLength 16.
                    int DataLength = ReceByte[5] * 2;
                    int Address = ReceByte[2] * 0x100 + ReceByte[3];
                    if (DataLength == 0 || DataLength > 0xFF || !IsInMemRange(Address, DataLength / 2))
                        return false;
                    // The reply is the first two request bytes, the byte count and the data: 19
                    // bytes for that example before AddCrc.
                    SnedByte = new byte[DataLength + 3];
                    byte[] B = JMC.GetMem(Address, DataLength / 2);

                    SnedByte[0] = ReceByte[0];
                    SnedByte[1] = ReceByte[1];
                    SnedByte[2] = (byte)DataLength;
                    Array.Copy(B, 0, SnedByte, 3, Math.Min(B.Length, DataLength));
                    SolarObj.JbusTool.AddCrc(ref SnedByte);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both bounds are end-exclusive. 0xE1F8 with 8 words ends exactly at 0xE200 and passes,
        /// while 0xF03F with 2 words reaches 0xF041 and fails.
        /// </summary>
        private static bool IsInMemRange(int Address, int Count)
        {
            return (Address >= 0xE000 && Address + Count <= 0xE000 + 0x200)
                || (Address >= 0xF000 && Address + Count <= 0xF000 + 0x40);
        }
    }
}
