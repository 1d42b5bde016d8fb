using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

// the service's JBUS server listens on port 80, and the stand-ins run on this machine: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UPSMonitorService.Tests
{
    /// <summary>
    /// Fresh folders, the event log made from its shipped schema, and the UPS stand-in (stubs/).
    /// </summary>
    static class TestFolder
    {
        /// <summary>
        /// The eight fields land in words 0xE000-0xE007 as 2280, 1400, 2290, 18, 500, 225, 350, 0,
        /// so one decimal is kept by ×10 and 2.25 by ×100. The last field holds the status bits and
        /// is the only "00000000" in the text, which the service test replaces.
        /// </summary>
        public const string Q1 = "228.0 140.0 229.0 018 50.0 2.25 35.0 00000000";
        public const string F = "230.0 005 12.00 50.0";
        public const string I = "ACME-POWER      PT-1000    V1.02";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public static string Make()
        {
            string Dir = Path.Combine(Path.GetTempPath(), "upstest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            return Dir;
        }

        public static void RunSql(string DataBase, string Sql)
        {
            using (SqliteConnection Conn = new SqliteConnection("Data Source=" + DataBase))
            {
                Conn.Open();
                new SqliteCommand(Sql, Conn).ExecuteNonQuery();
            }
        }

        public static string MakeDataBase(string Dir, string Name, string Sql)
        {
            string DataBase = Path.Combine(Dir, Name);
            // Opening a SQLite path creates the file, so the schema script alone makes the
            // database.
            RunSql(DataBase, Sql);
            return DataBase;
        }

        public static string MakeEventDataBase(string Dir)
        {
            return MakeDataBase(Dir, "Event.mdb", File.ReadAllText(Path.Combine(Bin, "Event.sql")));
        }

        /// <summary>Each event row as "machine,event,on/off,kind".</summary>
        public static string[] EventRows(string Dir)
        {
            CODE.EventDataBase EventLog = new CODE.EventDataBase();
            EventLog.Init(Dir + "\\Event.mdb");
            DataTable Table = EventLog.LoadAllEvent();
            string[] Rows = new string[Table.Rows.Count];
            for (int i = 0; i < Rows.Length; i++)
                Rows[i] = string.Join(",", Table.Rows[i][1], Table.Rows[i][2], Table.Rows[i][3], Table.Rows[i][4]);
            return Rows;
        }

        public static string WriteReadings(string Dir, string Q1Text)
        {
            string File = Path.Combine(Dir, "readings.txt");
            System.IO.File.WriteAllText(File, "Q1: " + Q1Text + "\nF: " + F + "\nI: " + I + "\n");
            return File;
        }

        public static int FreePort()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            // The port is free again on return; the caller binds it later.
            Listener.Stop();
            return Port;
        }

        public static Process Start(string Program, string Arguments)
        {
            return Process.Start(new ProcessStartInfo(Program, Arguments) { UseShellExecute = false });
        }

        public static Process StartStandIn(int Port, string ReadingsFile)
        {
            Process StandIn = Start("python3", "\"" + Path.Combine(Bin, "ups_standin.py") + "\" --port " + Port + " --file \"" + ReadingsFile + "\"");
            // Returns only once a connect succeeds, so a caller's first link attempt never meets a
            // refused port.
            WaitFor(() =>
            {
                try { new TcpClient("127.0.0.1", Port).Close(); return true; }
                catch (SocketException) { return false; }
            }, "the UPS stand-in to listen");
            return StandIn;
        }

        public static void Stop(Process Child)
        {
            // Kill on an exited process throws; WaitForExit lets the port be bound again, as a
            // restart on the same port needs.
            if (!Child.HasExited)
                Child.Kill();
            Child.WaitForExit();
        }

        public static void WaitFor(Func<bool> Done, string What)
        {
            Stopwatch Watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so one already met returns at once.
            while (!Done())
            {
                if (Watch.Elapsed.TotalSeconds > 30)
                    throw new TimeoutException("waited 30 s for " + What);
                Thread.Sleep(50);
            }
        }
    }
}
