/*
 * Writes generated files by running NVelocity templates through one shared instance. Set
 * PackageName and, optionally, GenBasePath. Then init creates the engine, which reads templates
 * from the Temp folder under the application base directory. GenerateFile renders a named template
 * with a context dictionary and writes the output file. init has to run after PackageName is set,
 * and GenerateFile writes nothing while no engine exists.
 */
using System;
using System.Collections.Generic;
using NVelocityTemplateEngine.Interfaces;
using System.Collections;
using NVelocityTemplateEngine;
using System.IO;

namespace IbatisHelper.Framework.Generate
{
    public class Generate
    {
        private string _packagename;
        private string _genbasepath;
        private INVelocityEngine velocity;
        private static Generate generate;

        public static Generate getInstance()
        {
            if (generate == null)
            {
                generate = new Generate();
            }
            return generate;
        }

        private string basetemppath = AppDomain.CurrentDomain.BaseDirectory;
        private Generate()
        {
        }

        public void init()
        {
            // An empty package name leaves the engine unset, but a null one passes this check.
            if (PackageName != "")
            {
                velocity = NVelocityEngineFactory.CreateNVelocityFileEngine(basetemppath + "Temp\\", true);
            }
        }

        public void GenerateFile(string tmp, string filename, IDictionary context)
        {
            if (velocity != null)
            {
                // Output goes by default to Generate\<package> under the application directory. A
                // non-empty GenBasePath replaces that root.
                string path = basetemppath + "Generate\\" + PackageName;

                if (!string.IsNullOrEmpty(_genbasepath))
                {
                    path = _genbasepath + "\\" + PackageName + "\\";
                }
                // Any file name containing ".xml" goes into an xml subfolder of the package
                // folder.
                if (filename.IndexOf(".xml") > -1)
                {
                    path += "\\xml\\";
                }
                String GenFile = path + "\\" + filename;
                if (!Directory.Exists(path))       //判断目录是否存在
                {
                    Directory.CreateDirectory(path);//不存在则创建
                }
                if (File.Exists(GenFile))       //判断文件是否存在
                {
                    // Deleting first means the new output replaces the old file entirely rather
                    // than adding to it.
                    File.Delete(GenFile);               //存在则删除
                }
                StreamWriter str = File.CreateText(GenFile);
                try
                {
                    // tmp is a template name, which the engine looks up in the Temp folder given
                    // in init.
                    str.WriteLine(velocity.Process(context, tmp));
                }
                finally
                {
                    str.Close();
                }
            }
        }

        public string PackageName
        {
            get { return _packagename; }
            set { _packagename = value; }
        }

        public string GenBasePath
        {
            get { return _genbasepath; }
            set { _genbasepath = value; }
        }
    }
}
