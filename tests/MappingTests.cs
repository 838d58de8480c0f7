/*
 * Tests the mapping from database column types to bean property types. The shared mapping is reset
 * before each test, and the tests check three things: lookups ignore case and give null for
 * unknown types, a configured mapping replaces the built-in one only after a reset, and JavaBean
 * builds one field per column.
 */
using System.Collections.Generic;
using System.Linq;
using IbatisHelper.Framework.FieldProperty;
using IbatisHelper.Framework.Generate;
using IbatisHelper.Framework.Generate.Bean;
using IbatisHelper.Framework.SQLLink;
using Xunit;

// The mapping, the linker type and Generate are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IbatisHelper.Framework.Tests
{
    public class MappingTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public MappingTests()
        {
            PropertyType.reInit();
        }

        [Fact]
        public void BuiltInMappingIgnoresCaseAndGivesNullForUnknownTypes()
        {
            IPropertyType types = PropertyType.getInstance();
            Assert.Equal("String", types.getProType("VARCHAR"));
            Assert.Equal("Date", types.getProType("timestamp(6)"));
            Assert.Equal("double", types.getProType("money"));
            Assert.Null(types.getProType("blob"));
        }

        [Fact]
        public void ConfiguredMappingTakesOverOnlyAfterReInit()
        {
            PropertyType.getInstance();
            // An instance already exists here, so the configured string is ignored and the
            // built-in mapping still maps int to int.
            Assert.Equal("int", PropertyType.getInstance("String=int\r\n;long=bigint").getProType("int"));
            PropertyType.reInit();
            // Entries take the form property type = column type, separated by semicolons, and a
            // line break around an entry is tolerated.
            IPropertyType types = PropertyType.getInstance("String=int\r\n;long=bigint");
            Assert.Equal("String", types.getProType("int"));
            Assert.Equal("long", types.getProType("BIGINT"));
            // varchar is absent from the configured string, which shows that the built-in entries
            // are dropped rather than merged.
            Assert.Null(types.getProType("varchar"));
        }

        [Fact]
        public void BeanGivesOneTitleCasedFieldPerColumn()
        {
            IBean bean = new JavaBean();
            IList<Field> fields = bean.getFieldList(new List<IColumn> { new Column("name", "varchar"), new Column("created", "datetime"), new Column("data", "blob") });
            // blob has no mapping, so its field type is null and the concatenation ends with a
            // bare space.
            Assert.Equal(new[] { "Name String", "Created Date", "Data " }, fields.Select(f => f.name + " " + f.type));
        }

        [Fact]
        public void ConfiguredBeanUsesItsOwnMapping()
        {
            // The bean's own string decides the type, even though the shared mapping was reset to
            // the built-in one.
            IBean bean = new JavaBean("Integer=int");
            Assert.Equal("Integer", bean.getFieldList(new List<IColumn> { new Column("age", "int") })[0].type);
        }
    }
}
