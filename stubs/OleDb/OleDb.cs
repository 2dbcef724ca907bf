/*
 * Stand-in for System.Data.OleDb with Microsoft.Jet.OLEDB.4.0, whose classes throw "OleDb is not
 * implemented" under Mono. It holds only the classes and members that the program calls and hands
 * the work on to SQLite through Mono.Data.Sqlite. The Data Source of the connection string is the
 * SQLite file; a file that does not exist yet is made from the schema of the same name beside the
 * program (yhq.mdb from yhq.sql). Every connection asks for the WAL journal (Mono.Data.Sqlite would
 * otherwise switch it back on each open), so that a connection left open, as CFTopManup keeps one
 * for its coupon inserts, does not lock out the others. The given Jet SQL runs as written: ? is
 * bound by position, #date# literals become text that orders by time, + joins strings and CStr
 * becomes a cast; SQLite has IIF of its own.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { BigInt, Date, VarWChar }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;
        private string file;

        public OleDbConnection(string connectionString)
        {
            file = Regex.Match(connectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            Sqlite = new SqliteConnection("Data Source=" + file + ";Journal Mode=WAL");
        }

        public ConnectionState State
        {
            get { return Sqlite.State; }
        }

        public void Open()
        {
            bool isNew = !File.Exists(file);
            Sqlite.Open();
            if (isNew)
            {
                string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(file) + ".sql");
                new OleDbCommand(File.ReadAllText(schema), this).ExecuteNonQuery();
            }
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameter
    {
        public OleDbType OleDbType { get; set; }
        public string SourceColumn { get; set; }
        public int Size { get; set; }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        // Jet binds by position, so the names are not kept.
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter param = new OleDbParameter();
            param.Value = value;
            Add(param);
            return param;
        }

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            OleDbParameter param = AddWithValue(parameterName, null);
            param.OleDbType = oleDbType;
            return param;
        }
    }

    public class OleDbCommand
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private string cmdText;
        private OleDbConnection connection;
        private OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            this.cmdText = cmdText;
            this.connection = connection;
        }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        internal SqliteCommand ToSqlite()
        {
            int n = 0;
            // Outside quoted text: #date# to 'yyyy-MM-dd HH:mm:ss', + to ||, CStr(x) to a cast,
            // and each ? to @pN, bound below by its position.
            string sql = Regex.Replace(cmdText, @"'[^']*'|#([^#]*)#|\+|CStr\(([^()]*)\)|\?", m =>
                m.Value.StartsWith("'") ? m.Value
                : m.Groups[1].Success ? "'" + DateTime.Parse(m.Groups[1].Value).ToString(DateFormat, CultureInfo.InvariantCulture) + "'"
                : m.Value == "+" ? "||"
                : m.Groups[2].Success ? "CAST(" + m.Groups[2].Value + " AS TEXT)"
                : "@p" + n++, RegexOptions.IgnoreCase);
            SqliteCommand cmd = new SqliteCommand(sql, connection.Sqlite);
            for (int i = 0; i < parameters.Count; i++)
            {
                object value = parameters[i].Value;
                if (value is DateTime)
                    value = ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
                cmd.Parameters.Add(new SqliteParameter("@p" + i, value ?? DBNull.Value));
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = ToSqlite())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            SqliteCommand cmd = ToSqlite();
            return new OleDbDataReader(cmd, cmd.ExecuteReader());
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private SqliteCommand cmd;
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteCommand cmd, SqliteDataReader reader)
        {
            this.cmd = cmd;
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public void Dispose()
        {
            reader.Dispose();
            cmd.Dispose();
        }
    }

    public class OleDbDataAdapter
    {
        private OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
            : this(new OleDbCommand(selectCommandText, selectConnection))
        {
        }

        public int Fill(DataSet dataSet)
        {
            using (SqliteCommand cmd = selectCommand.ToSqlite())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
            {
                return adapter.Fill(dataSet);
            }
        }
    }

    // Builds no commands here: the program never updates through an adapter.
    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
        }
    }
}
