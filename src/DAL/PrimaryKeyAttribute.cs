using System;

namespace Selvovio.CCManage.BLL.DAL
{
    /// <summary>
    /// 标志一个数据项是数据表的主键(可以有多个,共同组成主键)
    /// </summary>
    class PrimaryKeyAttribute : Attribute
    {
    }
}
