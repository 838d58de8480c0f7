/*
 * Holds one generated property: its name, its target-language type, and two flags that start false
 * and change only through their setters. JavaBean fills the name and type from a database column.
 */
using System;

namespace IbatisHelper.Framework.FieldProperty
{
    /***
     * 字段实体描述
     */
    public class Field
    {
        private String _name;
        private String _type;
        private bool _onlyread = false;
        private bool _onlywrite = false;

        public Field(String name, String type)
        {
            _name = name;
            _type = type;
        }

        public String name
        {
            get { return _name; }
            set { _name = value; }
        }

        public String type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool onlyread
        {
            get { return _onlyread; }
            set { _onlyread = value; }
        }

        public bool onlywrite
        {
            get { return _onlywrite; }
            set { _onlywrite = value; }
        }
    }
}
