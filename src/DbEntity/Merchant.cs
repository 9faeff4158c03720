/*
 * POS merchant entity holding its business category, acquirer, rate percentage and enable flag,
 * plus static amount bounds for each category. CaculateCost turns a transaction amount into a fee.
 * It looks up the Business row for BusinessID, applies BusinessRate as a percentage and, when that
 * business has EnableMax set, caps the result at MaxFee. Type maps the stored BusinessTypeName
 * string onto the BusinessType enum.
 */
using System;
using System.Linq;
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 商户表
    /// </summary>
    public class Merchant : Entity
    {
        //行业收费限制
        public static int GENRAL_MAX = 2500;
        /// <summary>
        /// The bounds come as max/min pairs per category; for example, the meal category spans 50
        /// to 700.
        /// </summary>
        public static int GENRAL_MIN = 50;

        public static int TOP_MAX = 25000;
        public static int TOP_MIN = 10000;

        public static int CAR_MAX = 25000;
        public static int CAR_MIN = 10000;

        public static int MEAL_MAX = 700;
        public static int MEAL_MIN = 50;

        public static int LIVING_MAX = 5000;
        public static int LIVING_MIN = 1;

        /// <summary>
        /// ID
        /// </summary>
        [PrimaryKey]
        [IDentity]
        [ColumnQueryAble(true)]
        [DisplayIndex(0)]
        [DisplayName("编号")]
        [Browsable(false)]
        public int MID
        {
            get;
            set;
        }

        /// <summary>
        /// 名称(POS机商户名称)
        /// </summary>
        [DisplayIndex(1)]
        [ColumnQueryAble]
        [DisplayName("商户名")]
        public string MName
        {
            get;
            set;
        }

        /// <summary>
        /// 行业类别
        /// </summary>
        [ColumnQueryAble]
        [Browsable(false)]
        public int BusinessID
        {
            get;
            set;
        }

        /// <summary>
        /// 收费单位ID
        /// </summary>
        [ColumnQueryAble]
        [Browsable(false)]
        public string AcquirerID
        {
            get;
            set;
        }

        #region 关联查询参数

        /// <summary>
        /// 收费单位
        /// </summary>
        [DisplayName("收单单位")]
        [DisplayIndex(5)]
        [ForeginKey("Acquirers", "ACName", "ACID", "AcquirerID")]
        public string Acquirers
        {
            get;
            set;
        }

        /// <summary>
        /// 行业类别
        /// </summary>
        [DisplayName("行业类型")]
        [DisplayIndex(2)]
        [ForeginKey("Business", "BUName", "BUID", "BusinessID")]
        public string BusinessName
        {
            get;
            set;
        }

        /// <summary>
        /// 扣率类别
        /// </summary>
        [DisplayName("扣率类别")]
        [DisplayIndex(3)]
        public string BusinessTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// 行业扣率
        /// </summary>
        [DisplayName("行业扣率%")]
        [DisplayIndex(4)]
        [ColumnQueryAble]
        public float BusinessRate
        {
            // Holds a percentage rather than a fraction: 0.78 means 0.78% of the amount.
            get;
            set;
        }

        /// <summary>
        /// 商户法人
        /// </summary>
        [DisplayName("商户法人")]
        [DisplayIndex(6)]
        [ColumnQueryAble]
        public string Legal
        {
            get;
            set;
        }

        /// <summary>
        /// 商户编号
        /// </summary>
        [DisplayName("商户编号")]
        [DisplayIndex(7)]
        [ColumnQueryAble]
        public string CardNo
        {
            get;
            set;
        }

        /// <summary>
        /// 启用日期
        /// </summary>
        [DisplayName("启用日期")]
        [DisplayIndex(8)]
        [ColumnQueryAble]
        [DisplayFormat(DataFormat.Date)]
        public string Usedate
        {
            get;
            set;
        }

       
        [DisplayName("交易金额上限")]
        [DisplayIndex(8)]
        [ColumnQueryAble]
        public decimal ConsumeLimit
        {
            get;
            set;
        }

        [DisplayIndex(9)]
        [ColumnQueryAble]
        [DisplayName("是否启用")]
        public bool Enable
        {
            get;
            set;
        }

        #endregion

        [Browsable(false)]
        public BusinessType Type
        {
            get
            {
                // A null or empty name falls back to 标准类. Any other text must exactly match a
                // BusinessType member name, or Enum.Parse throws ArgumentException.
                if (String.IsNullOrEmpty(BusinessTypeName))
                {
                    return BusinessType.标准类;
                }
                return (BusinessType)Enum.Parse(typeof(BusinessType), BusinessTypeName);
            }
        }

        /// <summary>
        /// 计算费用
        /// </summary>
        /// <param name="amount">交易金额</param>
        /// <returns></returns>
        public decimal CaculateCost(decimal amount)
        {
            // With no Business row for BusinessID, the fee is 0 and neither the rate nor the cap
            // is applied.
            Business businessType = DbContext.Instance.Business.Where(b => b.BUID == BusinessID).FirstOrDefault();
            if (businessType == null)
            {
                return 0;
            }

            if (businessType.EnableMax)
            {
                // The arithmetic runs in float, then the result is converted back to decimal and
                // rounded to 2 places. For example, an amount of 1000 at a rate of 0.78 gives 7.8.
                // If MaxFee is 5, the fee becomes 5, because 7.8 exceeds the cap.
                return Math.Round((((float)amount * BusinessRate / 100) > (float)businessType.MaxFee ? businessType.MaxFee : (decimal)((float)amount * BusinessRate / 100)), 2);
            }
            else
            {
                // Without a cap the fee is the plain percentage; for example, 250 at 0.6 gives
                // 1.5.
                return Math.Round((decimal)((float)amount * BusinessRate / 100), 2);
                
            }
        }
    }
}
