using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xunit;

namespace UPSMonitorService.Tests
{
    public class ServiceTests
    {
        /// <summary>Sends a JBUS frame to the service's server on port 80 and gives back its reply, or null.</summary>
        static byte[] JbusRequest(byte[] Request)
        {
            try
            {
                using (TcpClient Client = new TcpClient("127.0.0.1", 80))
                {
                    // Without a timeout Read would block on a request the server ignores; after 2
                    // s it throws, and the catch turns that into null.
                    Client.ReceiveTimeout = 2000;
                    Client.GetStream().Write(Request, 0, Request.Length);
                    byte[] Buffer = new byte[512];
                    int Length = Client.GetStream().Read(Buffer, 0, Buffer.Length);
                    return Buffer.Take(Length).ToArray();
                }
            }
            catch (Exception)
            {
                // Refused connects while the engine is still starting also end here, so WaitFor
                // callers simply poll again.
                return null;
            }
        }

        /// <summary>Count event rows from the From-th on, in order of machine (the machines log in either order).</summary>
        static string[] SortedRows(string Dir, int From, int Count)
        {
            return TestFolder.EventRows(Dir).Skip(From).Take(Count).OrderBy(Row => Row, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ServesEachUpsOnTheLinkOverJbusAndLogsItsLinkAndStatusEvents()
        {
            string Dir = TestFolder.Make();
            TestFolder.MakeEventDataBase(Dir);
            int Port = TestFolder.FreePort();
            string Readings = TestFolder.WriteReadings(Dir, TestFolder.Q1);
            Setting MySetting = new Setting();
            MySetting.SetPath(Dir);
            MySetting.ConnectType = "RJ45";
            MySetting.ConnectSetting = "127.0.0.1," + Port;
            MySetting.WebServerEnable = true;
            // machines 1 and 2 share the link
            MySetting.MachineCount = 2;
            // The engine is given only the folder, so the settings must be on disk before
            // Engine.Start.
            MySetting.SaveSetIMY();

            Process StandIn = TestFolder.StartStandIn(Port, Readings);
            DataCenterClass Engine = new DataCenterClass();
            Engine.Start(Dir);
            try
            {
                foreach (byte ID in new byte[] { 1, 2 })
                {
                    byte[] Request = new JBUS_Tool.JBUSMemClass().MakeSendCode(ID, 0xE000, 8);
                    byte[] Reply = null;
                    // 21 bytes = address, function, count 16, eight words, CRC. 0x08E8 = 2280 is
                    // the first Q1 field ×10, so replies from still-empty tables are skipped until
                    // the poll has filled them.
                    TestFolder.WaitFor(() => (Reply = JbusRequest(Request)) != null && Reply.Length == 21 && Reply[3] == 0x08 && Reply[4] == 0xE8, "the UPS readings over JBUS");
                    Assert.True(SolarObj.JbusTool.DataCheck(Reply));
                    Assert.Equal(new byte[] { ID, 3, 16 }, Reply.Take(3));
                }
                // Machine 3 is past MachineCount, so the server stays silent and the read times
                // out to null.
                Assert.Null(JbusRequest(new JBUS_Tool.JBUSMemClass().MakeSendCode(3, 0xE000, 8)));

                // machine index, event 0, on, kind 0: each machine connected
                Assert.Equal(new[] { "0,0,1,0", "1,0,1,0" }, SortedRows(Dir, 0, 2));

                // Turns two status bits on for both machines; each machine logs two rows, six in
                // all.
                File.WriteAllText(Readings, File.ReadAllText(Readings).Replace("00000000", "00010001"));
                TestFolder.WaitFor(() => TestFolder.EventRows(Dir).Length == 6, "the status events");
                Assert.Equal(new[] { "0,0,1,0", "0,0,1,3", "0,4,1,2", "1,0,1,0", "1,0,1,3", "1,4,1,2" }, SortedRows(Dir, 0, 6));

                TestFolder.Stop(StandIn);
                TestFolder.WaitFor(() => TestFolder.EventRows(Dir).Length == 8, "the disconnect events");
                StandIn = TestFolder.StartStandIn(Port, Readings);
                TestFolder.WaitFor(() => TestFolder.EventRows(Dir).Length == 10, "the connect events");
                Assert.Equal(new[] { "0,0,0,1", "1,0,0,1" }, SortedRows(Dir, 6, 2));
                Assert.Equal(new[] { "0,0,1,0", "1,0,1,0" }, SortedRows(Dir, 8, 2));
            }
            finally
            {
                Engine.Stop();
                TestFolder.Stop(StandIn);
            }
        }
    }
}
