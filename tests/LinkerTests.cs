/*
 * xUnit tests of SqlLinkerFactory and the three linkers: MySQL against a MariaDB server named in
 * Settings, MsSQL against the SqlServer.exe TDS server started as a child process, and Oracle
 * against SQLite files read through the Oracle client classes. Each test instance gets its own
 * temp folder, created in the constructor and deleted in Dispose, to hold its SQLite databases.
 * setLinkertype sets the linker type on the factory class, where it is shared by all tests, so
 * each test sets it before building connection strings or linkers. AssertColumns checks each
 * column's name, database type and mapped Java type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IbatisHelper.Framework.FieldProperty;
using IbatisHelper.Framework.Generate.Bean;
using IbatisHelper.Framework.SQLLink;
using IbatisHelper.Framework.SQLLink.MsSQL;
using IbatisHelper.Framework.SQLLink.MySQL;
using Mono.Data.Sqlite;
using MySql.Data.MySqlClient;
using Xunit;

namespace IbatisHelper.Framework.Tests
{
    public class LinkerTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique, and xUnit builds a new instance for each test, so no
        /// two tests share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ibatis-" + Guid.NewGuid().ToString("N"));

        public LinkerTests()
        {
            Directory.CreateDirectory(folder);
            PropertyType.reInit();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ConnectionStringsFollowTheLinkerType()
        {
            SqlLinkerFactory.setLinkertype("MySQL");
            // With no first argument MySQL targets information_schema and MsSQL targets master,
            // while Oracle gives null without a service name.
            Assert.Equal("Server=h;Database=information_schema;Uid=u;Pwd=p;CharSet=utf8;", SqlLinkerFactory.getConnectionString(null, "h", "u", "p"));
            SqlLinkerFactory.setLinkertype("MsSQL");
            Assert.Equal("Data Source=h;Initial Catalog= master ;User Id=u;pwd=p;", SqlLinkerFactory.getConnectionString(null, "h", "u", "p"));
            SqlLinkerFactory.setLinkertype("Oracle");
            // A port after a colon in the host goes into PORT; without one, 1521 is used.
            Assert.Contains("(HOST=h)(PORT=1522)))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=XE)));User Id=u;Password=p;", SqlLinkerFactory.getConnectionString("XE", "h:1522", "u", "p"));
            Assert.Contains("(HOST=h)(PORT=1521)", SqlLinkerFactory.getConnectionString("XE", "h", "u", "p"));
            Assert.Null(SqlLinkerFactory.getConnectionString(null, "h", "u", "p"));
        }

        [Fact]
        public void FactoryBuildsTheLinkerOfTheTypeAndMySqlForAnyOther()
        {
            string[] types = { "MySQL", "MsSQL", "Oracle", "Access" };
            // Any type the factory does not know, such as "Access", gives a MySqlLinker.
            string[] linkers = { typeof(MySqlLinker).Name, typeof(MsSqlLinker).Name, "OracleLinker", typeof(MySqlLinker).Name };
            for (int i = 0; i < types.Length; i++)
            {
                SqlLinkerFactory.setLinkertype(types[i]);
                ISQLLinker linker = SqlLinkerFactory.getInstance("cs" + i);
                Assert.Equal(linkers[i], linker.GetType().Name);
                Assert.Equal("cs" + i, linker.ConnectionString);
            }
        }

        [Fact]
        public void MySqlLinkerListsWhatTheTestCreatedOnMariaDb()
        {
            SqlLinkerFactory.setLinkertype("MySQL");
            using (MySqlConnection setup = new MySqlConnection(SqlLinkerFactory.getConnectionString(Settings.MySqlDatabase, Settings.MySqlHost, Settings.MySqlUser, Settings.MySqlPassword)))
            {
                setup.Open();
                // The table is dropped and recreated so every run starts from the same four
                // columns.
                new MySqlCommand("DROP TABLE IF EXISTS probe; CREATE TABLE probe (title varchar(40), pages int, issued datetime, price decimal(8,2))", setup).ExecuteNonQuery();
            }
            ISQLLinker linker = SqlLinkerFactory.getInstance(SqlLinkerFactory.getConnectionString(null, Settings.MySqlHost, Settings.MySqlUser, Settings.MySqlPassword));
            linker.Open();
            Assert.True(linker.testLisk());
            Assert.Contains(Settings.MySqlDatabase, linker.GetAllDataBase().Cast<string>());
            Assert.Contains("probe", linker.GetAllTables(Settings.MySqlDatabase).Cast<string>());
            // On MySQL a null database gives an empty table list, not null.
            Assert.Empty(linker.GetAllTables(null));
            AssertColumns(linker.GetAllColWithTabel(Settings.MySqlDatabase, "probe"), "title varchar String", "pages int int", "issued datetime Date", "price decimal float");
            linker.Close();
        }

        [Fact]
        public void MySqlLinkerWithAWrongPasswordIsNotLinked()
        {
            SqlLinkerFactory.setLinkertype("MySQL");
            ISQLLinker linker = SqlLinkerFactory.getInstance(SqlLinkerFactory.getConnectionString(null, Settings.MySqlHost, Settings.MySqlUser, Settings.MySqlPassword + "-wrong"));
            linker.Open();
            Assert.False(linker.testLisk());
        }

        [Fact]
        public void MsSqlLinkerListsWhatTheTestCreatedOnTheStandIn()
        {
            CreateSqlite(Path.Combine(folder, "shop.db"), "CREATE TABLE customer (name nvarchar(50), age int, joined datetime, balance money)");
            // Binding to port 0 gets a free port from the system; it is released again so the
            // server process can take it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" " + port + " \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    // Waits for the server's "listening" line so the linker does not connect
                    // before the port is open.
                    process.StandardOutput.ReadLine();
                    SqlLinkerFactory.setLinkertype("MsSQL");
                    // The host,port form carries the chosen port; the server takes any user and
                    // password.
                    ISQLLinker linker = SqlLinkerFactory.getInstance(SqlLinkerFactory.getConnectionString(null, IPAddress.Loopback + "," + port, "sa", "any"));
                    linker.Open();
                    Assert.True(linker.testLisk());
                    Assert.Contains("shop", linker.GetAllDataBase().Cast<string>());
                    // Only customer is listed, because the folder holds no other database file
                    // with tables.
                    Assert.Equal(new[] { "customer" }, linker.GetAllTables("shop").Cast<string>());
                    AssertColumns(linker.GetAllColWithTabel("shop", "customer"), "name nvarchar String", "age int int", "joined datetime Date", "balance money double");
                    linker.Close();
                }
                finally
                {
                    // The server loops forever, so it is killed even when an assertion fails.
                    process.Kill();
                }
            }
        }

        [Fact]
        public void OracleLinkerListsTheTablesAndColumnsOfAService()
        {
            string service = Path.Combine(folder, "XE");
            // The view adults is created to check that GetAllTables lists only PERSON.
            CreateSqlite(service + ".db", "CREATE TABLE person (name varchar2(40), age number, born date); CREATE VIEW adults AS SELECT * FROM person");
            SqlLinkerFactory.setLinkertype("Oracle");
            ISQLLinker linker = SqlLinkerFactory.getInstance(SqlLinkerFactory.getConnectionString(service, "dbhost:1521", "scott", "tiger"));
            linker.Open();
            Assert.True(linker.testLisk());
            // The Oracle linker lists no databases and takes null for the database in its other
            // calls.
            Assert.Null(linker.GetAllDataBase());
            Assert.Equal(new[] { "PERSON" }, linker.GetAllTables(null).Cast<string>());
            // Column names and types are expected in lower case although the dictionary view holds
            // them upper case.
            AssertColumns(linker.GetAllColWithTabel(null, "PERSON"), "name varchar2 String", "age number long", "born date Date");
            linker.Close();
        }

        [Fact]
        public void OracleLinkerOfAMissingServiceIsNotLinked()
        {
            SqlLinkerFactory.setLinkertype("Oracle");
            ISQLLinker linker = SqlLinkerFactory.getInstance(SqlLinkerFactory.getConnectionString(Path.Combine(folder, "NONE"), "dbhost", "scott", "tiger"));
            linker.Open();
            Assert.False(linker.testLisk());
            // Opening a missing service must not create the file, which would turn the service
            // into an empty one.
            Assert.False(File.Exists(Path.Combine(folder, "NONE.db")));
        }

        /***
         * 列名、列类型与映射后的Java类型
         */
        private static void AssertColumns(IList<IColumn> columns, params string[] expected)
        {
            // fields[i] is paired with columns[i], so the assertion also checks that getFieldList
            // gives one field per column, in column order.
            IList<Field> fields = new JavaBean().getFieldList(columns);
            Assert.Equal(expected, columns.Select((c, i) => c.name + " " + c.type + " " + fields[i].type));
        }

        private static void CreateSqlite(string file, string sql)
        {
            // SQLite creates the file if it does not exist yet.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
