/*
 * Reads MySQL schema data through one connection held in a field. The queries name TABLES, COLUMNS
 * and SCHEMATA without a schema, so the connection's default database must be information_schema.
 * SqlLinkerFactory.getConnectionString uses that database when no name is given. Each query method
 * replaces the shared command and reader and closes the reader before returning. Only
 * GetAllDataBase opens the connection itself.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Collections;

namespace IbatisHelper.Framework.SQLLink.MySQL
{
    /***
     * MySQL数据链接器
     */
    public class MySqlLinker : ISQLLinker
    {
        private string connectionstring;
        MySqlConnection con;
        MySqlCommand cmd;
        MySqlDataReader dr;

        public MySqlLinker()
        {
        }

        public MySqlLinker(string connectionstring)
        {
            this.connectionstring=connectionstring;
        }

        public string ConnectionString
        {
            get { return connectionstring; }
            set { connectionstring = value; }
        }

        public void Open()
        {
            if (con == null || con.State == System.Data.ConnectionState.Closed)
            {

                // The constructor sits outside the try, so its errors propagate. Only a
                // MySqlException from Open is caught and dropped, which leaves the connection
                // unopened.
                con = new MySqlConnection(connectionstring);
                try
                {
                    con.Open();
                }
                catch (MySqlException ex)
                {
                    ex.ToString();
                }
                
            }
        }

        public void Close()
        {
            // Needs a prior Open; without a connection this throws NullReferenceException.
            if (con.State == System.Data.ConnectionState.Open)
                con.Close();
        }

        public bool testLisk()
        {
            try
            {
                if (con != null)
                {
                    // This asks the server through Ping instead of reading the connection state,
                    // and any exception counts as false.
                    return con.Ping();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ArrayList GetAllTables(string database)
        {
            ArrayList list = new ArrayList();
            cmd = new MySqlCommand();
            cmd.CommandText = "SELECT table_name FROM `TABLES` T where table_schema =@database;";
            // A null name becomes DBNull, and "table_schema = NULL" matches no row, so the list
            // comes back empty.
            cmd.Parameters.AddWithValue("@database", (object)database ?? DBNull.Value);
            cmd.Connection = con;
            dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                list.Add(dr[0].ToString());
            }
            dr.Close();
            return list;
        }

        public IList<IColumn> GetAllColWithTabel(string database, string table)
        {
            IList<IColumn> list = new List<IColumn>();
            cmd = new MySqlCommand();
            // data_type holds the bare type name, such as "varchar" with no length, which matches
            // the PropertyType keys.
            cmd.CommandText = "SELECT column_name ,data_type FROM `COLUMNS` C where table_schema =@database and table_name=@table;";
            cmd.Parameters.AddWithValue("@database", (object)database ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@table", (object)table ?? DBNull.Value);
            cmd.Connection = con;
            dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                list.Add(new Column(dr[0].ToString(), dr[1].ToString()));
            }
            dr.Close();
            return list;
        }

        public ArrayList GetAllDataBase()
        {
            // Opening here lets this be the first query after the connection string is set. Open
            // makes no new connection unless there is none or the current one is closed.
            Open();
            ArrayList list = new ArrayList();
            cmd = new MySqlCommand();
            cmd.CommandText = "SELECT schema_name FROM SCHEMATA S;";
            cmd.Connection = con;
            dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                list.Add(dr[0].ToString());
            }
            dr.Close();
            return list;
        }
    }
}
