/*
 * Stores timestamped machine events in an OLE DB database file and reads or prunes them. Init
 * records the file path. Every write, read and delete then opens the shared connection through
 * Connect and closes it again before returning, so no connection stays open between calls. An
 * event is flattened into a semicolon-separated string with a matching list of field types and
 * handed to the generic insert, which binds each piece as a positional parameter.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.OleDb;

namespace CODE
{
    class EventDataBase
    {
        protected string MyDataBaseName = "";
        /// <summary>
        /// One connection object is reused by every call. Connect assigns its connection string on
        /// each open, which the connection only accepts while it is closed.
        /// </summary>
        OleDbConnection conn = new OleDbConnection();


        //初始化設定DataBase的檔名
        public void Init(string DatabaseName)
        {
            MyDataBaseName = DatabaseName;
        }

        //Open資料Database,以及對連線物件Conn設定                
        public bool Connect()
        {
            try
            {
                // Init must run first so the data source names the database file. Any failure to
                // open is printed and reported as false.
                conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + MyDataBaseName + ";";
                conn.Open();
                return true;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.ToString());
                return false;
            }
        }

        //關閉DataBase連線            
        public void DisConnect()
        {
            conn.Close();
        }


        //寫入新的事件記錄(年，月，日，時，分，秒，MechineIndex,事件編號)
        public bool WriteDataBase(DateTime InTime, int MachineIndex, int EventNumber, bool OnOff, int Kind)
        {
            // Format To Time  YYY/MM/DD HH:mm:SS
            string MyTime = InTime.ToShortDateString() + " " + InTime.ToString("HH:mm:ss");
            // Example: MachineIndex 3, EventNumber 12, OnOff true and Kind 2 give
            // "<time>;3;12;1;2", five pieces that line up with the five field types passed below.
            string MyData = MyTime + ";" +
                            MachineIndex.ToString() + ";" +
                            EventNumber.ToString();
            if (OnOff)
                MyData = MyData + ";1";
            else
                MyData = MyData + ";0";
            MyData = MyData + ";" + Kind.ToString();
            // Only the first piece is typed "Time". The other type names fall to the default case,
            // so those values are bound as strings and the provider converts them to the column
            // types.
            return WriteDataBase("Event", "Time;Value;Value;Value;Value", MyData);
        }




        //=====================================================================
        // DateBase Write/Read
        //=====================================================================
        //寫入資料在本地端的SQLDB 
        public bool WriteDataBase(string tableName, string FieldType, string InData)
        {
            string sqlString = "";
            // FieldType is indexed in step with InData, so it needs at least as many entries;
            // surplus entries are ignored.
            string[] MyFeildType = FieldType.Split(';');
            string[] MyData = InData.Split(';');
            List<object> MyValues = new List<object>();
            if (!Connect())
                return false;

            // tableName goes into the statement as text, while values become ? placeholders. OLE
            // DB binds those by position, so the pieces must follow the table's column order.
            sqlString = "INSERT INTO " + tableName + " values(";
            for (int i = 0; i < MyData.Length; i++)
            {
                switch (MyFeildType[i])
                {
                    case "Time":
                        {
                            DateTime MyTime;
                            // A piece that parses as a date is bound as OleDbType.Date. Parsing
                            // uses the current culture, the same one ToShortDateString used when
                            // the string was built.
                            if (DateTime.TryParse(MyData[i], out MyTime))
                                MyValues.Add(MyTime);
                            else
                                MyValues.Add(MyData[i]);
                            sqlString = sqlString + "?" + ",";
                        }
                        break;
                    case "String":
                        MyValues.Add(MyData[i]);
                        sqlString = sqlString + "?" + ",";
                        break;
                    default:
                        MyValues.Add(MyData[i]);
                        sqlString = sqlString + "?" + ",";
                        break;
                }
            }
            // Split always yields at least one piece, so at least one "?," was appended; this
            // removes the final comma.
            sqlString = sqlString.Remove(sqlString.Length - 1);
            sqlString = sqlString + ")";

            OleDbCommand command = new OleDbCommand(sqlString, conn);
            foreach (object MyValue in MyValues)
            {
                // Parameters are added in the same order as the placeholders, which is what
                // positional binding needs.
                if (MyValue is DateTime)
                    command.Parameters.Add("?", OleDbType.Date).Value = MyValue;
                else
                    command.Parameters.AddWithValue("?", MyValue);
            }

            // A failed connect or insert gives false; an insert error is also printed.
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception E)
            {
                Console.Write(E.ToString());
                DisConnect();
                return false;
            }
            DisConnect();
            return true;

        }

        //讀取所有資料庫中的事件資料
        public DataTable LoadAllEvent()
        {
            // There is no ORDER BY, so rows come back in the provider's order; RemoveldData
            // depends on that order.
            string sqlString = "Select *  From [Event]";

            if (!Connect())
                return null;

            OleDbDataAdapter command = new OleDbDataAdapter(sqlString, conn);
            DataTable dt = new DataTable();

            command.Fill(dt);
            command.Dispose();
            conn.Close();

            return dt;
        }


        //刪除超過一定時間的資料(如刪除一年前的資料)
        public void RemoveldData(int number)
        {
            // Keeps the last number rows in LoadAllEvent's order and deletes the older ones by
            // time.
            DataTable dt = LoadAllEvent();
            DateTime EndTime;                                          //傳進來的時間是結束時間
            string sqlString = "";

            if (dt == null)
                return;

            // With a row count at or below number, nothing is deleted.
            if (dt.Rows.Count > number)
            {
                // Example: 10 rows with number 3 give index 6. Its first column, cast to DateTime,
                // becomes the cutoff, and every row stamped at or before it is deleted. That
                // leaves rows 7 to 9 when times ascend; rows sharing the cutoff time go too.
                EndTime = (DateTime)dt.Rows[dt.Rows.Count - number - 1][0];

                if (!Connect())
                    return;

                sqlString = "DELETE FROM Event WHERE [MyDateTime] <= ?";

                OleDbCommand command = new OleDbCommand(sqlString, conn);
                command.Parameters.Add("?", OleDbType.Date).Value = EndTime;

                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception E)
                {
                    Console.Write(E.ToString());
                }

                DisConnect();
            }
        }

    }
}
