/*
 * Bank lookup row. BID is an identity primary key, so GetNoIdentityProperties leaves it out, and
 * BName is the display name.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    public class Bank : Entity
    {
        /// <summary>
        /// 银行ID
        /// </summary>
        [DisplayName("所属银行ID")]
        [IDentity]
        [PrimaryKey]
        [ColumnQueryAble(true)]
        public int BID { get; set; }

        /// <summary>
        /// 银行名称
        /// </summary>     
        [DisplayName("所属银行名称")]
        [ColumnQueryAble(true)]
        public string BName { get; set; }
    }
}
