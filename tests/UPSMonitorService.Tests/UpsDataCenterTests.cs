using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace UPSMonitorService.Tests
{
    public class UpsDataCenterTests
    {
        /// <summary>Steps a data center on the link the way the service's worker does, until it has taken Replies replies.</summary>
        static CODE.UPSMEGAManageClass Poll(LanbeRix.ModelClass Link, int Replies)
        {
            DataCenterClass Engine = new DataCenterClass();
            Engine.MyLink = Link;
            CODE.UPSMEGAManageClass Ups = new CODE.UPSMEGAManageClass(1);
            Stopwatch Watch = Stopwatch.StartNew();
            // Each step feeds the command's result back into the state machine. The 30 s cap ends
            // the loop on a dead link and leaves the asserts to fail.
            while (Ups.TotalSendTime < Replies && Watch.Elapsed.TotalSeconds < 30)
                Ups.ProcessControl(Engine.DoCommand(Ups, Ups.GetStepCommand()));
            Link.DisConnect();
            return Ups;
        }

        /// <summary>Walks the state machine to ReceiveRead on a good link and gives it Text as the reply.</summary>
        static void Answer(CODE.UPSMEGAManageClass Ups, string Text)
        {
            // "true" reports each step as done, so the stages move on without a link.
            while (Ups.Stage != "ReceiveRead")
                Ups.ProcessControl("true");
            Ups.InData(Encoding.ASCII.GetBytes(Text));
            Ups.ProcessControl("");
        }

        static int[] Words(JBUS_Tool.JBUSMemClass JMC, int Adress, int Count)
        {
            int[] Values = new int[Count];
            for (int i = 0; i < Count; i++)
                Values[i] = JMC.GetWord(Adress + i);
            return Values;
        }

        static void AssertHoldsStandInReadings(CODE.UPSMEGAManageClass Ups)
        {
            // Three replies: Q1, F and I, one for each table checked below.
            Assert.Equal(3, Ups.SuccessTime);
            Assert.Equal(0, Ups.NoResponeTime + Ups.CrcErrorTime + Ups.ErrorTime);
            Assert.Equal(new[] { 2280, 1400, 2290, 18, 500, 225, 350, 0 }, Words(Ups.JMC, 0xE000, 8));
            Assert.Equal(new[] { 2300, 5, 1200, 500 }, Words(Ups.JMC, 0xE010, 4));
            Assert.Equal(TestFolder.I, Ups.JMC.GetString(0xF000, 0x40));
        }

        [Fact]
        public void PollsTheUpsOverRj45AndServesItsReadings()
        {
            string Dir = TestFolder.Make();
            int Port = TestFolder.FreePort();
            Process StandIn = TestFolder.StartStandIn(Port, TestFolder.WriteReadings(Dir, TestFolder.Q1));
            try
            {
                CODE.UPSMEGAManageClass Ups = Poll(new LanbeRix.RJ45("127.0.0.1," + Port), 3);
                AssertHoldsStandInReadings(Ups);

                byte[] Reply = null;
                Assert.True(Ups.DataInAndMakeSendByte(Ups.JMC.MakeSendCode(1, 0xE010, 4), ref Reply));
                // 1 = address, 3 = function, 8 = four words ×2, then 0x08FC = 2300, 0x0005 = 5,
                // 0x04B0 = 1200, 0x01F4 = 500. The two CRC bytes are left to DataCheck.
                Assert.Equal(new byte[] { 1, 3, 8, 0x08, 0xFC, 0x00, 0x05, 0x04, 0xB0, 0x01, 0xF4 }, new ArraySegment<byte>(Reply, 0, 11));
                Assert.True(SolarObj.JbusTool.DataCheck(Reply));
            }
            finally
            {
                TestFolder.Stop(StandIn);
            }
        }

        [Fact]
        public void PollsTheUpsOverRs232ThroughASocatPty()
        {
            // needs socat and, for Mono's SerialPort on a pty, LD_PRELOAD=stubs/ptyioctl.c built (README)
            string Dir = TestFolder.Make();
            int Port = TestFolder.FreePort();
            string Pty = Path.Combine(Dir, "ttyUPS");
            Process StandIn = TestFolder.StartStandIn(Port, TestFolder.WriteReadings(Dir, TestFolder.Q1));
            Process Socat = TestFolder.Start("socat", "pty,link=" + Pty + ",raw,echo=0 tcp:127.0.0.1:" + Port);
            try
            {
                // The pty link exists only once socat is up.
                TestFolder.WaitFor(() => File.Exists(Pty), "the socat pty");
                AssertHoldsStandInReadings(Poll(new LanbeRix.RS232(Pty + ",2400"), 3));
            }
            finally
            {
                TestFolder.Stop(Socat);
                TestFolder.Stop(StandIn);
            }
        }

        [Fact]
        public void ASendOnTheSharedLinkAfterAnotherMachineDroppedItCountsAsNoResponse()
        {
            DataCenterClass Engine = new DataCenterClass();
            // a link closed by another machine's DisConnect
            Engine.MyLink = new LanbeRix.RJ45("127.0.0.1," + TestFolder.FreePort());
            // Closed before any connect, as another machine's DisConnect would leave it.
            Engine.MyLink.DisConnect();
            CODE.UPSMEGAManageClass Ups = new CODE.UPSMEGAManageClass(2);
            while (Ups.Stage != "SendRead")
                Ups.ProcessControl("true");
            // Send, Sleep, Receive
            for (int Step = 0; Step < 3; Step++)
                Ups.ProcessControl(Engine.DoCommand(Ups, Ups.GetStepCommand()));
            // The failed send counts as no response, not as an error.
            Assert.Equal(1, Ups.NoResponeTime);
        }

        [Fact]
        public void RepliesThatAreNotWholeCountAsErrorsAndLeaveTheTablesAlone()
        {
            CODE.UPSMEGAManageClass Ups = new CODE.UPSMEGAManageClass(1);
            // Too few fields, then no closing \r, then a non-digit: each counts as a CRC error,
            // and none of them writes a word.
            Answer(Ups, "(228.0 140.0 229.0 018 50.0 2.25\r");
            Answer(Ups, "(228.0 140.0 229.0 018 50.0 2.25 35.0 00001000");
            Answer(Ups, "(228.0 1x0.0 229.0 018 50.0 2.25 35.0 00001000\r");
            Assert.Equal(3, Ups.CrcErrorTime);
            Assert.Equal(0, Ups.SuccessTime);
            Assert.Equal("DisConnect", Ups.Stage);
            Assert.Equal(new int[8], Words(Ups.JMC, 0xE000, 8));

            // An empty reply counts as no response, not as a CRC error.
            Answer(Ups, "");
            Assert.Equal(1, Ups.NoResponeTime);
            // an I reply is text after "#"; a Q1-shaped reply to it is not one
            Answer(Ups, "(" + TestFolder.Q1 + "\r");
            Answer(Ups, "(" + TestFolder.Q1 + "\r");
            Assert.Equal(1, Ups.SuccessTime);
            Assert.Equal(4, Ups.CrcErrorTime);
        }

        [Fact]
        public void APriorityCommandIsReadOnceAndThenThePollGoesOn()
        {
            CODE.UPSMEGAManageClass Ups = new CODE.UPSMEGAManageClass(1);
            // A priority command is read before the normal poll; the Q1 reply after it shows the
            // poll has resumed.
            Ups.AddReadDataCommand(true, "F\r", 2, 50, 500);
            Answer(Ups, "#" + TestFolder.F + "\r");
            Answer(Ups, "(" + TestFolder.Q1 + "\r");
            Assert.Equal(2, Ups.SuccessTime);
            Assert.Equal(0, Ups.NoResponeTime + Ups.ErrorTime);
            Assert.Equal(new[] { 2300, 5, 1200, 500 }, Words(Ups.JMC, 0xE010, 4));
        }

        [Fact]
        public void StatusBitChangesRaiseTheAlarmForBit4AndWarningsForTheOthers()
        {
            CODE.UPSMEGAManageClass Ups = new CODE.UPSMEGAManageClass(1);
            List<string> Events = new List<string>();
            Ups.AlarmEvent = (DataCenter, Index, On) => Events.Add("alarm " + Index + " " + On);
            Ups.WarningEvent = (DataCenter, Index, On) => Events.Add("warning " + Index + " " + On);

            Answer(Ups, "(" + TestFolder.Q1 + "\r");
            Answer(Ups, "#" + TestFolder.I + "\r");
            Answer(Ups, "#" + TestFolder.F + "\r");
            Assert.Empty(Events);
            // Status characters read left to right as bits 7 down to 0. "10010000" turns on bit 7
            // (warning) and bit 4 (alarm); "10000000" turns off bit 4 only and leaves 0x80. The
            // all-zero first reply raises nothing.
            Answer(Ups, "(228.0 140.0 229.0 018 50.0 2.25 35.0 10010000\r");
            Answer(Ups, "(228.0 140.0 229.0 018 50.0 2.25 35.0 10000000\r");

            Assert.Equal(new[] { "alarm 4 True", "warning 7 True", "alarm 4 False" }, Events);
            Assert.Equal(0x80, Ups.JMC.GetWord(0xE007));
        }

        [Fact]
        public void JbusReadsOutsideTheTablesOrWithABadCrcGetNoReply()
        {
            CODE.UPSMEGAManageClass Ups = new CODE.UPSMEGAManageClass(1);
            byte[] Reply = null;
            // 0xE1FE with 2 words ends at 0xE1FF inside the table; 3 words run past it.
            Assert.True(Ups.DataInAndMakeSendByte(Ups.JMC.MakeSendCode(1, 0xE1FE, 2), ref Reply));
            Assert.True(Ups.DataInAndMakeSendByte(Ups.JMC.MakeSendCode(1, 0xF03F, 1), ref Reply));
            Assert.False(Ups.DataInAndMakeSendByte(Ups.JMC.MakeSendCode(1, 0xE1FE, 3), ref Reply));
            // An address outside both tables, a zero count and a write (function 06) all get no
            // reply.
            Assert.False(Ups.DataInAndMakeSendByte(Ups.JMC.MakeSendCode(1, 0xD000, 1), ref Reply));
            Assert.False(Ups.DataInAndMakeSendByte(Ups.JMC.MakeSendCode(1, 0xE000, 0), ref Reply));
            Assert.False(Ups.DataInAndMakeSendByte(SolarObj.JbusTool.Make06SendCommand(1, 0xE000, 1), ref Reply));
            byte[] BadCrc = Ups.JMC.MakeSendCode(1, 0xE000, 1);
            // Byte 7 is the last of the two CRC bytes in the 8-byte request.
            BadCrc[7] ^= 1;
            Assert.False(Ups.DataInAndMakeSendByte(BadCrc, ref Reply));
        }
    }
}
