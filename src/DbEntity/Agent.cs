/*
 * Extends Person with the agent's own stored fields (ID, region, fee rate, prepaid fee) and with
 * read-only totals that are recomputed on every read by querying DbContext.Instance.Customer for
 * rows whose AgentID equals AID. Nothing is cached, so each property access or method call scans
 * the customer set again, and AID must be set before any total is meaningful. Client counts, card
 * counts and card limits include only customers with Status 1, while bill amount and fees include
 * all of the agent's customers. Date-range totals add up each active customer's own figure for
 * that range, and cash trades are filtered directly from DbContext.Instance.CashTrade.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;
namespace Selvovio.CCManage.BLL.DbEntity
{
    public class Agent : Person
    {
        private int _aid;

        [PrimaryKey , ColumnQueryAble(true) , DisplayName("代理ID"), IDentity]
        public int AID
        {
            get { return _aid; }
            set { _aid = value; }
        }

        /// <summary>
        /// Stored as a fraction: ToLongString multiplies it by 100, so 0.5 prints as 50%.
        /// </summary>
        private float _feeRate;
        private int _regionID;

        [DisplayName("区域ID") , ColumnQueryAble(true) ,Browsable(false)]
        public int RegionID
        {
            get { return _regionID; }
            set { _regionID = value; }
        }



        /// <summary>
        /// 用户数量
        /// </summary>
        [DisplayName("用户数量"), DisplayIndex(4)]
        public int UserCount { get { return DbContext.Instance.Customer.Where(c => c.AgentID == AID && c.Status == 1).Count(); } }

        /// <summary>
        /// 持卡数量
        /// </summary>
        [DisplayName("持卡量"), DisplayIndex(5)]
        public int CardCount { get { return DbContext.Instance.Customer.Where(c => c.AgentID == AID && c.Status == 1).Sum(c => c.CardCount); } }

        /// <summary>
        /// 代理费率
        /// </summary>
        [DisplayName("费率%") , ColumnQueryAble(true), DisplayIndex(3) , DisplayByPercent]
        public float FeeRate
        {
            get { return _feeRate; }
            set { _feeRate = value; }
        }


        /// <summary>
        /// 卡片总额度
        /// </summary>
        [DisplayName("卡片总额度"), DisplayIndex(6)]
        public decimal TotalCardFare { get { return DbContext.Instance.Customer.Where(c => c.AgentID == this.AID && c.Status == 1).Sum(c => c.TotalCardLimit); } }

        /// <summary>
        /// 账单总支出
        /// </summary>
        [DisplayName("账单金额"), DisplayIndex(7)]
        public decimal TotalBillAmount { get { return DbContext.Instance.Customer.Where(c => c.AgentID == this.AID).Sum(c => c.TotalBillAmount); } }


        /// <summary>
        /// 预存费用
        /// </summary>
        [DisplayName("预存费用"), ColumnQueryAble(true) , DisplayIndex(10) , EditAble(false)]
        public decimal PresaveFare
        {
            // Unlike the totals, this is a plain stored value and is not derived from customers.
            get;
            set;
        }

        /// <summary>
        /// 总费用
        /// </summary>
        [DisplayName("总费用"), DisplayIndex(9)]
        public decimal TotalFare
        {
            // Runs both customer queries below on each read. With no customers both sums are 0, so
            // the total is 0.
            get { return SettledFare+UnSettleFare; }
        }





        /// <summary>
        /// 已结费用
        /// </summary>
        [DisplayName("已结费用") , DisplayIndex(12)]
        public decimal SettledFare
        {
            get
            {
                // There is no Status filter here, so inactive customers' settled fees still count,
                // unlike the client and card counts.
                return DbContext.Instance.Customer.Where(c => c.AgentID == this.AID).Sum(c => c.SettledFare);
            }
        }
        /// <summary>
        /// 未结费用
        /// </summary>
        [DisplayName("未结费用") , DisplayIndex(11)]
        public decimal UnSettleFare
        {
            get
            {
                return DbContext.Instance.Customer.Where(c => c.AgentID == this.AID).Sum(c => c.UnSettledFare);
            }
        }


        /// <summary>
        /// 代理的客户信息
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Customer> Customers
        {
            get
            {
                // The query is deferred and reruns each time the result is enumerated, so each
                // date-range total below scans the customers again.
                return DbContext.Instance.Customer.Where(customer => customer.AgentID == this.AID)
                    .Where(customer => customer.Status == 1);
            }
        }

        public IEnumerable<CashTrade> GetCashTrade(DateTime startDate, DateTime endDate)
        {
            // TradeTime is a string parsed with DateTime.Parse on every comparison. Both ends of
            // the range are inclusive, and an unparseable value throws FormatException only when
            // the result is enumerated. An endDate at midnight excludes trades later that same
            // day.
            return DbContext.Instance.CashTrade.Where(c => c.AgentID == this.AID && ( DateTime.Parse(c.TradeTime) <= endDate && DateTime.Parse(c.TradeTime) >= startDate ));
        }

        public decimal GetTotalPayback(DateTime startDate,DateTime endDate)
        {
            // Each active customer contributes its own payback for the range. With no active
            // customers the sum is 0.
            return this.Customers.Sum( s => s.GetTotalPayBack(startDate,endDate) );
        }
        public decimal GetTotalConsume( DateTime startDate , DateTime endDate )
        {
            return this.Customers.Sum(s => s.GetTotalConsume(startDate, endDate));
        }
        public decimal GetTotalCost( DateTime startDate, DateTime endDate )
        {
            return this.Customers.Sum(s => s.GetTotalCost(startDate, endDate));
        }
        public decimal GetTotalPayBack( DateTime startDate, DateTime endDate)
        {
            // Returns the same sum as GetTotalPayback above, so either name gives the same result.
            return this.Customers.Sum(s => s.GetTotalPayBack(startDate, endDate));
        }




        public string ToLongString()
        {
            // This reads both count properties, so it runs two customer queries. A FeeRate of 0.5
            // shows as 50.
            return Name + string.Format("(用户量:{0}|持卡量:{1}|费率:{2}%)", UserCount, CardCount, FeeRate*100);
        }


        public override string ToString()
        {
            return Name + "(代理)";
        }
    }
}
