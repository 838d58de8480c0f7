/*
 * Picks and builds a database linker from the static linkertype name ("MySQL", "MsSQL" or
 * "Oracle"), which setLinkertype has to set before the other calls. getConnectionString builds a
 * matching connection string, and getInstance(ConnectionString) creates a linker for it. Each
 * created linker is also kept in the static sqlLinker field. Any other name, or null, falls back
 * to MySQL.
 */
using System;
using IbatisHelper.Framework.SQLLink.MsSQL;
using IbatisHelper.Framework.SQLLink.MySQL;
using IbatisHelper.Framework.SQLLink.Oracle;

namespace IbatisHelper.Framework.SQLLink
{
    /***
     * SQL链接器工厂
     */
    public class SqlLinkerFactory
    {
        /**默认链接器*/
        private static ISQLLinker sqlLinker;
        /**链接器名称*/
        public static String linkertype;

        /***
         * 设置数据链接器
         */
        public static void setLinkertype(String linkerman)
        {
            linkertype = linkerman;
        }

        /***
         * 创建空链接器
         */
        public static ISQLLinker getInstance()
        {
            // This overload builds a MySqlLinker for every linkertype value, and its
            // ConnectionString has to be set before Open.
            switch (linkertype)
            {
                case "MySQL":
                    MySqlLinker ms = new MySqlLinker();
                    sqlLinker = ms;
                    return ms;
                default:
                    ms = new MySqlLinker();
                    sqlLinker = ms;
                    return ms;
            }
        }

        /***
         * 根据 ConnectionString 进行创建数据链接池
         */
        public static ISQLLinker getInstance(string ConnectionString)
        {
            // Each call creates a new linker; none is reused between calls.
            switch (linkertype)
            {
                case "MySQL":
                    MySqlLinker ms = new MySqlLinker(ConnectionString);
                    sqlLinker = ms;
                    return ms;
                case "MsSQL":
                    MsSqlLinker mslinker = new MsSqlLinker(ConnectionString);
                    sqlLinker = mslinker;
                    return mslinker;
                case "Oracle":
                    OracleLinker oracle = new OracleLinker(ConnectionString);
                    sqlLinker = oracle;
                    return oracle;
                default:
                    ms = new MySqlLinker(ConnectionString);
                    sqlLinker = ms;
                    return ms;
            }
        }

        /***
         * 根据 name,host,user,pass四个值创建 ConnectionString
         * name: 数据库名称
         * host: 数据库IP
         * user: 用户名
         * pass: 用户密码
         */
        public static string getConnectionString(string name, string host, string user, string pass)
        {
            switch (linkertype)
            {
                case "MySQL":
                    // information_schema suits MySqlLinker, whose queries name that database's
                    // tables without a schema.
                    if (name == null) name = "information_schema";
                    return "Server=" + host + ";Database=" + name + ";Uid=" + user + ";Pwd=" + pass + ";CharSet=utf8;";
                case "MsSQL":
                    // With no name the connection starts in master; MsSqlLinker switches database
                    // with "use" before reading tables or columns.
                    if (name == null) name = "master";
                    return "Data Source=" + host + ";Initial Catalog= " + name + " ;User Id=" + user + ";pwd=" + pass + ";";
                case "Oracle":
                    if (name == null)
                    {
                        // With no name there is no service to connect to, so no connection string
                        // is built.
                        return null;
                    }
                    else
                    {
                        string port = "";
                        // A port after a colon overrides the default: "dbhost:1522" gives host
                        // "dbhost" and port "1522", while "dbhost" alone uses 1521. With more than
                        // one colon, only the first two parts are used.
                        if (host.Split(':').Length > 1)
                        {
                            port = host.Split(':')[1];
                            host = host.Split(':')[0];
                        }
                        else
                        {
                            port = "1521";
                        }
                        // The name fills SERVICE_NAME in the connect descriptor, and the host and
                        // port fill the single TCP address.
                        return "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=" + host + ")(PORT=" + port + ")))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=" + name + ")));User Id=" + user + ";Password=" + pass + ";";
                    }
                default:
                    if (name == null) name = "information_schema";
                    return "Server=" + host + ";Database=" + name + ";Uid=" + user + ";Pwd=" + pass + ";CharSet=utf8;";
            }
        }
    }
}
