/*
 * Reads the database connection settings for the tests from environment variables, with a default
 * for each one.
 */
using System;

namespace IbatisHelper.Framework.Tests
{
    /***
     * MariaDB settings of the tests, from the environment
     */
    static class Settings
    {
        public static readonly string MySqlHost = Get("IBATIS_MYSQL_HOST", "localhost");
        public static readonly string MySqlUser = Get("IBATIS_MYSQL_USER", "ibatis");
        public static readonly string MySqlPassword = Get("IBATIS_MYSQL_PASS", "ibatis");
        public static readonly string MySqlDatabase = Get("IBATIS_MYSQL_DB", "ibatis_test");

        private static string Get(string name, string fallback)
        {
            // The default applies only when a variable is unset, because ?? does not replace a
            // variable that is set to an empty string.
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }
    }
}
