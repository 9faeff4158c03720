/*
 * What SQLGenerator reads from an entity: its table name, and property lists filtered and ordered
 * by attributes.
 */
using System.Reflection;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 数据表实体,SQLGenerator 据此生成SQL
    /// </summary>
    public interface IEntity
    {
        string EntityName { get; }
        PropertyInfo[] GetProperties(bool showAll);
        PropertyInfo[] GetNoIdentityProperties();
        PropertyInfo[] GetPrimaryKeyProperties();
    }
}
