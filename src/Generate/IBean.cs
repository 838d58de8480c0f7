using System.Collections.Generic;
using IbatisHelper.Framework.FieldProperty;
using IbatisHelper.Framework.SQLLink;

namespace IbatisHelper.Framework.Generate
{
    /***
     * 字段属性转换接口
     */
    public interface IBean
    {
        /***
         * 根据数据库字段，返回Field对象的集合
         */
        IList<Field> getFieldList(IList<IColumn> list);
    }
}
