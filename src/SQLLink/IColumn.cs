/*
 * Describes a database column: a renamable name and a read-only type string that PropertyType maps
 * to a property type.
 */
using System;

namespace IbatisHelper.Framework.SQLLink
{
    /**
     * 字段描述接口
     */
    public interface IColumn
    {
        /***
         * 字段名称 - 名称 
         */
        String name
        { 
            get;
            set; 
        }

        /***
         * 字段类型 - 类型
         */
        String type
        {
            get;
        }
    }
}
