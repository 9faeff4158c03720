/*
 * Acquirer record keyed by the string ACID, with a queryable name column.
 */
using Selvovio.CCManage.BLL.DAL;

namespace Selvovio.CCManage.BLL.DbEntity
{
    public class Acquirers : Entity
    {
        [PrimaryKey]
        [ColumnQueryAble(true)]
        public string ACID { get; set; }

        [ColumnQueryAble(true)]
        public string ACName { get; set; }

    }
}
