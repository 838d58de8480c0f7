/*
 * Maps database column type names to property type names through one shared instance. The
 * parameterless constructor fills a fixed table. The other builds the table only from a
 * configuration string, with no built-in entries. Whichever getInstance overload runs while the
 * instance is empty decides the table, and reInit empties it so the next call rebuilds. Lookups go
 * through getProType.
 */
using System;
using System.Collections.Specialized;

namespace IbatisHelper.Framework.FieldProperty
{
    /***
     * 属性类型获取
     */
    public class PropertyType : IPropertyType
    {
        private static PropertyType protype;

        /// <summary>
        /// Keys are database type names and values are property types. NameValueCollection compares
        /// keys without regard to case by default, so "VARCHAR" finds "varchar". Adding a key twice
        /// makes the lookup return both values joined by a comma.
        /// </summary>
        private NameValueCollection table = new NameValueCollection();

        private PropertyType()
        {
            String varchar = "varchar";
            String varchar2 = "varchar2";
            String nchar = "nchar";
            String ch = "char";
            String nvarchar = "nvarchar";
            String nvarchar2 = "nvarchar2";

            String intstr = "int";
            String floatstr = "float";
            String numeric = "numeric";
            String bigint = "bigint";
            String integer = "integer";
            String longstr = "long";
            String number = "number";

            String datetime = "datetime";
            String smalldatetime = "smalldatetime";
            String date = "date";
            String timestamp = "timestamp";     //oracle特有
            // The key includes the precision text, so "timestamp(6)" matches in any case but
            // "timestamp(3)" finds nothing.
            String timestamp2 = "timestamp(6)"; //sqlserver, oracle特有

            String ntext = "ntext";
            String text = "text";
            String clob = "clob";

            String decimalstr = "decimal";
            String real = "real";
            String money = "money";
            String smallmoney = "smallmoney";

            table.Add(varchar, "String");
            table.Add(varchar2, "String");
            table.Add(nchar, "String");
            table.Add(ch, "String");
            table.Add(nvarchar, "String");
            table.Add(nvarchar2, "String");

            table.Add(intstr, "int");
            table.Add(floatstr, "float");
            table.Add(bigint, "long");
            table.Add(numeric, "int");
            table.Add(integer, "int");
            table.Add(longstr, "long");
            table.Add(number, "long");

            table.Add(decimalstr, "float");
            table.Add(real, "double");
            table.Add(money, "double");
            table.Add(smallmoney, "float");  //微软SQL的数据类型

            table.Add(date, "Date");
            table.Add(timestamp, "Date");
            table.Add(smalldatetime, "Date");
            table.Add(datetime, "Date");
            table.Add(timestamp2, "Date"); //微软SQL的数据类型

            table.Add(clob, "String");
            table.Add(ntext, "String");
            table.Add(text, "String");
        }
        private PropertyType(String propertyTypeConf)
        {
            // Line breaks are removed, so entries may span lines. Entries are
            // "propertyType=dbType" separated by ';'. For "String = varchar;\r\nint=int;" the
            // split gives "String = varchar", "int=int" and an empty tail, which is skipped, so
            // key "varchar" maps to "String". An entry without '=' throws
            // IndexOutOfRangeException.
            String proTypeConf = propertyTypeConf.Replace("\r", "").Replace("\n", "");
            String[] temp = proTypeConf.Split(';');
            foreach (String str in temp)
            {
                if (str!="")
                {
                    String[] strtemp = str.Split('=');
                    table.Add(strtemp[1].Trim(), strtemp[0].Trim());
                }
            }
        }

        /***
         * 获取单例
         */
        public static PropertyType getInstance()
        {
            if (protype == null)
            {
                protype = new PropertyType();
            }
            return protype;
        }

        public static void reInit()
        {
            protype = null;
        }

        /***
         * 根据一个配置文件名称来实现属性转换器
         */
        public static PropertyType getInstance(String propertyTypeConf)
        {
            // The argument is ignored when an instance already exists, so call reInit first to
            // load a different configuration.
            if (protype == null)
            {
                protype = new PropertyType(propertyTypeConf);
            }
            return protype;
        }

        /***
         * 获取针对某个类型的属性类型
         */
        public String getProType(String key)
        {
            // Returns null for a type that is not in the table.
            return table[key];
        }
    }
}
