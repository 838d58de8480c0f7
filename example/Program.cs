/*
 * Command-line example that connects to a database through the linker chosen by type, prints its
 * databases, the tables of one database and the columns of one table, then turns those columns
 * into fields and renders JavaBean.vm into a Java class file. The linker type is set before the
 * connection string and the linker are built, since both follow it. The generator gets its package
 * and base path before init and GenerateFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IbatisHelper.Framework.FieldProperty;
using IbatisHelper.Framework.Generate;
using IbatisHelper.Framework.Generate.Bean;
using IbatisHelper.Framework.SQLLink;

namespace IbatisHelper.Example
{
    /***
     * 示例：读取一张表的列并生成Java实体
     */
    class Program
    {
        static int Main(string[] args)
        {
            // Eight arguments are needed; an optional ninth goes to getConnectionString as its
            // first argument, which the tests use as the Oracle service name.
            if (args.Length < 8)
            {
                Console.WriteLine("usage: Example <MySQL|MsSQL|Oracle> <host> <user> <pass> <database> <table> <package> <output folder, \"\" for the default> [name]");
                // Exit codes: 2 for wrong usage, 1 when no connection is made, 0 once the file is
                // written.
                return 2;
            }
            SqlLinkerFactory.setLinkertype(args[0]);
            string connectionString = SqlLinkerFactory.getConnectionString(args.Length > 8 ? args[8] : null, args[1], args[2], args[3]);
            ISQLLinker linker = SqlLinkerFactory.getInstance(connectionString);
            linker.Open();
            // A bad login is reported here by testLisk rather than by Open throwing, as the tests
            // with a wrong password show.
            if (!linker.testLisk())
            {
                Console.WriteLine("cannot connect: " + connectionString);
                return 1;
            }
            ArrayList databases = linker.GetAllDataBase();
            // GetAllDataBase can give null, as the Oracle linker does, so null is printed as
            // "(none)".
            Console.WriteLine("databases: " + (databases == null ? "(none)" : string.Join(", ", databases.ToArray())));
            Console.WriteLine("tables: " + string.Join(", ", linker.GetAllTables(args[4]).ToArray()));
            IList<IColumn> columns = linker.GetAllColWithTabel(args[4], args[5]);
            foreach (IColumn column in columns)
            {
                Console.WriteLine("column: " + column.name + " " + column.type);
            }
            IList<Field> fields = new JavaBean().getFieldList(columns);

            // Only the first letter is raised: "person" becomes "Person", and "order_item" stays
            // "Order_item".
            string className = char.ToUpper(args[5][0]) + args[5].Substring(1);
            Hashtable context = new Hashtable();
            context["package"] = args[6];
            context["className"] = className;
            context["fields"] = fields;
            // Mono maps the backslashes of Generate's paths only in full paths.
            string output = args[7] == "" ? "" : Path.GetFullPath(args[7]);
            Generate generate = Generate.getInstance();
            generate.PackageName = args[6];
            generate.GenBasePath = output;
            generate.init();
            generate.GenerateFile("JavaBean.vm", className + ".java", context);
            // An empty output means Generate's default folder, the program's base folder plus
            // "Generate", with the package folder below it.
            Console.WriteLine("wrote " + className + ".java to " + (output == "" ? AppDomain.CurrentDomain.BaseDirectory + "Generate" : output) + "/" + args[6]);
            linker.Close();
            return 0;
        }
    }
}
