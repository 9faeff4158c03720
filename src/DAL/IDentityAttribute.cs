using System;

namespace Selvovio.CCManage.BLL.DAL
{
    /// <summary>
    /// 标志一个数据项是数据库中的自动增量项
    /// </summary>
    class IDentityAttribute : Attribute
    {
    }
}
