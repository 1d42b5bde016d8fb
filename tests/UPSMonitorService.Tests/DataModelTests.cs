using System;
using System.IO;
using Xunit;

namespace UPSMonitorService.Tests
{
    public class DataModelTests
    {
        /// <summary>Inf_Status with one point at 0xD000 bit 3, Inf_Measure with 74 points from 0xD010; all other kinds empty.</summary>
        static InerFace.AllDataClass LoadPoints(string Dir)
        {
            File.WriteAllText(Path.Combine(Dir, "Inf_Status"), "Adress\tKind\tLen\tRatio\tBool\tIndex\tMax\tMin\tNote\tUser\tDefault\nD000\t0\t1\t1\t3\t0\t1\t0\t-\tTRUE\tTRUE");
            string Measure = "Adress\tKind\tLen\tRatio\tBool\tIndex\tMax\tMin\tNote\tUser\tDefault";
            for (int i = 0; i < 74; i++)
                Measure += "\n" + Convert.ToString(0xD010 + i, 16) + "\t" + (i == 1 ? "3\t1\t1" : "1\t1\t10") + "\t0\t" + i + "\t500\t0\t-\tTRUE\tFALSE";
            File.WriteAllText(Path.Combine(Dir, "Inf_Measure"), Measure);
            InerFace.AllDataClass ADC = new InerFace.AllDataClass();
            ADC.LoadInf(Dir, false);
            return ADC;
        }

        /// <summary>Measure 0 = 230.1 (x10), measure 1 = -1 (signed), measure 2 = 50.0 but not shown; status bit 3 on and shown.</summary>
        static JBUS_Tool.JBUSMemClass Registers()
        {
            JBUS_Tool.JBUSMemClass JMC = new JBUS_Tool.JBUSMemClass();
            JMC.AddMem(0xD000, 0x300);
            // With ratio 10, 2301 reads as 230.1.
            JMC.SetWord(0xD010, 2301);
            JMC.SetWord(0xD011, 0xFFFF);
            // 500 is set, yet measure 2 must stay at 0 because it is not shown.
            JMC.SetWord(0xD012, 500);
            JMC.SetBool(0xD000, 3, true);
            JMC.SetBool(0xD200, 3, true);
            JMC.SetWord(0xD210, 3);
            return JMC;
        }

        [Fact]
        public void ShownPointsAreDecodedFromTheRegistersAndLabelled()
        {
            InerFace.AllDataClass ADC = LoadPoints(TestFolder.Make());
            // 1 status point plus 74 measure points.
            Assert.Equal(75, ADC.ALLInf.Length);
            JBUS_Tool.JBUSMemClass JMC = Registers();
            // Show flags are set before decoding, since only shown points take their register
            // value.
            ADC.SetShowOut(JMC);
            ADC.InJbusData(JMC);

            Assert.True(ADC.Status[0].ValueB);
            Assert.Equal("230.1", ADC.Measure[0].StrVal);
            Assert.Equal(-1f, ADC.Measure[1].ValueF);
            Assert.False(ADC.Measure[2].ShotOut);
            Assert.Equal(0f, ADC.Measure[2].ValueF);

            InerFace.LanguageClass Language = new InerFace.LanguageClass();
            Language.StatusString = new[] { "On battery" };
            Language.MeasureString = new string[74];
            Language.UnitString = new string[74];
            Language.MeasureString[1] = "Temperature";
            Language.UnitString[1] = "C";
            ADC.SetLang(Language);
            Assert.Equal("On battery", ADC.Status[0].MyString);
            Assert.Equal("Temperature", ADC.Measure[1].MyString);
            Assert.Equal("C", ADC.Measure[1].MyUnit);
        }

        [Fact]
        public void HistoryFilesHoldTheShownMeasuresAndOldMonthsAreRemoved()
        {
            string Dir = TestFolder.Make();
            InerFace.AllDataClass ADC = LoadPoints(Dir);
            JBUS_Tool.JBUSMemClass JMC = Registers();
            ADC.SetShowOut(JMC);
            ADC.InJbusData(JMC);
            CODE.DataBaseTxtClass History = new CODE.DataBaseTxtClass();
            History.Init(Dir, "0", 10);
            History.SaveData(new DateTime(2026, 3, 5, 14, 5, 47), ADC);
            History.SaveData(new DateTime(2026, 3, 5, 14, 5, 59), ADC);
            // 14:05:47 and 14:05:59 are stored as 140540 and 140550, cut down to 10 seconds. They
            // go to month folder 202603, file 0_05, and only the shown measures 0 and 1 are
            // written.
            Assert.Equal("140540;0:230.1;1:-1\r\n140550;0:230.1;1:-1\r\n", File.ReadAllText(Path.Combine(Dir, "202603", "0_05")));

            string Gone = DateTime.Now.AddMonths(-3).ToString("yyyyMM");
            string Edge = DateTime.Now.AddMonths(-2).ToString("yyyyMM");
            string Kept = DateTime.Now.AddMonths(-1).ToString("yyyyMM");
            string Today = "0_" + DateTime.Now.Day.ToString("00");
            string Yesterday = "0_" + (DateTime.Now.Day - 1).ToString("00");
            foreach (string Month in new[] { Gone, Edge, Kept })
                Directory.CreateDirectory(Path.Combine(Dir, Month));
            File.WriteAllText(Path.Combine(Dir, Edge, Today), "");
            File.WriteAllText(Path.Combine(Dir, Edge, Yesterday), "");
            // Keeping 2 months removes the month 3 back, keeps the month 1 back, and in the month
            // 2 back removes earlier days but keeps today.
            History.RemoveOldData(2);
            Assert.False(Directory.Exists(Path.Combine(Dir, Gone)));
            Assert.True(Directory.Exists(Path.Combine(Dir, Kept)));
            Assert.True(File.Exists(Path.Combine(Dir, Edge, Today)));
            // on the 1st there is no earlier day, and "0_00" is no day
            Assert.Equal(DateTime.Now.Day == 1, File.Exists(Path.Combine(Dir, Edge, Yesterday)));
            // a month folder that was removed reports so
            Assert.True(CODE.FileTool.DelDir(Path.Combine(Dir, Kept)));
        }
    }
}
