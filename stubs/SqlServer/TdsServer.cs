// Stand-in for a SQL Server: a small TDS 7.4 server on 127.0.0.1 that the framework's SqlClient talks to.
// Any login is taken; each database is the SQLite file <folder>/<name>.db, which gets the catalog views that
// MsSqlLinker reads (sysdatabases, sysobjects, syscolumns, systypes). Start: mono SqlServer.exe <port> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class TdsServer
    {
        /// <summary>
        /// A type is named by its declared type, lower case and without its length; the name also serves as
        /// its xtype and xusertype.
        /// </summary>
        private const string Catalog =
            "CREATE TEMP TABLE sysdatabases (name TEXT);" +
            "CREATE TEMP VIEW sysobjects AS SELECT rowid id, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END xtype FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%';" +
            "CREATE TEMP VIEW syscolumns AS SELECT id, name, type xtype, type xusertype FROM (SELECT m.rowid id, c.name name," +
            " lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) type FROM main.sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table');" +
            "CREATE TEMP VIEW systypes AS SELECT DISTINCT xtype name, xtype, xusertype FROM syscolumns;";

        private static readonly Regex use = new Regex(@"^\s*use\s+\[((?:[^\]]|\]\])*)\]\s*;?", RegexOptions.IgnoreCase);

        private readonly string folder;
        private readonly Stream stream;
        private SqliteConnection sqlite;
        private string database;

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1," + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsServer session = new TdsServer(Path.GetFullPath(args[1]), client.GetStream());
                new Thread(() => { using (client) session.Serve(); }) { IsBackground = true }.Start();
            }
        }

        TdsServer(string folder, Stream stream)
        {
            this.folder = folder;
            this.stream = stream;
        }

        private void Serve()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = Receive(out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter output = new BinaryWriter(reply, Encoding.Unicode);
                    if (type == 0x12)
                    {
                        // VERSION, then ENCRYPTION = not supported, so that LOGIN7 comes in clear.
                        output.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                    }
                    else if (type == 0x10)
                    {
                        Login(message, output);
                    }
                    else if (type == 0x01 || type == 0x03)
                    {
                        Execute(message, type == 0x03, output);
                    }
                    Send(reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (sqlite != null)
                {
                    sqlite.Dispose();
                }
            }
        }

        /// <summary>
        /// Joins the packets of one message; status bits other than end-of-message are ignored.
        /// </summary>
        private byte[] Receive(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a tabular result in packets of at most 4096 bytes.
        /// </summary>
        private void Send(byte[] data)
        {
            int offset = 0;
            do
            {
                // Packets are always cut at 4096 bytes, whereas SQL Server uses the packet size
                // negotiated at login.
                int size = Math.Min(4088, data.Length - offset);
                stream.Write(new byte[] { 0x04, (byte)(offset + size == data.Length ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 }, 0, 8);
                stream.Write(data, offset, size);
                offset += size;
            }
            while (offset < data.Length);
            stream.Flush();
        }

        private void Login(byte[] login, BinaryWriter output)
        {
            // Only the database name is read from LOGIN7; the user name and password are never
            // checked, whereas SQL Server rejects a wrong login.
            int offset = BitConverter.ToUInt16(login, 68);
            string name = Encoding.Unicode.GetString(login, offset, BitConverter.ToUInt16(login, 70) * 2);
            try
            {
                Use(name == "" ? "master" : name, output);
            }
            catch (Exception ex)
            {
                Error(ex, output);
                Done(0xFD, 0x02, 0, output);
                return;
            }
            // SQL collation (Latin1_General_CI_AS); without it SqlClient fails on a parameter.
            output.Write((byte)0xE3);
            output.Write((ushort)8);
            output.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
            byte[] program = Encoding.Unicode.GetBytes("SqlServer stand-in");
            output.Write((byte)0xAD);
            output.Write((ushort)(10 + program.Length));
            output.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(program.Length / 2) });
            output.Write(program);
            output.Write(new byte[] { 15, 0, 0, 0 });
            Done(0xFD, 0, 0, output);
        }

        /// <summary>
        /// Makes the named database current; master without a file of its own is an empty one.
        /// </summary>
        private void Use(string name, BinaryWriter output)
        {
            string file = Path.Combine(folder, name + ".db");
            SqliteConnection next = new SqliteConnection(name == "master" && !File.Exists(file) ? "Data Source=:memory:" : "Data Source=" + file + ";FailIfMissing=True");
            next.Open();
            new SqliteCommand(Catalog, next).ExecuteNonQuery();
            if (sqlite != null)
            {
                sqlite.Dispose();
            }
            sqlite = next;
            output.Write((byte)0xE3);
            output.Write((ushort)(3 + 2 * (name.Length + (database ?? "").Length)));
            output.Write((byte)1);
            WriteText(name, output);
            WriteText(database ?? "", output);
            database = name;
        }

        /// <summary>
        /// A SQL batch holds the text; an RPC is sp_executesql with the statement, the declarations and then
        /// each parameter's value, all NVARCHAR.
        /// </summary>
        private void Execute(byte[] message, bool rpc, BinaryWriter output)
        {
            BinaryReader input = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            input.ReadBytes(input.ReadInt32() - 4);
            string sql;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            if (rpc)
            {
                input.ReadBytes(6);
                sql = (string)ReadParameter(input).Value;
                ReadParameter(input);
                while (input.BaseStream.Position < message.Length)
                {
                    parameters.Add(ReadParameter(input));
                }
            }
            else
            {
                sql = Encoding.Unicode.GetString(message, (int)input.BaseStream.Position, message.Length - (int)input.BaseStream.Position);
            }
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                Match switchTo = use.Match(sql);
                if (switchTo.Success)
                {
                    Use(switchTo.Groups[1].Value.Replace("]]", "]"), output);
                    sql = sql.Substring(switchTo.Length);
                }
                if (sql.Trim() != "")
                {
                    // master.dbo. prefixes are removed, so such names read the current SQLite
                    // file, whereas SQL Server resolves them in master whatever the current
                    // database is.
                    Query(Regex.Replace(sql, @"\bmaster\.dbo\.", "", RegexOptions.IgnoreCase), parameters, done, output);
                }
            }
            catch (Exception ex)
            {
                Error(ex, output);
                Done(done, 0x02, 0, output);
            }
            if (rpc)
            {
                output.Write((byte)0x79);
                output.Write(0);
                Done(0xFE, 0, 0, output);
            }
            else
            {
                Done(0xFD, 0, 0, output);
            }
        }

        private static KeyValuePair<string, object> ReadParameter(BinaryReader input)
        {
            string name = new string(input.ReadChars(input.ReadByte()));
            input.ReadBytes(1 + 1 + 2 + 5);
            int length = input.ReadUInt16();
            object value = length == 0xFFFF ? (object)DBNull.Value : new string(input.ReadChars(length / 2));
            return new KeyValuePair<string, object>(name, value);
        }

        /// <summary>
        /// Sends every result set as NVARCHAR columns, one ROW per row.
        /// </summary>
        private void Query(string sql, List<KeyValuePair<string, object>> parameters, byte done, BinaryWriter output)
        {
            // sysdatabases is refilled from the folder's .db files before every statement, so
            // master is listed only when master.db exists, unlike SQL Server, where master is
            // always listed.
            using (SqliteCommand command = new SqliteCommand("DELETE FROM sysdatabases", sqlite))
            {
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO sysdatabases (name) VALUES (@name)";
                foreach (string file in Directory.GetFiles(folder, "*.db"))
                {
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@name", Path.GetFileNameWithoutExtension(file));
                    command.ExecuteNonQuery();
                }
                command.CommandText = sql;
                command.Parameters.Clear();
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                        {
                            continue;
                        }
                        output.Write((byte)0x81);
                        output.Write((ushort)reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            output.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                            output.Write((byte)reader.GetName(i).Length);
                            output.Write(reader.GetName(i).ToCharArray());
                        }
                        long rows = 0;
                        for (; reader.Read(); rows++)
                        {
                            output.Write((byte)0xD1);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (reader.IsDBNull(i))
                                {
                                    output.Write((ushort)0xFFFF);
                                }
                                else
                                {
                                    string value = Convert.ToString(reader.GetValue(i));
                                    output.Write((ushort)(value.Length * 2));
                                    output.Write(value.ToCharArray());
                                }
                            }
                        }
                        Done(done, 0x11, rows, output);
                    }
                    while (reader.NextResult());
                }
            }
        }

        private static void WriteText(string text, BinaryWriter output)
        {
            output.Write((byte)text.Length);
            output.Write(text.ToCharArray());
        }

        /// <summary>
        /// Every failure goes out with the same fixed error number and class and the exception's
        /// message, whereas SQL Server reports the number of the actual error.
        /// </summary>
        private static void Error(Exception ex, BinaryWriter output)
        {
            string text = ex.Message;
            output.Write((byte)0xAA);
            output.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + 1 + 4));
            output.Write(50000);
            output.Write(new byte[] { 1, 16 });
            output.Write((ushort)text.Length);
            output.Write(text.ToCharArray());
            output.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
        }

        private static void Done(byte token, ushort status, long rows, BinaryWriter output)
        {
            output.Write(token);
            output.Write(status);
            output.Write((ushort)0xC1);
            output.Write(rows);
        }
    }
}
