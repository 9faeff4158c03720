/*
 * Card trade row shared by the agent and customer trade records. Every column is queryable, so
 * GetProperties(false) returns all seven plus the subclass column, but leaves out Entity's
 * EntityName and Description.
 */
using Selvovio.CCManage.BLL.DAL;
using System;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 交易记录
    /// </summary>
    public class TradeRecord : Entity
    {
        [DAL.PrimaryKey]
        [ColumnQueryAble(true)]
        [DisplayName("卡号")]
        public string CardNo { get; set; }

        /// <summary>
        /// CardNo and PeriodID both carry PrimaryKey, so GetPrimaryKeyProperties returns the pair
        /// as the row's key.
        /// </summary>
        [DAL.PrimaryKey]
        [ColumnQueryAble(true)]
        [DisplayName("周期ID")]
        public int PeriodID { get; set; }

        [ColumnQueryAble(true)]
        [DisplayName("交易时间")]
        public DateTime OpDate { get; set; }

        [ColumnQueryAble(true)]
        [DisplayName("交易金额")]
        public decimal Amount { get; set; }

        [ColumnQueryAble(true)]
        [DisplayName("交易后余额")]
        public decimal Balance { get; set; }

        [ColumnQueryAble(true)]
        [DisplayName("交易类型")]
        public TradeType TradeType { get; set; }

        [ColumnQueryAble(true)]
        [DisplayName("描述")]
        public string Mark { get; set; }
    }
}
