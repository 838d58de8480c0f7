using System;

namespace IbatisHelper.Framework.FieldProperty
{
    /***
     * 属性类型转换接口
     */
    public interface IPropertyType
    {
        /***
         * 获取针对某个类型的属性类型
         */
        String getProType(String key);
    }
}
