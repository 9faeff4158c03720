/*
 * Names the table, column and key a property's value is read from. SQLGenerator.Query turns this
 * into a subselect matching Table.Key to this entity's ForeginKey column, and Insert and Update
 * skip such properties.
 */
using System;

namespace Selvovio.CCManage.BLL.DAL
{
    /// <summary>
    /// 标志一个数据项取自另一张表的列:Table.Column,条件为 Table.Key = 本表.ForeginKey
    /// </summary>
    class ForeginKeyAttribute : Attribute
    {
        public string Table { get; set; }
        public string Column { get; set; }
        public string Key { get; set; }
        public string ForeginKey { get; set; }

        public ForeginKeyAttribute(string table, string column, string key, string foreginKey)
        {
            Table = table;
            Column = column;
            Key = key;
            ForeginKey = foreginKey;
        }
    }
}
