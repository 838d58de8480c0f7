/*
 * Holds a database column name and type as read by the linkers. The type has no setter and is
 * fixed by the two-argument constructor; the parameterless constructor leaves both values null.
 */
using System;

namespace IbatisHelper.Framework.SQLLink
{
    /***
     * 数据库字段实体对象
     */
    public class Column : IColumn
    {
        private String _name;
        private String _type;

        public Column()
        {
        }

        public Column(String name, String type)
        {
            _name = name;
            _type = type;
        }

        /**字段名称*/
        public String name
        {
            get { return _name; }
            set { _name = value; }
        }

        /**字段类型*/
        public String type
        {
            get { return _type; }
        }
    }
}
