/*
 * Consumption plan entry: one scheduled repayment (Type 0) or swipe (any other Type) on a card for
 * a billing period. Merchant and Card are looked up in DbContext.Instance on each access. Cost
 * derives the swipe cost from the merchant's business category using RealAmount. ToString builds
 * the one-line summary shown for a plan, and ToChineseWeekDay is a static helper mapping DayOfWeek
 * to its Chinese name.
 */
#region

using System;
using System.Linq;
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

#endregion

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// [模型]消费计划表
    /// </summary>
    public class ConsumePlan : Entity
    {
        /// <summary>
        /// 计划类型:0还款,1刷卡
        /// </summary>
        public enum PlanType
        {
            Back = 0,
            Consume = 1
        }

        /// <summary>
        /// 处理状态:1已处理(0为计划中)
        /// </summary>
        public enum DealType
        {
            Deal = 1
        }
      

        #region Properties

        /// <summary>
        /// 计划ID
        /// </summary>
        [DisplayName("编号")]
        [ColumnQueryAble(true)]
        [DisplayIndex(0)]
        [PrimaryKey]
        [IDentity]
        public int PCID { get; set; }

        /// <summary>
        /// CREDIT卡号
        /// </summary>
        [DisplayName("银行卡号")]
        [ColumnQueryAble(true)]
        [DisplayIndex(2)]
        [ExportAble(true)]
        public string CreditCardNO { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
        [DisplayName("交易金额")]
        [ColumnQueryAble(true)]
        [DisplayIndex(3)]
         [ExportAble(true)]
        public decimal Amount { get; set; }

        /// <summary>
        /// 实际交易金额
        /// </summary>
          [DisplayName("实际交易金额")]
          [ColumnQueryAble(true)]
        [DisplayIndex(4)]
            [ExportAble(true)]
        public decimal RealAmount { get; set; }

        /// <summary>
        /// 账期
        /// </summary>
         [DisplayName("账期")]
        [DisplayIndex(5)]
        public string PeriodName { get; set; }

        /// <summary>
        /// 账期Id
        /// </summary>
         [DisplayName("账期编号")]
         [Browsable(false)]
        [ColumnQueryAble(true)]
        public int PeriodID { get; set; }

        /// <summary>
        /// 账期月
        /// </summary>
        [DisplayName("账期月")]
        public string PeriodMonth { get; set; }

        /// <summary>
        /// 计划处理日期
        /// </summary>
        [DisplayName("计划时间")]
        [ColumnQueryAble(true)]
        [DisplayIndex(6)]
            [ExportAble(true)]
        public string PlanDealDate { get; set; }

        /// <summary>
        /// 处理状态
        /// </summary>
        [DisplayName("是否已还")]
        [ColumnQueryAble(true)]
        
        [DisplayIndex(7)]
            [ExportAble(true)]
        [Browsable(false)]
        public int DealStatu { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        [DisplayName("交易类型")]
        [ColumnQueryAble(true)]
       
        [DisplayIndex(8)]
            [ExportAble(true)]
            [Browsable(false)]
        public int Type { get; set; }

        /// <summary>
        /// 商户Id
        /// </summary>
        [DisplayName("交易商户ID")]
        [ColumnQueryAble(true)]
        [Browsable(false)]
        public int MerchantID { get; set; }

        /// <summary>
        /// 实际处理时间
        /// </summary>
        [DisplayName("实际处理时间")]
        [ColumnQueryAble(true)]
        [DisplayIndex(8)]
        [Browsable(false)]
        public string RealDealDate { get; set; }

        /// <summary>
        /// Queryable but hidden from grids by Browsable(false), like DealStatu, Type and
        /// MerchantID.
        /// </summary>
        [DisplayName("结算状态")]
        [ColumnQueryAble(true)]
        [DisplayIndex(9)]
        [Browsable(false)]
        public decimal SettleStatu { get; set; }
        #endregion

        /// <summary>
        /// 关联商户
        /// </summary>
        public virtual Merchant Merchant
        {
            get
            {
                // Runs a query on every access and returns null when no merchant has this
                // MerchantID.
                return DbContext.Instance.Merchant.Where(m => m.MID == MerchantID).FirstOrDefault();
            }
        }

        public virtual CreditCard Card
        {
            get
            {
                // Matches CardNo to CreditCardNO exactly; the result is null when the card is not
                // found.
                return DbContext.Instance.CreditCard.Where(c => c.CardNo == CreditCardNO).FirstOrDefault();
            }
        }

        /// <summary>
        /// Not queryable or exportable; computed on each read.
        /// </summary>
        [Browsable(false)]
        public decimal Cost
        {
            get
            {//成本==（刷卡金额*实际费率）
                // Repayment plans (Type 0) incur no swipe cost.
                if (Type == (int)PlanType.Back) return decimal.Zero;
                // Joins Business to Merchant on BusinessID and keeps the category of this plan's
                // merchant; a missing merchant or category leaves business null.
                var business = (from a in
                                    DbContext.Instance.Business
                                from b in DbContext.Instance.Merchant
                                where (a.BUID == b.BusinessID)
                                where (b.MID == this.MerchantID)
                                select a)
                                .FirstOrDefault();
                if (business == null) return decimal.Zero;
                // Uses RealAmount, not Amount, in float, then rounds to two places: RealAmount
                // 3000 at Rate 0.78 gives 23.4, or 20.00 when EnableMax is set with MaxFee 20.
                // Math.Round on decimal rounds midpoints to even.
                if (business.EnableMax)
                    return Math.Round((float)RealAmount * business.Rate / 100.0f > (float)business.MaxFee ? business.MaxFee : (decimal)((float)RealAmount * business.Rate / 100.0f), 2);
                else
                    return Math.Round((decimal)((float)RealAmount * business.Rate / 100.0f), 2);
            }
        }



        #region Override Function
        public override string ToString()
        {
            // typeName is the type label used in the text: 还 for Type 0, 刷 otherwise.
            var typeName = Type == (int)PlanType.Back ? "还" : "刷";
            // PlanDealDate must parse as a date, or DateTime.Parse throws before any text is
            // built.
            var date = DateTime.Parse(PlanDealDate);
            // Unsettled plans (DealStatu 0) show the planned Amount and a not-yet status; settled
            // ones show RealAmount.
            if (this.Type == (int)PlanType.Back)
                return string.Format("({2})交易类型:{0},交易金额:{1}", typeName, DealStatu == 0 ? Amount : RealAmount, DealStatu == 0 ? "未还" : "已还");
            else
            {
                // A swipe plan whose MerchantID has no merchant row shows an empty name and rate 0.
                var merchant = DbContext.Instance.Merchant.Where(m => m.MID == this.MerchantID).FirstOrDefault() ?? new Merchant();
                return string.Format("({3}) 交易商户:{0};费率{1}%,交易金额:{2}", merchant.MName, merchant.BusinessRate, DealStatu == 0 ? Amount : RealAmount, DealStatu == 0 ? "未刷" : "已刷");
            }
        }
        #endregion Override Function



        #region 扩展函数
        /// <summary>
        /// Maps each DayOfWeek to its Chinese weekday name; a value outside the seven enum members
        /// falls through to an empty string.
        /// </summary>
        public static string ToChineseWeekDay(DayOfWeek weekDay)
        {
            switch (weekDay)
            {
                case DayOfWeek.Friday:
                    return "星期五";
                case DayOfWeek.Monday:
                    return "星期一";
                case DayOfWeek.Saturday:
                    return "星期六";
                case DayOfWeek.Sunday:
                    return "星期天";
                case DayOfWeek.Thursday:
                    return "星期四";
                case DayOfWeek.Tuesday:
                    return "星期二";
                case DayOfWeek.Wednesday:
                    return "星期三";
            }

            return string.Empty;
        }
        #endregion 扩展函数
    }
}
