/*
 * Billing-period entity with an auto-increment key PID, a free-form name and a month string that
 * ToString returns.
 */
using System.ComponentModel;
using Selvovio.CCManage.BLL.DAL;

namespace Selvovio.CCManage.BLL.DbEntity
{
    public class Period : Entity
    {
        /// <summary>
        /// 序列号
        /// </summary>
        [ColumnQueryAble]
        [PrimaryKey]
        [IDentity]
        public int PID
        {
            get;
            set;
        }
        
        /// <summary>
        /// 自定义账期名称
        /// </summary>
        [ColumnQueryAble]
        [DisplayName("账期名")]
        public string PName
        {
            get;
            set;
        }

        /// <summary>
        /// 账期月
        /// </summary>
        [ColumnQueryAble]
        [DisplayName("账期月")]
        public string Month
        {
            get;
            set;
        }

        /// <summary>
        /// Month is null until it is assigned, so ToString returns null for a fresh instance.
        /// </summary>
        public override string ToString()
        {
            return Month;
        }
    }
}
