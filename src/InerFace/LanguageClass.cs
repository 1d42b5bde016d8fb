/*
 * Loads the interface text for one language from Language.mdb, an Access database in the folder
 * given to SetPath, which must be called first. Load opens one Jet OLE DB connection, fills each
 * public array from its table through LoadTable, and closes the connection in finally. Each array
 * gets one string per table row, taken from the column numbered CountryIndex.
 */
namespace InerFace
{
	/// <summary>
	/// 語系存取之類別,使用下列方法前,請先設定語系Path.
	/// </summary>
	public class LanguageClass
	{
		private string MyPath="";
		public string[] StatusString=new string[0];
		public string[] WarningString=new string[0];
		public string[] MeasureString=new string[0];
		public string[] UnitString=new string[0];
		public string[] ParameterString=new string[0];
		public string[] ConfigString=new string[0];
		public string[] ConfigUnit=new string[0];
		public string[] ScheduleString=new string[0];
		public string[] OtherString=new string[0];
		public string[] SettingForm=new string[0];
		public string[] WarningBackString=new string[0];
        public string[] StatusOnString = new string[0];
        public string[] StatusOffString = new string[0];
        public string[] AlarmOnString = new string[0];
        public string[] AlarmOffString = new string[0];

		public void SetPath(string InPath)
		{
			MyPath=InPath;
		}
		/// <summary>
		/// If one table fails, the exception propagates after the connection closes. Arrays
		/// assigned earlier keep their new values, and later ones keep their old ones.
		/// </summary>
		public void Load(int CountryIndex)
		{
			System.Data.OleDb.OleDbConnection MyConn=new System.Data.OleDb.OleDbConnection();
			MyConn.ConnectionString="Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+MyPath+@"\Language.mdb";
			MyConn.Open();

			try
			{
				StatusString=LoadTable("Status",CountryIndex,MyConn);
				WarningString=LoadTable("Warning",CountryIndex,MyConn);
				WarningBackString=LoadTable("WarningBack",CountryIndex,MyConn);
				MeasureString=LoadTable("Measure",CountryIndex,MyConn);
				UnitString=LoadTable("Unit",CountryIndex,MyConn);
				ParameterString=LoadTable("Parameter",CountryIndex,MyConn);
				ConfigString=LoadTable("Config",CountryIndex,MyConn);
				ConfigUnit=LoadTable("ConfigUnit",CountryIndex,MyConn);
				SettingForm=LoadTable("SettingForm",CountryIndex,MyConn);
				ScheduleString=LoadTable("Schedule",CountryIndex,MyConn);
				OtherString=LoadTable("Other",CountryIndex,MyConn);
                StatusOnString = LoadTable("StatusOn", CountryIndex, MyConn);
                StatusOffString = LoadTable("StatusOff", CountryIndex, MyConn);
                AlarmOnString = LoadTable("AlarmOn", CountryIndex, MyConn);
                AlarmOffString = LoadTable("AlarmOff", CountryIndex, MyConn);
			}
			finally
			{
				MyConn.Close();
			}
		}
		public string[] LoadTable(string TableName,int CountryIndex,System.Data.OleDb.OleDbConnection conn)
		{
			// Brackets quote the name, and doubling ] keeps it one identifier: "a]b" becomes
			// "[a]]b]", and null becomes "[]".
			string SafeTableName="["+(TableName??"").Replace("]","]]")+"]";
			System.Data.OleDb.OleDbDataAdapter MyAdapter=new System.Data.OleDb.OleDbDataAdapter("SELECT * from "+SafeTableName,conn);
			System.Data.DataTable MyDataTable=new System.Data.DataTable();
			MyAdapter.Fill(MyDataTable);
			MyAdapter.Dispose();
			// Entry i is row i in the order the query returns rows, since there is no ORDER BY. A
			// CountryIndex past the last column throws, and a null cell becomes an empty string.
			string[] TmpArr=new string[MyDataTable.Rows.Count];
			for(int i=0;i<MyDataTable.Rows.Count;i++)
				TmpArr[i]=MyDataTable.Rows[i][CountryIndex].ToString();
			return TmpArr;
		}
	}
}
