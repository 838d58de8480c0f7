using System.Collections;
using System.Collections.Generic;
using IbatisHelper.Framework.SQLLink.MsSQL;
using IbatisHelper.Framework.SQLLink.MySQL;
using IbatisHelper.Framework.SQLLink.Oracle;

namespace IbatisHelper.Framework.SQLLink
{
    /***
     * SQL链接器接口
     */
    public interface ISQLLinker
    {
        /***
         * 设置或读取链接字段
         */
        string ConnectionString { set; get; }

        /**
         * 测试这个链接器的链接是否正常或有效
         */
        bool testLisk();

        /***
         * 打开数据链接
         */
        void Open();

        /***
         * 关闭数据链接
         */
        void Close();

        /**
         * 返回数据链接下的所有Database名
         */
        ArrayList GetAllDataBase();

        /***
         * 根据数据链接与数据库的名称 返回所有的Table集合
         */
         ArrayList GetAllTables(string database);

        /***
         * 根据Table表名获取表下所有列的描述
         */
         IList<IColumn> GetAllColWithTabel(string database, string table);
    }
}
