// Stand-in for System.Data.OleDb: the Jet engine (Microsoft.Jet.OLEDB.4.0) does not exist under
// Mono, whose own OleDb throws NotImplementedException. Only the members that EventDataBase and
// LanguageClass call are here; they hand the SQL on, unchanged, to SQLite through Mono.Data.Sqlite.
// The .mdb files they name are SQLite databases.
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date = 7
    }

    public class OleDbParameter
    {
        public object Value;
    }

    public class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        // '?' markers are positional: the name is not used, the order of adding is
        public OleDbParameter Add(string Name, OleDbType Type)
        {
            return AddWithValue(Name, null);
        }

        public OleDbParameter AddWithValue(string Name, object Value)
        {
            OleDbParameter Parameter = new OleDbParameter();
            Parameter.Value = Value;
            Items.Add(Parameter);
            return Parameter;
        }
    }

    public class OleDbConnection
    {
        public string ConnectionString = "";
        internal SqliteConnection Inner;

        public void Open()
        {
            string DataSource = "";
            foreach (string Part in ConnectionString.Split(';'))
            {
                string[] KeyValue = Part.Split(new char[] { '=' }, 2);
                if (KeyValue.Length == 2 && KeyValue[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    DataSource = KeyValue[1].Trim();
            }
            // the callers join paths with '\'; like Jet, a missing file is an error
            DataSource = DataSource.Replace('\\', IO.Path.DirectorySeparatorChar);
            Inner = new SqliteConnection("Data Source=" + DataSource + ";FailIfMissing=True");
            Inner.Open();
        }

        public void Close()
        {
            if (Inner != null)
                Inner.Close();
            Inner = null;
        }
    }

    public class OleDbCommand
    {
        private readonly string Sql;
        private readonly OleDbConnection Connection;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string InSql, OleDbConnection InConnection)
        {
            Sql = InSql;
            Connection = InConnection;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand Command = new SqliteCommand(Sql, Connection.Inner))
            {
                foreach (OleDbParameter Parameter in Parameters.Items)
                    Command.Parameters.Add(new SqliteParameter { Value = Parameter.Value });
                return Command.ExecuteNonQuery();
            }
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private readonly SqliteDataAdapter Inner;

        public OleDbDataAdapter(string Sql, OleDbConnection Connection)
        {
            Inner = new SqliteDataAdapter(Sql, Connection.Inner);
        }

        public int Fill(DataTable Table)
        {
            return Inner.Fill(Table);
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
