using System;
using System.Data;
using Xunit;

namespace UPSMonitorService.Tests
{
    public class EventLogTests
    {
        [Fact]
        public void WrittenEventsComeBackAndRemovingOldDataKeepsTheNewest()
        {
            string Dir = TestFolder.Make();
            TestFolder.MakeEventDataBase(Dir);
            CODE.EventDataBase EventLog = new CODE.EventDataBase();
            EventLog.Init(Dir + "\\Event.mdb");
            for (int i = 0; i < 5; i++)
                Assert.True(EventLog.WriteDataBase(new DateTime(2026, 1, 2, 10, 0, i), 2, 10 + i, i % 2 == 0, 3));

            DataTable Table = EventLog.LoadAllEvent();
            Assert.Equal(5, Table.Rows.Count);
            // Rows come back in written order, so row 1 is the event at 10:00:01.
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 1), (DateTime)Table.Rows[1][0]);
            Assert.Equal("2,11,0,3", string.Join(",", Table.Rows[1][1], Table.Rows[1][2], Table.Rows[1][3], Table.Rows[1][4]));

            EventLog.RemoveldData(2);
            // Keeping 2 leaves only the two newest events, i = 3 and 4.
            Assert.Equal(new[] { "2,13,0,3", "2,14,1,3" }, TestFolder.EventRows(Dir));
        }

        [Fact]
        public void AMissingEventDataBaseIsNeitherWrittenNorMade()
        {
            string Dir = TestFolder.Make();
            CODE.EventDataBase EventLog = new CODE.EventDataBase();
            EventLog.Init(Dir + "\\Event.mdb");
            Assert.False(EventLog.WriteDataBase(DateTime.Now, 0, 0, true, 0));
            // A missing database gives null, not an empty table.
            Assert.Null(EventLog.LoadAllEvent());
            // Opening fails rather than creating the file.
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Dir, "Event.mdb")));
        }

        [Fact]
        public void LanguageTablesLoadTheChosenLanguageColumn()
        {
            string[] Tables = { "Status", "Warning", "WarningBack", "Measure", "Unit", "Parameter", "Config", "ConfigUnit",
                                "SettingForm", "Schedule", "Other", "StatusOn", "StatusOff", "AlarmOn", "AlarmOff" };
            string Sql = "";
            foreach (string Table in Tables)
                Sql += "CREATE TABLE [" + Table + "] (English TEXT, Chinese TEXT);"
                     + "INSERT INTO [" + Table + "] VALUES ('" + Table + " 1', '" + Table + " 1 zh'), ('" + Table + " 2', '" + Table + " 2 zh');";
            string Dir = TestFolder.Make();
            TestFolder.MakeDataBase(Dir, "Language.mdb", Sql);

            InerFace.LanguageClass Language = new InerFace.LanguageClass();
            Language.SetPath(Dir);
            // Index 1 picks the second column, Chinese, in every table.
            Language.Load(1);

            string[][] Loaded = { Language.StatusString, Language.WarningString, Language.WarningBackString, Language.MeasureString,
                                  Language.UnitString, Language.ParameterString, Language.ConfigString, Language.ConfigUnit,
                                  Language.SettingForm, Language.ScheduleString, Language.OtherString, Language.StatusOnString,
                                  Language.StatusOffString, Language.AlarmOnString, Language.AlarmOffString };
            for (int i = 0; i < Tables.Length; i++)
                Assert.Equal(new[] { Tables[i] + " 1 zh", Tables[i] + " 2 zh" }, Loaded[i]);
        }
    }
}
