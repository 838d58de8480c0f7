/*
 * Reads Oracle table and column data for the connected user's schema. The class has no access
 * modifier, so it is internal and is created through SqlLinkerFactory. Call Open first. Queries
 * share the command and reader fields and close the reader before returning. Both table and column
 * queries ignore the database argument.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Data;
using System.Collections;

namespace IbatisHelper.Framework.SQLLink.Oracle
{
    /***
     * Oracle数据库链接器
     */
    class OracleLinker : ISQLLinker
    {
        private string connectionstring;
        OracleConnection con;
        OracleCommand cmd;
        OracleDataReader dr;

        public OracleLinker()
        {
            
        }

        public OracleLinker(string connectionstring)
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
            // Any error from opening is caught and dropped, so testLisk then returns false.
            if (con == null || con.State == ConnectionState.Closed)
            {
                con = new OracleConnection(connectionstring);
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
            cmd = new OracleCommand();
            // The tab view lists the current user's objects, so the database argument plays no
            // part.
            cmd.CommandText = "select   tname   from   tab where tabtype = 'TABLE'";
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
            cmd = new OracleCommand();
            // LIKE makes '%' and '_' in the table name act as wildcards. The comparison is
            // case-sensitive against stored names, which are upper case unless they were quoted
            // when created.
            cmd.CommandText = "SELECT column_name, data_type FROM user_tab_columns where table_name like :tname";
            cmd.Parameters.AddWithValue("tname", (object)table ?? DBNull.Value);
            cmd.Connection = con;
            dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                // Lower-casing turns "VARCHAR2" or "TIMESTAMP(6)" into keys that PropertyType
                // holds.
                list.Add(new Column(dr[0].ToString().ToLower(), dr[1].ToString().ToLower()));
            }
            dr.Close();
            return list;
        }

        public ArrayList GetAllDataBase()
        {

            // Callers get null, not an empty list, and must check before iterating.
            return null;
        }
    }
}
