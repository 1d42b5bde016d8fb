/*
 * Stores timestamped measurement lines as text files under DataBasePath, in one folder per month
 * named with a four-digit year and two-digit month, and one file per day. It also deletes folders
 * and files older than a given number of months. Init must run first. SaveData calls
 * CheckDirAndFile, which sets FocusDir, and then builds its path from it.
 */
namespace CODE
{
    class DataBaseTxtClass
    {
         protected string MyDataBaseName = "";
         protected string DataBasePath = "";
         protected string FocusDir ="";
         protected int FocusYear= 0;
         protected int FocusMonth = 0;
        /// <summary>
        /// Seconds are rounded down to a multiple of this value when stamping lines, so it must not
        /// be zero.
        /// </summary>
        public int MyTimeSpan = 1;
        public void  Init(string InDataBasePath, string DatabaseName,int TimeSp)    //初始化
        {
            DataBasePath = InDataBasePath;
            MyDataBaseName = DatabaseName;
            MyTimeSpan = TimeSp;
        }


        /// <summary>
        /// Sets FocusYear and FocusMonth and builds FocusDir as four-digit year plus two-digit
        /// month, then creates that folder if absent; returns false only when creation fails.
        /// </summary>
        protected bool CheckDirAndFile(System.DateTime InTime)
        {
            
            FocusYear = InTime.Year;
            FocusMonth = InTime.Month;
            FocusDir = string.Format("{0:0000}", FocusYear) + string.Format("{0:00}", FocusMonth);
            
            if (FileTool.CheckDirExits(DataBasePath + "\\" + FocusDir) == false)
            {
                if (FileTool.CreatDir(DataBasePath + "\\" + FocusDir) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public void  SaveData(System.DateTime InTime, InerFace.AllDataClass ADC)       //存入数据
        {
            if (!CheckDirAndFile(InTime)) return; 
 
            //生成数据文件名字
            int day = InTime.Day;
            // The path is DataBasePath, then the month folder, then the name, an underscore and
            // the two-digit day of the month.
            string  theFilePath =  DataBasePath +  "\\" + FocusDir + "\\" + MyDataBaseName + "_" + string.Format("{0:00}", day);
        
            //生成当前时间的字符串
            int theSecond =  InTime.Second / MyTimeSpan * MyTimeSpan ;
        
            // With MyTimeSpan 5, second 37 becomes 37/5*5 = 35, so the stamp is HHmm followed by
            // 35.
            string thestr = InTime.ToString("HHmm") + string.Format("{0:00}",theSecond);

            // Appends ";index:value" for each of the 74 entries whose ShotOut is true; the line
            // then gets CRLF and is appended to the day's file.
            for (int i = 0; i < 74; i++)
            {
                if (ADC.Measure[i].ShotOut == true)
                {
                    thestr += ";" + i.ToString() + ":" + ADC.Measure[i].ValueF.ToString();
                }
            }
            thestr += "\r\n";
            FileTool.AddWriteFile(theFilePath, thestr);
        }

        public void RemoveOldData(int LifeMon)      // 删除过期数据
        {
            string theDirStr = "";
             // 当前日期 前LifeMon+1 到 前LifeMon+12 个月的 月数据目录
            for (int i = 1; i < 13; i++)
            {
               theDirStr = (System.DateTime.Now.AddMonths(-LifeMon - i)).ToString("yyyyMM");
               FileTool.DelDir(DataBasePath + "\\" + theDirStr);
                
            }
            // 当前日期 前LifeMon 的 月数据目录
            theDirStr = (System.DateTime.Now.AddMonths(-LifeMon)).ToString("yyyyMM");

            // Runs from one less than today's day number down to 1; on the 10th it removes days 9
            // to 1, for each prefix 0_ through 3_.
            for (int day = System.DateTime.Now.Day -1; day >0; day--)
            {
                for (int i = 0; i < 4; i++) FileTool.DelFile(DataBasePath + "\\" + theDirStr + "\\" + i.ToString() + "_" + string.Format("{0:00}", day));

            }
        }
    }
}
