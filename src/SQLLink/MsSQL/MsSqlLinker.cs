/*
 * Reads SQL Server catalog data through one connection held in a field. Call Open before any
 * query. Each query method replaces the shared command and reader, collects one or two columns
 * from every row into a list, and closes the reader before returning. A database name goes into a
 * "use" statement as a bracketed identifier, while a table name goes in as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Collections;
using System.Data;

namespace IbatisHelper.Framework.SQLLink.MsSQL
{
    /***
     * MsSQL数据库
     */
    public class MsSqlLinker : ISQLLinker
    {
        private string connectionstring;
        SqlConnection con;
        SqlCommand cmd;
        SqlDataReader dr;

        public MsSqlLinker()
        {

        }

        public MsSqlLinker(string connectionstring)
        {
            this.connectionstring = connectionstring;
        }

        public string ConnectionString
        {
            get { return connectionstring; }
            set { connectionstring = value; }
        }

        public void Open()
        {
            // A new connection is made only when none exists or the current one is closed. A
            // failure to open is caught and dropped, so testLisk then returns false and a later
            // ExecuteReader throws because the connection is not open.
            if (con == null || con.State == ConnectionState.Closed)
            {
                con = new SqlConnection(connectionstring);
                try
                {
                    con.Open();
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
        }

        public void Close()
        {
            // Needs a prior Open; without a connection this throws NullReferenceException.
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
        }

        public bool testLisk()
        {
            try
            {

                if (con != null && con.State == ConnectionState.Open)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }
        }

        public ArrayList GetAllTables(string database)
        {
            ArrayList list = new ArrayList();
            cmd = new SqlCommand();
            // "use" switches the connection's current database, and it stays switched for later
            // commands. xtype 'U' limits the list to user tables.
            cmd.CommandText = "use "+QuoteName(database)+";select [name]  from   sysobjects   where   xtype   in('U')";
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
            cmd = new SqlCommand();
            // Joining on both xtype and xusertype gives each column one type name, such as
            // "nvarchar", which is the key PropertyType looks up. A null table becomes DBNull, and
            // "a.name = NULL" matches no row, so the list comes back empty.
            cmd.CommandText = "use "+QuoteName(database)+"; select b.name col,c.name type from sysobjects a,syscolumns b,systypes c where a.xtype = 'U' and a.id = b.id and b.xtype = c.xtype and b.xusertype = c.xusertype and a.name=@table";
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
            ArrayList list = new ArrayList();
            cmd = new SqlCommand();
            cmd.CommandText = "select   [name]   from   master.dbo.sysdatabases";
            cmd.Connection = con;
            dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                list.Add(dr[0].ToString());
            }
            dr.Close();
            return list;
        }

        /***
         * 将数据库名称转为带方括号的标识符
         */
        private static string QuoteName(string name)
        {
            // Doubling each ']' keeps the name as one identifier: "a]b" becomes "[a]]b]", and null
            // becomes "[]".
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }
    }
}
