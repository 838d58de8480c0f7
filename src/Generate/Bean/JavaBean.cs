/*
 * Turns database columns into Field objects. Each column name is title-cased with the current
 * thread's culture, and each column type is translated through the shared PropertyType table.
 */
using System.Collections.Generic;
using IbatisHelper.Framework.SQLLink;
using System.Threading;
using System.Globalization;
using IbatisHelper.Framework.FieldProperty;

namespace IbatisHelper.Framework.Generate.Bean
{
    /***
     * java的生成实体
     */
    public class JavaBean : IBean
    {
        public PropertyType protype = null;

        public JavaBean()
        {
            protype = PropertyType.getInstance();
        }

        public JavaBean(string propertyTypeConf)
        {
            protype = PropertyType.getInstance(propertyTypeConf);
        }

        public IList<Field> getFieldList(IList<IColumn> list)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            TextInfo tti = ci.TextInfo;

            IList<Field> fields = new List<Field>();
            for (int i = 0; i < list.Count; i++)
            {
                
                // A column type missing from the table gives the Field a null type. ToTitleCase
                // turns "name" into "Name" but leaves an all-uppercase word such as "USERID"
                // unchanged.
                fields.Add(new Field(tti.ToTitleCase(list[i].name), protype.getProType(list[i].type)));
            }
            return fields;
        }
    }
}
