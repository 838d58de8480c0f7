/*
 * xUnit tests that render JavaBean.vm for a fixed two-column Person and check where the files land
 * and what the Java text holds. Each run goes through Run, which stores the base path and file
 * names as data of a second AppDomain and executes GenerateInProgram there, so Generate works from
 * that domain's base folder. GenerateInProgram reads the values back with GetData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IbatisHelper.Framework.FieldProperty;
using IbatisHelper.Framework.Generate.Bean;
using IbatisHelper.Framework.SQLLink;
using Xunit;

namespace IbatisHelper.Framework.Tests
{
    public class GenerateTests
    {
        /// <summary>
        /// Under Mono the test host gives the tests' domain a base folder without the trailing separator that
        /// a program's own domain has, so Generate runs in a domain based like a program's.
        /// </summary>
        private static readonly AppDomain program = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/" });

        [Fact]
        public void WritesTheRenderedBeanIntoTheDefaultPackageFolder()
        {
            // The package folder is removed first so the existence check cannot pass on a file
            // left by an earlier run.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Generate", "com.test");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Run("", "Empty.java");
            Assert.True(File.Exists(Path.Combine(folder, "Empty.java")));
            // A GenBasePath that was never set is null and also means the default folder.
            Run(null, "Person.java");
            string bean = File.ReadAllText(Path.Combine(folder, "Person.java"));
            Assert.StartsWith("package com.test;", bean);
            Assert.Contains("public class Person {", bean);
            // The columns name (varchar) and age (int) come out as fields Name of type String and
            // Age of type int, in column order.
            Assert.Contains("    private String Name;\n    private int Age;\n", bean);
            Assert.Contains("    public int getAge() {\n        return Age;\n    }", bean);
            Assert.Contains("    public void setName(String Name) {\n        this.Name = Name;\n    }", bean);
        }

        [Fact]
        public void GenBasePathTakesTheOutputAndXmlNamesGoToTheirFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ibatis-" + Guid.NewGuid().ToString("N"));
            // A name ending in .xml is written to an xml folder under the package folder, while
            // the .java file stays in the package folder.
            Run(folder, "Person.java", "Person.xml");
            Assert.True(File.Exists(Path.Combine(folder, "com.test", "Person.java")));
            Assert.True(File.Exists(Path.Combine(folder, "com.test", "xml", "Person.xml")));
            Directory.Delete(folder, true);
        }

        private static void Run(string genBasePath, params string[] fileNames)
        {
            program.SetData("genBasePath", genBasePath);
            program.SetData("fileNames", fileNames);
            // DoCallBack runs a static method in the other domain, so the arguments travel as
            // domain data rather than as captured variables.
            program.DoCallBack(GenerateInProgram);
        }

        private static void GenerateInProgram()
        {
            // Statics are kept per domain, so PropertyType is reinitialized here in the program
            // domain and not in the test domain.
            PropertyType.reInit();
            Hashtable context = new Hashtable();
            context["package"] = "com.test";
            context["className"] = "Person";
            context["fields"] = new JavaBean().getFieldList(new List<IColumn> { new Column("name", "varchar"), new Column("age", "int") });
            Generate.Generate generate = Generate.Generate.getInstance();
            generate.PackageName = "com.test";
            generate.GenBasePath = (string)AppDomain.CurrentDomain.GetData("genBasePath");
            generate.init();
            foreach (string fileName in (string[])AppDomain.CurrentDomain.GetData("fileNames"))
            {
                generate.GenerateFile("JavaBean.vm", fileName, context);
            }
        }
    }
}
