/*
 * Models one customer card as a database entity whose attributes control which columns can be
 * queried, exported, shown and in what order. Every derived figure is computed on demand by
 * filtering the in-memory collections of DbContext.Instance (ConsumePlan, CardSettlement,
 * Merchant, Period, Bank, Customer) by CardNo, and sometimes by period ID or a date range. Bill
 * and pay dates for a period are built from the period's PName together with the BillDate and
 * PayDate day numbers. LoadPlan fills BillValue, AlreadyPayback and NotPlan for one period, and
 * ToString reads those three values, so call LoadPlan first to get meaningful text.
 */
using System;
using System.Linq;
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 信用卡。注意这里面会有几个比较特殊的时间：账单日、还款日。
    /// 账单日通常代表刷卡消费的截至时间，某一段时间的开始时间;而还款日通常代表刷卡消费的截至时间，所以这两个东西应该是成
    /// 对出现。在账单日的时候，系统会把目前欠款生成一个账单，然后设置还款日的话。在一个帐务周期里，有以下规定
    /// 1.从账单日开始到还款日，就表示在这个时间内还款，不产生利息
    /// 2.到下一个账单日产生是新的账单，前一个账单产生利息
    /// 3.如果在还款日内一次还清，按欠款天数计算利息
    /// 4.如果还款日内还部分金额，
    ///     应该还金额：账单金额-已还金额-返利(如果有的话)-账单金额*1%
    /// </summary>
    public class CreditCard : Entity
    {
        /// <summary>
        /// Backing field for CCID; the IDentity and PrimaryKey attributes mark it as the
        /// auto-increment key.
        /// </summary>
        private int _ccid;

        /// <summary>
        /// 编号(自增）
        /// </summary>
        [IDentity]
        [PrimaryKey]
        [Selvovio.CCManage.BLL.DAL.ColumnQueryAble(true)]
        [Browsable(false)]
        public int CCID
        {
            get { return _ccid; }
            set { _ccid = value; }
        }

        /// <summary>
        /// CardNo is the key that every ConsumePlan and CardSettlement lookup below compares
        /// against, and EditAble(false) marks it as not editable.
        /// </summary>
        private string _cardNo = string.Empty;
        [EditAble(false)]
        [ColumnQueryAble(true)]
        [ExportAble(true)]
        [DisplayName("银行卡号")]
        [DisplayIndex(4)]
        public string CardNo
        {
            get { return _cardNo; }
            set { _cardNo = value; }
        }

        /// <summary>
        /// The ForeginKey attribute links this value to Customer's Name column, matched by
        /// Customer.CID against this entity's CustomerID.
        /// </summary>
        private string _ccName = string.Empty;
        /// <summary>
        /// 持卡人姓名
        /// </summary>
        [Selvovio.CCManage.BLL.DAL.ForeginKey("Customer", "Name", "CID", "CustomerID")]
        [ColumnQueryAble(true)]
        [ExportAble(true)]
        [DisplayIndex(2)]
        [DisplayName("客户姓名")]
        public string CCName
        {
            get { return _ccName; }
            set { _ccName = value; }
        }

        /// <summary>
        /// CustomerID is a string, and the Customer property compares it directly to Customer.CID.
        /// </summary>
        private string _customerID = string.Empty;
        /// <summary>
        /// 用户编号
        /// </summary>
        [ExportAble(true)]
        [ColumnQueryAble(true)]
        [DisplayName("用户编号")]
        [DisplayIndex(1)]
        [Browsable(false)]
        public string CustomerID
        {
            get { return _customerID; }
            set { _customerID = value; }
        }

        private decimal _loanLimit;

        /// <summary>
        /// 信用额度
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("信用额度")]
        [DisplayFormat(DataFormat.Money)]
        [ExportAble(true)]
        [DisplayIndex(6)]
        public decimal LoanLimit
        {
            get { return _loanLimit; }
            set { _loanLimit = value; }
        }

        /// <summary>
        /// PayBack is hidden from browsing but is still included in exports.
        /// </summary>
        private decimal _payBack;
        /// <summary>
        /// 还款额度
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("还款额度")]
        [Browsable(false)]
        [DisplayFormat(DataFormat.Money)]
        [ExportAble(true)]
        [DisplayIndex(7)]
        public decimal PayBack
        {
            get { return _payBack; }
            set { _payBack = value; }
        }

        /// <summary>
        /// 卡余额
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("卡余额")]
        [DisplayFormat(DataFormat.Money)]
        [ExportAble(true)]
        [DisplayIndex(8)]
        public decimal Balance
        {
            get;
            set;
        }

        /// <summary>
        /// CardStatu
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("状态")]
        [Browsable(false)]
        public int Status
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field read by the Bank property and directly by ToString.
        /// </summary>
        private int _bankID;

        /// <summary>
        /// Bank
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("所属银行ID")]
        [Browsable(false)]
        public int BankID
        {
            get { return _bankID; }
            set { _bankID = value; }
        }

        /// <summary>
        /// The ForeginKey attribute links BankName to Bank's BName column, matched by Bank.BID
        /// against BankID.
        /// </summary>
        [DisplayName("所属银行")]
        [ForeginKey("Bank", "BName", "BID", "BankID")]
        [ExportAble(true)]
        [DisplayIndex(3)]
        public string BankName
        {
            get;
            set;
        }

        /// <summary>
        /// This field has no initializer, so it stays null until assigned.
        /// </summary>
        private string _noUsedate;
        /// <summary>
        /// 有效期
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("有效日期")]
        [DisplayFormat(DataFormat.Date)]
        [ExportAble(true)]
        [DisplayIndex(5)]
        public string NoUsedate
        {
            // Null until assigned.
            get { return _noUsedate == null ? null : _noUsedate.Trim(); }
            set { _noUsedate = value; }
        }

        [ColumnQueryAble(true)]
        [DisplayName("是否使用")]
        [ExportAble(true)]
        [DisplayIndex(12)]
        public bool Enable
        {
            get;
            set;
        }

        /// <summary>
        /// New cards start enabled; the bill and pay days get their defaults (1 and 30) from the
        /// field initializers.
        /// </summary>
        public CreditCard()
        {
            this.Enable = true;
        }

        /// <summary>
        /// The setter accepts any day from 1 to 31 whatever the month; TranslateFromString handles
        /// days past the end of a short month by rolling them into the next month.
        /// </summary>
        private int _billDate = 1;
        /// <summary>
        /// 账单日
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("账单日")]
        [ExportAble(true)]
        [DisplayIndex(9)]
        public int BillDate
        {
            get { return _billDate; }
            set 
            {
                if (value < 1 || value > 31)
                {
                    // A rejected value throws a plain Exception and leaves the stored day
                    // unchanged.
                    throw new Exception("账单日不合法，不能小于1或者大于31");
                }
                _billDate = value; 
            }
        }

        /// <summary>
        /// Defaults to 30. With the default bill day of 1, GetPayDate keeps the pay date in the
        /// same month.
        /// </summary>
        private int _payDate = 30;
        /// <summary>
        /// 最后还款日
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("还款日")]
        [ExportAble(true)]
        [DisplayIndex(10)]
        public int PayDate
        {
            get { return _payDate; }
            set 
            {
                if (value < 1 || value > 31)
                {
                    throw new Exception("还款日不合法，不能小于1或者大于31");
                }
                _payDate = value; 
            }
        }

        /// <summary>
        /// 最小还款额度
        /// </summary>
        [ColumnQueryAble(true)]
        [DisplayName("最小还款额")]
        [DisplayFormat(DataFormat.Money)]
        [DisplayIndex(8)]
        [Browsable(false)]
        public decimal MinPayBackLimit
        {
            // The backing field _minPaybackLimit is declared further down and defaults to 0.
            get { return _minPaybackLimit; }
            set { _minPaybackLimit = value; }
        }

        /// <summary>
        /// 是否过期
        /// </summary>
        [ColumnQueryAble(false)]
        [Browsable(false)]
        public bool Valid
        {
            get
            {
                // Returns true only when the expiry date is strictly after today, so a card that
                // expires today counts as expired, as does one whose stored text is null or not a
                // date.
                DateTime noUseDate;
                return DateTime.TryParse(this._noUsedate, out noUseDate) && noUseDate > DateTime.Now.Date;
            }
        }

        /// <summary>
        /// 账单金额，代表了信用卡账单的金额
        /// </summary>
        [Browsable(false)]
        public decimal BillValue
        {
            get;
            set;
        }

        /// <summary>
        /// 客户
        /// </summary>
        [Browsable(false)]
        public virtual Customer Customer
        {
            get
            {
                // Runs a new linear search on every access and returns null when no customer
                // matches; UnSettledFare can read this property up to three times per call.
                return DbContext.Instance.Customer.FirstOrDefault(c => { return c.CID == this.CustomerID; });
            }
        }

        [DisplayName("已结费用")]
        public decimal SettledFare
        {
            get
            {
                // Adds up AgentFee over every settlement with Status 1 for this card, across all
                // periods; with no matches Sum returns 0.
                return DbContext.Instance.CardSettlement
                    .Where(s => { return s.Status == 1 && s.CreditCardNo == this.CardNo; })
                    .Sum(s => { return s.AgentFee; });
            }
        }

        /// <summary>
        /// 未结的代理费。代理费=成功的消费交易总额*代理商的代理费(PlanDealStatu=成功，PlanSettleStatu=未结)
        /// </summary>
        [DisplayName("未结费用")]
        public decimal UnSettledFare
        {
            get
            {
                // Returns 0 when there is no customer or agent. Otherwise it sums RealAmount of
                // dealt Consume plans with SettleStatu 0 and multiplies by the agent's FeeRate,
                // e.g. 1000 + 2000 at rate 0.005 gives 15.
                if (this.Customer != null && this.Customer.Agent != null)
                    return DbContext.Instance.ConsumePlan.Where(p =>
                    {
                        return p.CreditCardNO == this.CardNo &&
                                p.DealStatu == (int)ConsumePlan.DealType.Deal &&
                                p.SettleStatu == 0M && p.Type == (int)ConsumePlan.PlanType.Consume;
                    }).Sum(p => { return p.RealAmount; }) * (decimal)this.Customer.Agent.FeeRate;
                else
                    return 0M;
            }
        }

        /// <summary>
        /// 已还款
        /// </summary>
        [DisplayName("已还款")]
        [Browsable(false)]
        public decimal AlreadyPayback
        {
            get;
            set;
        }

        /// <summary>
        /// 未分配的
        /// </summary>
        [DisplayName("未分配")]
        [Browsable(false)]
        public decimal NotPlan
        {
            get;
            set;
        }

        /// <summary>
        /// 所属银行
        /// </summary>
        [Browsable(false)]
        public virtual Bank Bank
        {
            get
            {
                return DbContext.Instance.Bank.FirstOrDefault(b => { return b.BID == this.BankID; });
            }
        }

        [ColumnQueryAble(true)]
        [DisplayName("备注")]
        [DisplayIndex(12)]
        public string Remark
        {
            get;
            set;
        }

        /// <summary>
        /// 统计余额
        /// </summary>
        /// <param name="period"></param>
        public void LoadPlan(Period period)
        {
            // plans is a deferred query, so the two queries built from it below each run this
            // filter again when enumerated.
            var plans = DbContext.GetConsumePlan(DbContext.Instance).Where(p =>
            {
                return p.PeriodID == period.PID && p.CreditCardNO == this.CardNo;
            });

            // Groups this period's plans by card, deal status and type and sums RealAmount in each
            // group; since plans is already limited to this card, the groups differ only by status
            // and type.
            var computes = plans.GroupBy(plan =>
            {
                return new { plan.CreditCardNO, plan.DealStatu, plan.Type };
            }).Select(g => { return new { CreditCardNO = g.Key.CreditCardNO, DealStatu = g.Key.DealStatu, Type = g.Key.Type, Total = g.Sum(p => { return p.RealAmount; }) }; });

            // Total RealAmount of dealt Back plans, which becomes AlreadyPayback.
            var back = computes.Where(p => { return p.CreditCardNO == this.CardNo && p.Type == (int)ConsumePlan.PlanType.Back && p.DealStatu == (int)ConsumePlan.DealType.Deal; }).FirstOrDefault();

            // Sums the planned Amount of every Back plan whatever its deal status; because every
            // plan here has this card's number, there is at most one group.
            var allPaybacks = plans.Where(plan => { return plan.Type == (int)ConsumePlan.PlanType.Back; })
                                .GroupBy(plan => { return plan.CreditCardNO; })
                                .Select(g => { return new { CNO = g.Key, Total = g.Sum(plan => { return plan.Amount; }) }; }).FirstOrDefault();

            // Only the first settlement for this card and period is used; its BillAmount becomes
            // BillValue, or 0 when none exists.
            var settle = DbContext.Instance.CardSettlement.Where(s => { return s.CreditCardNo == this.CardNo && s.PeriodID == period.PID; }).FirstOrDefault();

            this.BillValue = settle == null ? 0M : settle.BillAmount;
            this.AlreadyPayback = back == null ? 0M : back.Total;
            // Bill 5000 with Back plans totalling 3000, of which 2000 are dealt, gives
            // AlreadyPayback 2000 and NotPlan 2000; NotPlan goes negative when planned paybacks
            // exceed the bill.
            this.NotPlan = this.BillValue - (allPaybacks == null ? 0M : allPaybacks.Total);
        }

        /// <summary>
        /// Backing field for MinPayBackLimit.
        /// </summary>
        private decimal _minPaybackLimit;

        public override string ToString()
        {
            // The bank is looked up by _bankID on each call; with no such bank the name is empty.
            var bank = DbContext.Instance.Bank.Where(b => { return b.BID == this._bankID; }).FirstOrDefault() ?? new Bank();
            // When both figures are 0 (before LoadPlan, or with no payback activity) only the
            // bank, card number and bill amount are shown; otherwise the paid and still-to-arrange
            // amounts are added.
            if (this.AlreadyPayback == 0M && this.NotPlan == 0M)
                return string.Format("{2}:{0}(账单金额:{1})", this.CardNo, this.BillValue, bank.BName);
            else
                return string.Format("{4}:{0}(账单金额:{1},已还:{2},可安排:{3})", this.CardNo, this.BillValue, this.AlreadyPayback, this.NotPlan, bank.BName);
        }

        /// <summary>
        /// 计算当前周期的账单日。
        /// </summary>
        /// <returns></returns>
        public DateTime GetBillDate(int periodID)
        {
            // Returns the raw bill date without clamping it to today.
            return GetBillDate(periodID, false);
        }

        public DateTime GetBillDate(int periodID, bool needCheckNow)
        {
            // This lookup only checks that the period exists; TranslateFromString looks the period
            // up again.
            var period = DbContext.Instance.Period.Where(p => { return p.PID == periodID; }).FirstOrDefault();
            if (period == null)
                throw new Exception("没有找到指定的账务周期,编号:" + periodID);

            if (needCheckNow)
            {
                // With needCheckNow, a bill date that is already earlier than the current moment
                // is replaced by today's date, so the result is never in the past.
                if (TranslateFromString(periodID, this._billDate) < DateTime.Now)
                {
                    return DateTime.Now.Date;
                }
                return TranslateFromString(periodID, this._billDate);
            }
            else
            {
                return TranslateFromString(periodID, this._billDate);
            }
        }

        /// <summary>
        /// Builds the date of the given day inside the period's month. A day past the month's end
        /// spills over: day 31 in a 28-day month gives the 28th plus 3 days, which is the 3rd of
        /// the next month.
        /// </summary>
        private DateTime TranslateFromString(int periodID, int day)
        {
            var period = DbContext.Instance.Period.Where(p => { return p.PID == periodID; }).FirstOrDefault();
            if (period == null)
                throw new Exception("没有找到指定的账务周期,编号:" + periodID);

            //判断日期是否合法，合法的值请自行保证
            var date = DateTime.Parse(period.PName + "-01");
            var days = DateTime.DaysInMonth(date.Year, date.Month);
            if (day > days)
                return DateTime.Parse(period.PName + "-" + days).AddDays(day - days);
            else
                return DateTime.Parse(period.PName + "-" + day);
        }

        /// <summary>
        /// 计算当前周期的最后还款日
        /// </summary>
        /// <returns></returns>
        public DateTime GetPayDate(int periodID)
        {
            //账单日应该小于还款时间，选择的账务周期原因，当前账务周期的还期应该在下一个账务周期的起始日期之前
            var period = DbContext.Instance.Period.Where(p => { return p.PID == periodID; }).FirstOrDefault();
            if (period == null)
                throw new Exception("没有找到指定的账务周期,编号:" + periodID);

            // When the bill day comes after the pay day, the payment falls in the next month: bill
            // day 20 and pay day 5 give the 5th of the following month. Equal days stay in the
            // same month.
            if (this._billDate > this._payDate)
            {
                // The month is added after translation, so a pay day that already spilled over
                // moves on again: pay day 30 with bill day 31 in a 28-day month gives the 2nd of
                // the next month, then the 2nd of the month after.
                return TranslateFromString(periodID, this._payDate).AddMonths(1);
            }
            else
                return TranslateFromString(periodID, this._payDate);
        }

        /// <summary>
        /// Both date bounds are inclusive, and PlanDealDate is parsed for every plan, so one
        /// unparsable date makes the whole call throw. Each dealt Type 1 plan adds its merchant's
        /// CaculateCost of RealAmount.
        /// </summary>
        public decimal GetCost(DateTime startDate, DateTime endDate)
        {
            var plansCost = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return DateTime.Parse(plan.PlanDealDate) >= startDate && DateTime.Parse(plan.PlanDealDate) <= endDate &&
                    plan.Type == (int)ConsumePlan.PlanType.Consume && plan.DealStatu == (int)(ConsumePlan.DealType.Deal) &&
                    plan.CreditCardNO == this.CardNo;
            });
            decimal cost = 0M;
            foreach (var plan in plansCost)
            {
                var merchant = DbContext.Instance.Merchant.Where(m => { return m.MID == plan.MerchantID; }).FirstOrDefault();
                cost += merchant.CaculateCost(plan.RealAmount);
            }
            return cost;
        }

        /// <summary>
        /// Same cost calculation as the date-range overload, but it selects plans by period ID
        /// instead of parsing deal dates.
        /// </summary>
        public decimal GetCost(int periodID)
        {
            var plansCost = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return plan.PeriodID == periodID &&
                    plan.Type == (int)ConsumePlan.PlanType.Consume && plan.DealStatu == (int)(ConsumePlan.DealType.Deal) &&
                    plan.CreditCardNO == this.CardNo;
            });
            decimal cost = 0M;
            foreach (var plan in plansCost)
            {
                var merchant = DbContext.Instance.Merchant.Where(m => { return m.MID == plan.MerchantID; }).FirstOrDefault();
                cost += merchant.CaculateCost(plan.RealAmount);
            }
            return cost;
        }

        /// <summary>
        /// Unlike GetCost, this has no DealStatu filter, so plans that were never dealt are costed
        /// as well; each is costed on its planned Amount.
        /// </summary>
        public decimal GetPlanCost(int periodID)
        {
            var plansCost = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return plan.PeriodID == periodID && plan.Type == (int)ConsumePlan.PlanType.Consume &&
                        plan.CreditCardNO == this.CardNo;
            });
            decimal cost = 0M;
            foreach (var plan in plansCost)
            {
                var merchant = DbContext.Instance.Merchant.Where(m => { return m.MID == plan.MerchantID; }).FirstOrDefault();
                cost += merchant.CaculateCost(plan.Amount);
            }
            return cost;
        }

        /// <summary>
        /// Sums RealAmount over dealt Type 1 plans of the period; returns 0 when there are none.
        /// </summary>
        public decimal TotalRealConsume(int periodID)
        {
            var plans = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return plan.PeriodID == periodID && plan.Type == (int)ConsumePlan.PlanType.Consume && plan.DealStatu == (int)(ConsumePlan.DealType.Deal) &&
                    plan.CreditCardNO == this.CardNo;
            });

            var total = 0M;
            foreach (var p in plans)
            {
                total += p.RealAmount;
            }

            return total;
        }

        /// <summary>
        /// Same as TotalRealConsume, but for dealt Type 0 plans.
        /// </summary>
        public decimal TotalRealPayBack(int periodID)
        {
            var plans = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return plan.PeriodID == periodID && plan.Type == (int)ConsumePlan.PlanType.Back && plan.DealStatu == (int)(ConsumePlan.DealType.Deal) &&
                    plan.CreditCardNO == this.CardNo;
            });

            var total = 0M;
            foreach (var p in plans)
            {
                total += p.RealAmount;
            }

            return total;
        }

        /// <summary>
        /// Includes Type 1 plans of every deal status and sums their planned Amount.
        /// </summary>
        public decimal TotalPlanConsume(int periodID)
        {
            var plans = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return plan.PeriodID == periodID && plan.Type == (int)ConsumePlan.PlanType.Consume &&
                    plan.CreditCardNO == this.CardNo;
            });

            var total = 0M;
            foreach (var p in plans)
            {
                total += p.Amount;
            }

            return total;
        }

        /// <summary>
        /// Includes Type 0 plans of every deal status and sums their planned Amount.
        /// </summary>
        public decimal TotalPlanPayBack(int periodID)
        {
            var plans = DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return plan.PeriodID == periodID && plan.Type == (int)ConsumePlan.PlanType.Back &&
                    plan.CreditCardNO == this.CardNo;
            });

            var total = 0M;
            foreach (var p in plans)
            {
                total += p.Amount;
            }

            return total;
        }

        /// <summary>
        /// The date-range overloads compare full DateTime values with inclusive bounds, so any time
        /// part of startDate or endDate affects which plans are counted.
        /// </summary>
        public decimal TotalRealConsume(DateTime startDate, DateTime endDate)
        {
            return DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return System.DateTime.Parse(plan.PlanDealDate) >= startDate && System.DateTime.Parse(plan.PlanDealDate) <= endDate &&
                            plan.Type == (int)ConsumePlan.PlanType.Consume && plan.DealStatu == (int)(ConsumePlan.DealType.Deal) &&
                            plan.CreditCardNO == this.CardNo;
            }).Sum(p => { return p.RealAmount; });
        }

        /// <summary>
        /// Dealt Type 0 plans in the range, summing RealAmount.
        /// </summary>
        public decimal TotalRealPayBack(DateTime startDate, DateTime endDate)
        {
            return DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return System.DateTime.Parse(plan.PlanDealDate) >= startDate && System.DateTime.Parse(plan.PlanDealDate) <= endDate &&
                            plan.Type == (int)ConsumePlan.PlanType.Back && plan.DealStatu == (int)(ConsumePlan.DealType.Deal) &&
                            plan.CreditCardNO == this.CardNo;
            }).Sum(p => { return p.RealAmount; });
        }

        /// <summary>
        /// No deal-status filter; sums Amount over every Type 0 plan in the range.
        /// </summary>
        public decimal TotalPlanPayBack(DateTime startDate, DateTime endDate)
        {
            return DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return System.DateTime.Parse(plan.PlanDealDate) >= startDate && System.DateTime.Parse(plan.PlanDealDate) <= endDate &&
                            plan.Type == (int)ConsumePlan.PlanType.Back && plan.CreditCardNO == this.CardNo;
            }).Sum(p => { return p.Amount; });
        }

        /// <summary>
        /// Like the period overload, no deal-status filter; sums Amount over every Type 1 plan in
        /// the range.
        /// </summary>
        public decimal TotalPlanConsume(DateTime startDate, DateTime endDate)
        {
            return DbContext.Instance.ConsumePlan.Where(plan =>
            {
                return System.DateTime.Parse(plan.PlanDealDate) >= startDate && System.DateTime.Parse(plan.PlanDealDate) <= endDate &&
                            plan.Type == (int)ConsumePlan.PlanType.Consume &&
                            plan.CreditCardNO == this.CardNo;
            }).Sum(p => { return p.Amount; });
        }

        /// <summary>
        /// Reads the Mark of the first settlement for this card and period.
        /// </summary>
        public string GetSettleMark(int periodID)
        {
            var settle = DbContext.Instance.CardSettlement.Where(s => { return s.CreditCardNo == this.CardNo && s.PeriodID == periodID; }).FirstOrDefault();
            // With no settlement, an empty string is returned instead of null.
            if (settle != null)
                return settle.Mark;
            else
                return "";
        }

        /// <summary>
        /// 是否已经结算
        /// </summary>
        /// <param name="periodID"></param>
        /// <returns></returns>
        public bool IsSettled(int periodID)
        {
            // Only the first settlement found for the period is checked, so other records for the
            // same card and period are ignored.
            var settle = DbContext.Instance.CardSettlement.Where(s =>
            {
                return s.PeriodID == periodID && s.CreditCardNo == this.CardNo;
            }).FirstOrDefault();

            // Returns true only when that settlement exists and its Status is 1; a missing
            // settlement counts as unsettled.
            if (settle != null && settle.Status == 1)
                return true;
            else
                return false;
        }
    }
}
