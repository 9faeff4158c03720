/*
 * Marks a property as a queryable column; Entity.GetProperties(false) keeps only properties whose
 * first such attribute has QueryAble set to true.
 */
using System;

namespace Selvovio.CCManage.BLL.DAL
{
    /// <summary>
    /// 标志一个数据项是数据库中可查询的列,[ColumnQueryAble]等同于[ColumnQueryAble(true)]
    /// </summary>
    class ColumnQueryAbleAttribute : Attribute
    {
        public bool QueryAble { get; set; }

        public ColumnQueryAbleAttribute(bool queryAble = true)
        {
            QueryAble = queryAble;
        }
    }
}
