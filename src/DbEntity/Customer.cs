/*
 * Customer entity that extends Person with an ID, an agent link, a status and extra contact
 * fields. Many properties are not stored but are computed on every read by querying
 * DbContext.Instance.CreditCard or Agent, so each access scans the current card or agent data.
 * Card aggregates match cards by CustomerID == CID, but they filter differently. CardCount and
 * CardList take only cards with Status 1, and TotalCardLimit additionally needs Enable.
 * TotalBillAmount, the fare totals and the date-range totals include every card of the customer.
 * The attributes drive display order, querying and export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Selvovio.CCManage.BLL.DAL;
using Selvovio.CCManage.Main;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 信用卡客户
    /// </summary>
    public class Customer : Person
    {
        /// <summary>
        /// Starts empty, so until CID is set, the card queries below match only cards whose
        /// CustomerID equals the empty string.
        /// </summary>
        private string _cid = string.Empty;
        /// <summary>
        /// -1 means the value was never set; DataPatcher backfills stored null statuses with 1.
        /// </summary>
        private int _status = -1;
        private string _sex = string.Empty;
        private int _agentID;
        private string _agentName = string.Empty;

        #region 属性

        /// <summary>
        /// 编号
        /// </summary>
        [PrimaryKey]
        [ColumnQueryAble]
        [DisplayName("用户编号")]
        [Browsable(true)]
        [DisplayIndex(2)]
        [ExportAble(true)]
        public string CID
        {
            get { return _cid; }
            set { _cid = value; }
        }

        /// <summary>
        /// 代理人id
        /// </summary>
        [DisplayName("代理ID")]
        [ColumnQueryAble]
        [Browsable(false)]
        public int AgentID
        {
            get { return _agentID; }
            set { _agentID = value; }
        }

        /// <summary>
        /// 代理人名字
        /// </summary>
        [DisplayName("代理")]
        [DisplayIndex(0)]
        [ForeginKey("Agent", "Name", "AID", "AgentID")]
        [ExportAble(true)]
        public string AgentName
        {
            get 
            {
                // The Agent getter runs a lookup on every read, so the linked agent's current name
                // takes precedence. The stored _agentName is returned only when no agent has AID
                // equal to AgentID.
                if (Agent != null)
                {
                    return Agent.Name;
                }
                return _agentName;
            }
            set
            {
                // The value only serves as the fallback and is hidden whenever a matching Agent is
                // found.
                _agentName = value;
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        [DisplayName("状态")]
        [DisplayIndex(5)]
        [ColumnQueryAble(true)]
        [Browsable(false)]
        [ExportAble(true)]
        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// 性别
        /// </summary>
        [DisplayName("性别")]
        [DisplayIndex(6)]
        [ColumnQueryAble(true)]
        [Browsable(false)]
        [ExportAble(true)]
        public string Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        /// <summary>
        /// 持卡数量
        /// </summary>
         [DisplayName("持卡数量")]
        [DisplayIndex(7)]
         [ExportAble(true)]
        public int CardCount
        {
            get
            {
                // Counts only cards with Status 1; for example, three cards with statuses 1, 1 and
                // 0 give 2.
                return DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID
                    && c.Status == 1).Count();
            }
        }

        /// <summary>
        /// 总额度
        /// </summary>
        [DisplayName("卡片总额度")]
        [DisplayIndex(8)]
        [ExportAble(true)]
        public decimal TotalCardLimit
        {
            get
            {
                // Adds LoanLimit only for cards that are both enabled and have Status 1; a
                // customer with no such card gets 0.
                return DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID && c.Enable &&
                      c.Status == 1).Sum(c => c.LoanLimit);
            }
        }

        /// <summary>
        /// 账单金额
        /// </summary>
        [DisplayName("账单金额")]
        [DisplayIndex(9)]
        [ExportAble(true)]
        public decimal TotalBillAmount
        {
            
            get
            {
                // Unlike CardCount, this includes cards of every status and enable state.
                return DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID).Sum(c => c.PayBack);
            }
        }

        /// <summary>
        /// 现住址
        /// </summary>
        [DisplayName("现住址")]
        [ColumnQueryAble]
        [ExportAble(true)]
        [DisplayIndex(4)]
        public string LivingAddress
        {
            get;
            set;
        }

        /// <summary>
        /// 头像信息
        /// </summary>
        [DisplayName("照片")]
        [ColumnQueryAble]
        [Browsable(false)]
        public string Photo
        {
            get;
            set;
        }

        /// <summary>
        /// 已经计费的费用
        /// </summary>
         [DisplayName("已结算费用")]
        [ExportAble(true)]
        [DisplayIndex(11)]
        public decimal SettledFare
        {
            get
            {
                // Math.Round(decimal, 1) rounds halves to even, so a sum of 12.25 gives 12.2 and
                // 12.35 gives 12.4.
                return Math.Round(DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID)
                    .Sum(c => c.SettledFare), 1);
            }
        }

        /// <summary>
        /// 未计费的费用
        /// </summary>
         [DisplayName("未结算费用")]
        [ExportAble(true)]
        [DisplayIndex(10)]
        public decimal UnSettledFare
        {
            get
            {
                return Math.Round(DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID)
                    .Sum(c => c.UnSettledFare), 1);
            }
        }

        /// <summary>
        /// 客户对应的代理人
        /// </summary>
        [Browsable(false)]
        public virtual Agent Agent
        {
            get
            {
                // FirstOrDefault returns null when no agent matches, which AgentName relies on to
                // fall back.
                return DbContext.Instance.Agent.FirstOrDefault(a => a.AID == AgentID);
            }
        }

        /// <summary>
        /// 获取简化的信息，避免冲突
        /// </summary>
        /// <returns></returns>
        public string ToLongString()
        {
            // The card count here comes from CardList, which holds Status 1 cards only, while
            // UnSettledFare sums over all of the customer's cards.
            return string.Format("{0} | 持卡量:{1} | 未结算费用:{2}", Name, CardList.Count(), this.UnSettledFare);
        }

        /// <summary>
        /// 客户预存的费用
        /// </summary>
        [DisplayName("预存费用")]
        [ColumnQueryAble]
        [EditAble(false)]
        [DisplayIndex(9)]
        public decimal PresaveFare
        {
            get;
            set;
        }

        /// <summary>
        /// 描述
        /// </summary>
        [DisplayName("描述")]
        [ColumnQueryAble]
        [ExportAble(true)]
        public string Remark
        {
            get;
            set;
        }
        #endregion

        public override string ToString()
        {
            // Appends the 客户 suffix so a customer is marked as such where it is shown by name.
            return Name + "（客户）";
        }

        /// <summary>
        /// 该客户持有的信用卡
        /// </summary>
        [Browsable(false)]
        public IEnumerable<CreditCard> CardList
        {
            get
            {
                // Where is deferred, so each enumeration of the result filters the current card
                // data again.
                return DbContext.Instance.CreditCard.Where(card => card.Status == 1 && card.CustomerID == this.CID);
            }
        }

        /// <summary>
        /// 获取客户指定时间内的总费用
        /// </summary>
        /// <returns></returns>
        public decimal GetTotalCost(DateTime startDate, DateTime endDate)
        {
            // Adds each card's GetCost for the date range over all of the customer's cards,
            // regardless of their status.
            return DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID)
                .Sum(c => c.GetCost(startDate, endDate));
        }

        /// <summary>
        /// Same card set as GetTotalCost, summing each card's TotalRealConsume for the range.
        /// </summary>
        public decimal GetTotalConsume(DateTime startDate, DateTime endDate)
        {
            return DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID)
                 .Sum(c => c.TotalRealConsume(startDate, endDate));
        }

        /// <summary>
        /// Same card set again, summing each card's TotalRealPayBack for the range.
        /// </summary>
        public decimal GetTotalPayBack(DateTime startDate, DateTime endDate)
        {
            return DbContext.Instance.CreditCard.Where(c => c.CustomerID == this.CID)
                 .Sum(c => c.TotalRealPayBack(startDate, endDate));
        }
    }
}
