// Stand-in for Oracle's client and server: System.Data.OracleClient needs Oracle's native client library and
// an Oracle server, which this machine lacks. Only the members that OracleLinker calls; each service is the
// SQLite file <SERVICE_NAME>.db, which gets the dictionary views tab and user_tab_columns that the linker reads.
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection
    {
        /// <summary>
        /// Names and types upper case as Oracle stores them, the type without its length.
        /// </summary>
        private const string Dictionary =
            "CREATE TEMP VIEW tab AS SELECT upper(name) tname, upper(type) tabtype FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%';" +
            "CREATE TEMP VIEW user_tab_columns AS SELECT upper(m.name) table_name, upper(c.name) column_name, upper(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) data_type" +
            " FROM main.sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%';";

        private string file;
        internal SqliteConnection sqlite;

        public OracleConnection(string connectionString)
        {
            Match service = Regex.Match(connectionString ?? "", @"SERVICE_NAME\s*=\s*([^)]*)\)", RegexOptions.IgnoreCase);
            file = Path.GetFullPath(service.Groups[1].Value.Trim() + ".db");
        }

        public ConnectionState State
        {
            get { return sqlite == null ? ConnectionState.Closed : sqlite.State; }
        }

        public void Open()
        {
            if (!File.Exists(file))
            {
                throw new InvalidOperationException("ORA-12514: no service file " + file);
            }
            sqlite = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
            sqlite.Open();
            using (SqliteCommand command = new SqliteCommand(Dictionary, sqlite))
            {
                command.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    public sealed class OracleCommand
    {
        private SqliteCommand command = new SqliteCommand();

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public OracleConnection Connection { get; set; }

        public OracleParameterCollection Parameters
        {
            get { return new OracleParameterCollection(command); }
        }

        public OracleDataReader ExecuteReader()
        {
            command.Connection = Connection.sqlite;
            return new OracleDataReader(command.ExecuteReader());
        }
    }

    public sealed class OracleParameterCollection
    {
        private SqliteCommand command;

        internal OracleParameterCollection(SqliteCommand command)
        {
            this.command = command;
        }

        /// <summary>
        /// A name without its ':' binds to the :name placeholder of the statement.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            command.Parameters.AddWithValue(parameterName.StartsWith(":") ? parameterName : ":" + parameterName, value);
        }
    }

    public sealed class OracleDataReader
    {
        private SqliteDataReader reader;

        internal OracleDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[int i]
        {
            get { return reader[i]; }
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
