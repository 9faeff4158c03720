/*
 * Settlement row for one credit card in one period, holding repayment and swipe totals, the bill
 * amount, agent fee, swipe cost, status and settlement type. The card number and period id both
 * carry PrimaryKey, so GetPrimaryKeyProperties returns the pair. Dates are kept as strings rather
 * than DateTime, so any parsing is left to the caller. Each property has ColumnQueryAble(true), so
 * GetProperties(false) returns every column here while leaving out Entity's EntityName and
 * Description. DisplayIndex sets grid order through Entity.Reorder, lowest first, from the card
 * number at 1 to the operation time at 12.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// [模型]刷卡结算
    /// </summary>
    public class CardSettlement : Entity
    {
        #region Properties

        /// <summary>
        /// 银行卡号
        /// </summary>
        [DAL.PrimaryKey]
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(1)]
        [DisplayName("银行卡号")]
        public string CreditCardNo { get; set; }

        /// <summary>
        /// 周期Id
        /// </summary>
        [DAL.PrimaryKey]
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(2)]
        [DisplayName("周期编号")]
        public int PeriodID { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayIndex(3)]
        [DisplayName("开始日期")]
        public string BeginDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayIndex(4)]
        [DisplayName("结束日期")]
        public string EndDate { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(12)]
        [DisplayName("操作时间")]
        public string OperationDate { get; set; }

        /// <summary>
        /// 还款总计
        /// </summary>

        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(5)]
        [DisplayName("还款总计")]
        public decimal TotalPayback { get; set; }

        /// <summary>
        /// 总消费金额
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(6)]
        [DisplayName("刷卡总计")]
        public decimal TotalConsume { get; set; }

        /// <summary>
        /// 账单金额
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(9)]
        [DisplayName("应还金额")]
        public decimal BillAmount { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(9)]
        [DisplayName("状态")]
        public int Status { get; set; }

        /// <summary>
        /// 代理费用
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(7)]
        [DisplayName("代理费用")]
        public decimal AgentFee { get; set; }

        /// <summary>
        /// 刷卡成本
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(8)]
        [DisplayName("刷卡成本")]
        public decimal CostFee { get; set; }

        /// <summary>
        /// 结算类型0无  1代理台  2用户台
        /// </summary>
        [DAL.ColumnQueryAble(true)]
        [DisplayIndex(9)]
        [DisplayName("结算类型")]
        public int SettleType { get; set; }
        /// <summary>
        /// Mark shares DisplayIndex 8 with CostFee, so when Reorder sorts them both fall after
        /// AgentFee at 7 and before the columns at 9.
        /// </summary>
        [DAL.ColumnQueryAble(true)]

        [DisplayIndex(8)]
        [DisplayName("备注")]
        public string Mark { get; set; }

        #endregion
    }
}
