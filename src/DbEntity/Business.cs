/*
 * Merchant category record carrying an MCC code, a percentage rate and an optional fee ceiling.
 * CaculateFee turns an amount into the fee charged under those terms. Merchants point at a
 * category through BusinessID. CashTrade and ConsumePlan read Rate, EnableMax and MaxFee directly
 * to cost swipes.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// [模型]业务类型
    /// </summary>
    public class Business : Entity
    {
        #region Properties

        /// <summary>
        /// B_ID
        /// </summary>
        [DAL.PrimaryKey]
        [IDentity]
        [ColumnQueryAble(true)]
        [ Browsable(false)]
        public int BUID { get; set; }

        /// <summary>
        /// MCC编号
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("MCCID")]
        [DisplayIndex(0)]
        public string MccID { get; set; }

        /// <summary>
        /// 业务类型名称
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("名称")]
        [DisplayIndex(1)]
        public string BUName { get; set; }

        /// <summary>
        /// 费率
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("费率")]
        [DisplayIndex(3)]
        public float Rate { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("类别")]
        [DisplayIndex(2)]
        public string ClassicName { get; set; }

        /// <summary>
        /// PosCount, EnableCount and DisableCount have no ColumnQueryAble attribute, so
        /// GetProperties(false) and the identity and key lists built from it leave them out.
        /// </summary>
        [DisplayName("我的机器")]
        [DisplayIndex(7)]
        public int PosCount { get; set; }
        [DisplayName("已启用数量")]
        [DisplayIndex(8)]
        public int EnableCount { get; set; }
        [DisplayName("禁用数量")]
        [DisplayIndex(9)]
        public int DisableCount { get; set; }

        /// <summary>
        /// 是否具有封顶费用
        /// </summary>
         [DisplayName("是否是封顶类")]
         [DisplayIndex(4)]
        [ColumnQueryAble(true)]
        [Browsable(false)]
        public bool EnableMax { get; set; }

        /// <summary>
        /// 消费分类
        /// </summary>
         [DisplayName("消费分类")]
         [DisplayIndex(4)]
         [ColumnQueryAble(true)]
        public string ConsumeFareType { get; set; }

        /// <summary>
        /// 费率上限
        /// </summary>
         [DisplayName("封顶金额")]
         [DisplayIndex(5)]
        [ColumnQueryAble(true)]
        [Browsable(false)]
        public decimal MaxFee { get; set; }
        #endregion

        /// <summary>
        /// Rate is a percent: amount 5000 at Rate 0.6 gives 30, and with EnableMax set and MaxFee
        /// 25 the result is 25. The product is taken in float and not rounded, and MaxFee is
        /// ignored while EnableMax is false.
        /// </summary>
        public decimal CaculateFee(decimal amount)
        {
            var tmpRealFee = (decimal)((float)amount * (this.Rate / 100f));
            if (this.EnableMax && tmpRealFee > this.MaxFee)
                return this.MaxFee;
            else
                return tmpRealFee;
        }
    }
}
