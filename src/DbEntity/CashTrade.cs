/*
 * Card-swipe trade row, with ids for bank, merchant and agent plus display-only name columns that
 * have no ColumnQueryAble attribute. BankFee is derived on each read. It looks up the trade's
 * merchant, then that merchant's business category, and applies the category rate, capped when the
 * category has a fee ceiling. Income subtracts that cost from the agent fee, so every read of
 * Income or BankFee queries DbContext.Instance.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;
using System.Linq;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// [模型]刷卡交易
    /// </summary>
    public class CashTrade : Entity
    {
        private decimal _agentFee;
        /// <summary>
        /// Holds the last computed or assigned bank fee; the getter overwrites it on every read
        /// that finds a category and returns only a freshly computed value.
        /// </summary>
        private decimal _bankFee;
        #region Properties


        /// <summary>
        /// 交易ID
        /// </summary>
        [ColumnQueryAble(true)]
        [DAL.PrimaryKey]
        [DAL.IDentity]
        [Browsable(false)]
        public int CDID { get; set; }

        /// <summary>
        /// 银行ID
        /// </summary>
        [ColumnQueryAble(true)]
        [Browsable(false)]
        public int BankID { get; set; }

        /// <summary>
        /// 银行名称[Join]
        /// </summary>
        [DisplayName("所属银行")]
        [DisplayIndex(4)]
        public string BankName { get; set; }

        /// <summary>
        /// 商户Id
        /// </summary>
        [ColumnQueryAble(true)]
        [Browsable(false)]
        public int MerchantID { get; set; }

        /// <summary>
        /// 商户[join]
        /// </summary>
        [DisplayName("商户")]
        [DisplayIndex(5)]
        public string MerchantName { get; set; }

        /// <summary>
        /// 交易人
        /// </summary>
        [DisplayName("交易人")]
        [ColumnQueryAble(true)]
        [DisplayIndex(3)]
        [EditAble(false)]
        public string UserName { get; set; }

        /// <summary>
        /// 银行卡号
        /// </summary>
        [DisplayName("交易银行卡号")]
        [ColumnQueryAble(true)]
        [DisplayIndex(4)]
        [EditAble(false)]
        public string CardNo { get; set; }

        /// <summary>
        /// 刷卡金额
        /// </summary>
        [DisplayName("刷卡金额")]
        [ColumnQueryAble(true)]
        [DisplayIndex(6)]
        [EditAble(false)]
        public decimal TradeAmount { get; set; }

        /// <summary>
        /// 存款金额
        /// </summary>
        [DisplayName("存款金额")]
        [ColumnQueryAble(true)]
        [DisplayIndex(7)]
        [EditAble(false)]
        public decimal DrawAmount { get; set; }

        /// <summary>
        /// 交易日期
        /// </summary>
        [DisplayName("交易时间")]
        [ColumnQueryAble(true)]
        [DisplayIndex(4)]
        [EditAble(false)]
        public string TradeTime { get; set; }

        /// <summary>
        /// 代理ID
        /// </summary>
        [ColumnQueryAble(true)]
        [Browsable(false)]
        public int AgentID { get; set; }

        /// <summary>
        /// 代理[Join]
        /// </summary>
        [DisplayName("代理")]
        [DisplayIndex(1)]
        [EditAble(false)]
        public string AgentName { get; set; }

        /// <summary>
        /// 代理费用
        /// </summary>
        [DisplayName("收费")]
        [ColumnQueryAble(true)]
        [DisplayIndex(8)]
        [EditAble(false)]
        public decimal AgentFee { get { return _agentFee; } set { _agentFee = value; } }

        /// <summary>
        /// 银行成本
        /// </summary>
        [DisplayName("成本")]
        [ColumnQueryAble(true)]
        [DisplayIndex(9)]
        [EditAble(false)]
        public decimal BankFee
        {
            // Zero is returned when either lookup fails, so Income then equals AgentFee.
            get
            {
                //获得真实成本
                var tradeMerchant = DbContext.Instance.Merchant.Where(m => m.MID == MerchantID).FirstOrDefault();

                //数据错误，找不到实体,直接返回0
                if (tradeMerchant == null) return decimal.Zero;

                // Finds the business category whose BUID equals the merchant's BusinessID; a
                // merchant with no matching category also yields zero cost.
                var business = DbContext.Instance.Business.Where(b => (b.BUID == tradeMerchant.BusinessID)).FirstOrDefault();

                if (business == null) return decimal.Zero;

                // Computed in single-precision float: TradeAmount 10000 at Rate 0.78 gives 10000 *
                // 0.78 / 100 = 78, before any cap.
                var tmpBankFee = (float)TradeAmount * business.Rate / 100f;

                if (business.EnableMax)
                {
                    // With the ceiling on, the lower of the computed fee and MaxFee wins: 78
                    // against MaxFee 26 gives 26, while 20 against 26 stays 20.
                    _bankFee = (tmpBankFee > (float)business.MaxFee) ? business.MaxFee : (decimal)tmpBankFee;
                    return _bankFee;
                }
                else
                {
                    // Without a ceiling the float result is cast to decimal unrounded, unlike
                    // ConsumePlan.Cost, which rounds to two places.
                    _bankFee = (decimal)tmpBankFee;
                    return _bankFee;
                }
            }
             // Stores the given value only; the next read of BankFee replaces it with the computed
             // fee.
             set
             {
                 _bankFee = value;
              }
        }

        /// <summary>
        /// 利润
        /// </summary>
        [DisplayName("利润")]
        [DisplayIndex(10)]
        [EditAble(false)]
        public decimal Income { get { return this.AgentFee - this.BankFee; } }
        #endregion
    }
}
