/*
 * Checks the figures that cards, customers, agents, businesses, merchants, cash trades and plans
 * derive from their rows, and also password checks and spell codes. xunit builds a new
 * FiguresTests for each test, so the constructor writes a new agent, two customers, three cards, a
 * disabled merchant, four plans, a settlement and two cash trades through DbContext.Instance each
 * time. It reuses PlanSeed's period and bank, and uses FreshDatabase.NewKey names so that these
 * rows stay apart from those of other runs. After each insert whose ID later rows need, the code
 * reloads the table and rereads the row by its key, and the tests read their expected sums from
 * these known rows.
 */
using System;
using System.Linq;
using Selvovio.CCManage.BLL.DbEntity;
using Selvovio.CCManage.Main;
using Xunit;

namespace Selvovio.CCManage.BLL.Tests
{
    /// <summary>
    /// An agent with an active and an inactive customer, their cards, plans, a settlement and cash
    /// trades, entered through DbContext.Instance.
    /// </summary>
    public class FiguresTests
    {
        /// <summary>
        /// From to Week takes the plans dated the 5th and leaves out those of the 10th; From to To
        /// takes all four plans but leaves out the cash trade of 2030-02-01.
        /// </summary>
        private static readonly DateTime From = new DateTime(2030, 1, 1), Week = new DateTime(2030, 1, 7), To = new DateTime(2030, 1, 31);
        /// <summary>
        /// Every read and write in this class goes through the one shared context instance.
        /// </summary>
        private static DbContext Context { get { return DbContext.Instance; } }

        /// <summary>
        /// The seeded current period, so the plans and settlement here share a PeriodID with
        /// PlanSeed's card.
        /// </summary>
        private readonly Period _period = PlanSeed.Instance.Period;
        private readonly Agent _agent;
        private readonly Customer _active;
        private readonly CreditCard _card;
        private readonly Merchant _merchant;

        public FiguresTests()
        {
            // A fee rate of 0.005 gives the 0.5% in ToLongString, and the expected unsettled fare
            // of 3.75 equals the dealt swipe of 750 × 0.005.
            _agent = new Agent { Name = FreshDatabase.NewKey("Agent"), FeeRate = 0.005f };
            Context.Agent.AddToDatabase(_agent);
            // Reloads and rereads by the new name, so that _agent carries the AID which the
            // customers below store as AgentID.
            Context.ReloadAgent();
            _agent = Context.Agent.Single(a => a.Name == _agent.Name);

            _active = new Customer { CID = FreshDatabase.NewKey("C"), Name = "钱七", AgentID = _agent.AID, Status = 1 };
            // Status 0: the agent's UserCount of 1 and Customers list leave this customer out, yet
            // its card's PayBack of 2000 is in the agent's bill total of 6000.
            var inactive = new Customer { CID = FreshDatabase.NewKey("C"), Name = "孙八", AgentID = _agent.AID, Status = 0 };
            Context.Customer.AddToDatabase(_active);
            Context.Customer.AddToDatabase(inactive);

            var bankID = PlanSeed.Instance.Card.BankID;
            string cardNo = FreshDatabase.NewKey("K");
            // The one card with Status 1 for the active customer: it supplies CardCount 1 and the
            // card limit of 10000, and the plans and settlement below are tied to its number.
            Context.CreditCard.AddToDatabase(new CreditCard { CardNo = cardNo, CustomerID = _active.CID, BankID = bankID, Status = 1, LoanLimit = 10000, PayBack = 3000, NoUsedate = "2099-01-01" });
            // Status 0: its limit of 5000 is left out of the limit total, while its PayBack of
            // 1000 makes the customer's bill total 3000 + 1000 = 4000.
            Context.CreditCard.AddToDatabase(new CreditCard { CardNo = FreshDatabase.NewKey("K"), CustomerID = _active.CID, BankID = bankID, Status = 0, LoanLimit = 5000, PayBack = 1000, NoUsedate = "2099-01-01" });
            Context.CreditCard.AddToDatabase(new CreditCard { CardNo = FreshDatabase.NewKey("K"), CustomerID = inactive.CID, BankID = bankID, Status = 1, LoanLimit = 8000, PayBack = 2000, NoUsedate = "2099-01-01" });
            Context.ReloadCreditCard();
            _card = Context.CreditCard.Single(c => c.CardNo == cardNo);

            // The same 0.78 goes to the business and the merchant, so swipe costs below come to
            // 0.78% of the amount.
            _merchant = AddMerchant(new Business { Rate = 0.78f }, 0.78f);
            // Type 0 is a repayment and type 1 a swipe, and dealStatu 1 marks a plan as done;
            // these four rows give the card's plan sums of 3000 repaid and 1400 swiped, and real
            // sums of 1000 and 750.
            AddPlan(0, 1, 1000, 1000, "2030-01-05");
            AddPlan(0, 0, 2000, 0, "2030-01-10");
            // A dealt swipe whose real amount of 750 differs from its plan of 800, so the real and
            // planned figures can be told apart.
            AddPlan(1, 1, 800, 750, "2030-01-05");
            AddPlan(1, 0, 600, 600, "2030-01-10");
            Context.ReloadPlan();
            // A settled row (Status 1) for the current period: its AgentFee of 20 is the settled
            // fare, its Mark is returned by GetSettleMark, and ToString shows its BillAmount of
            // 5000 once LoadPlan has run.
            Context.CardSettlement.AddToDatabase(new CardSettlement { CreditCardNo = cardNo, PeriodID = _period.PID, BillAmount = 5000, Status = 1, AgentFee = 20, Mark = "已结" });
            // Only this trade falls between From and To, so GetCashTrade returns one row.
            Context.CashTrade.AddToDatabase(new CashTrade { AgentID = _agent.AID, CardNo = cardNo, TradeTime = "2030-01-05" });
            Context.CashTrade.AddToDatabase(new CashTrade { AgentID = _agent.AID, CardNo = cardNo, TradeTime = "2030-02-01" });
        }

        /// <summary>A disabled merchant, so that planning never picks it.</summary>
        private static Merchant AddMerchant(Business business, float rate)
        {
            // Business rows are found again by MccID, so each call needs a new one.
            business.MccID = FreshDatabase.NewKey("MCC");
            Context.Business.AddToDatabase(business);
            Context.ReloadBusiness();
            business = Context.Business.Single(b => b.MccID == business.MccID);
            // Enable is false, so the planning tests that share this database never choose this
            // merchant.
            var merchant = new Merchant { MName = FreshDatabase.NewKey("POS"), BusinessID = business.BUID, AcquirerID = "900", BusinessRate = rate, Enable = false };
            Context.Merchant.AddToDatabase(merchant);
            // The reload must come before the lookup, or Single would not find the merchant just
            // added.
            Context.ReloadMerchant();
            return Context.Merchant.Single(m => m.MName == merchant.MName);
        }

        /// <summary>
        /// Each plan belongs to _card and _merchant in the seeded period, so this may only run
        /// after both are set.
        /// </summary>
        private void AddPlan(int type, int dealStatu, decimal amount, decimal realAmount, string date)
        {
            Context.ConsumePlan.AddToDatabase(new ConsumePlan { CreditCardNO = _card.CardNo, PeriodID = _period.PID, Type = type, DealStatu = dealStatu, Amount = amount, RealAmount = realAmount, PlanDealDate = date, MerchantID = _merchant.MID });
        }

        [Fact]
        public void CardFiguresByPeriodAndByDate()
        {
            int id = _period.PID;
            // Per period: real swipes take only the dealt 750, real repayments only the dealt
            // 1000, planned swipes 800 + 600 = 1400 and planned repayments 1000 + 2000 = 3000.
            Assert.Equal(new[] { 750m, 1000m, 1400m, 3000m }, new[] { _card.TotalRealConsume(id), _card.TotalRealPayBack(id), _card.TotalPlanConsume(id), _card.TotalPlanPayBack(id) });
            // Up to the 7th only the plans of the 5th count: planned swipes fall to 800 and
            // planned repayments to 1000.
            Assert.Equal(new[] { 750m, 1000m, 800m, 1000m }, new[] { _card.TotalRealConsume(From, Week), _card.TotalRealPayBack(From, Week), _card.TotalPlanConsume(From, Week), _card.TotalPlanPayBack(From, Week) });
            Assert.Equal(new[] { 1400m, 3000m }, new[] { _card.TotalPlanConsume(From, To), _card.TotalPlanPayBack(From, To) });
            // Costs are 0.78% of swipe sums: 750 × 0.0078 = 5.85 for the real ones and 1400 ×
            // 0.0078 = 10.92 for the planned ones.
            Assert.Equal(new[] { 5.85m, 5.85m, 10.92m }, new[] { _card.GetCost(id), _card.GetCost(From, To), _card.GetPlanCost(id) });

            Assert.True(_card.IsSettled(id));
            Assert.Equal("已结", _card.GetSettleMark(id));
            // The next period has no settlement row, so the card is not settled there and the mark
            // is empty.
            Assert.False(_card.IsSettled(PlanSeed.Instance.NextPeriod.PID));
            Assert.Equal("", _card.GetSettleMark(PlanSeed.Instance.NextPeriod.PID));
            Assert.Equal(20m, _card.SettledFare);
            // The unsettled fare of 3.75 equals 750 × 0.005, the dealt swipe at the agent's rate.
            Assert.Equal(3.75m, _card.UnSettledFare);

            string bank = _card.Bank.BName;
            // Before LoadPlan the bill amount shows 0, even though a settlement row exists.
            Assert.Equal(bank + ":" + _card.CardNo + "(账单金额:0)", _card.ToString());
            _card.LoadPlan(_period);
            Assert.Equal(bank + ":" + _card.CardNo + "(账单金额:5000,已还:1000,可安排:2000)", _card.ToString());
        }

        [Fact]
        public void BillAndPayDatesFollowThePeriod()
        {
            // AddPeriod returns the period already stored for a month, if there is one.
            var february = PlanSeed.AddPeriod(new DateTime(2026, 2, 1));
            var card = new CreditCard { BillDate = 20, PayDate = 5, NoUsedate = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") };
            // A pay day before the bill day gives a pay date in the next month: bill on
            // 2026-02-20, pay on 2026-03-05.
            Assert.Equal(new DateTime(2026, 2, 20), card.GetBillDate(february.PID));
            // With true, the expected value is today instead of the bill date in 2026.
            Assert.Equal(DateTime.Today, card.GetBillDate(february.PID, true));
            Assert.Equal(new DateTime(2026, 3, 5), card.GetPayDate(february.PID));
            // A NoUsedate of tomorrow counts as valid, and one of today counts as not valid.
            Assert.True(card.Valid);

            card = new CreditCard { BillDate = 31, PayDate = 30, NoUsedate = DateTime.Today.ToString("yyyy-MM-dd") };
            // Day 31 runs past February's 28 days: February 1 plus 30 days is 2026-03-03.
            Assert.Equal(new DateTime(2026, 3, 3), card.GetBillDate(february.PID));
            Assert.Equal(new DateTime(2026, 4, 2), card.GetPayDate(february.PID));
            Assert.False(card.Valid);

            card = new CreditCard { BillDate = 10, PayDate = 25 };
            Assert.Null(card.NoUsedate);
            var future = PlanSeed.AddPeriod(new DateTime(2099, 1, 1));
            // For a bill date still ahead, true leaves the bill date as it is, and a pay day after
            // the bill day stays in the same month.
            Assert.Equal(new DateTime(2099, 1, 10), card.GetBillDate(future.PID, true));
            Assert.Equal(new DateTime(2099, 1, 25), card.GetPayDate(future.PID));
            // An unknown period ID throws a plain Exception whose message ends with that ID.
            Assert.Equal("没有找到指定的账务周期,编号:-1", Assert.Throws<Exception>(() => card.GetPayDate(-1)).Message);
        }

        [Fact]
        public void CustomerAndAgentSummaries()
        {
            // The customer is read again from the context, so its derived figures are built from
            // the stored rows.
            var customer = Context.Customer.Single(c => c.CID == _active.CID);
            Assert.Equal(1, customer.CardCount);
            // 10000 is the enabled card's limit, 4000 the PayBack of both cards, 20 the settled
            // AgentFee, and 3.8 the 3.75 shown to one decimal place.
            Assert.Equal(new[] { 10000m, 4000m, 20m, 3.8m }, new[] { customer.TotalCardLimit, customer.TotalBillAmount, customer.SettledFare, customer.UnSettledFare });
            Assert.Equal(_agent.Name, customer.AgentName);
            Assert.Equal(new[] { _card.CardNo }, customer.CardList.Select(c => c.CardNo));
            Assert.Equal("钱七 | 持卡量:1 | 未结算费用:3.8", customer.ToLongString());
            // Over From to To: cost 5.85, dealt swipes 750 and dealt repayments 1000, the same
            // figures as the card's own.
            Assert.Equal(new[] { 5.85m, 750m, 1000m }, new[] { customer.GetTotalCost(From, To), customer.GetTotalConsume(From, To), customer.GetTotalPayBack(From, To) });

            Assert.Equal(new[] { 1, 1 }, new[] { _agent.UserCount, _agent.CardCount });
            // TotalCardFare holds the enabled card's limit of 10000 and TotalBillAmount the
            // PayBack of all three cards (3000 + 1000 + 2000), and TotalFare is 20 + 3.8 = 23.8.
            Assert.Equal(new[] { 10000m, 6000m, 20m, 3.8m, 23.8m }, new[] { _agent.TotalCardFare, _agent.TotalBillAmount, _agent.SettledFare, _agent.UnSettleFare, _agent.TotalFare });
            Assert.Equal(new[] { customer }, _agent.Customers);
            Assert.Equal(new[] { "2030-01-05" }, _agent.GetCashTrade(From, To).Select(t => t.TradeTime));
            // GetTotalPayback and GetTotalPayBack are separate methods that are both expected to
            // give 1000.
            Assert.Equal(new[] { 1000m, 1000m, 750m, 5.85m }, new[] { _agent.GetTotalPayback(From, To), _agent.GetTotalPayBack(From, To), _agent.GetTotalConsume(From, To), _agent.GetTotalCost(From, To) });
            Assert.Equal(_agent.Name + "(用户量:1|持卡量:1|费率:0.5%)", _agent.ToLongString());
        }

        [Fact]
        public void FeesAndCosts()
        {
            var business = new Business { Rate = 0.6f };
            // 5000 × 0.6% = 30 with no cap.
            Assert.Equal(30m, business.CaculateFee(5000));
            business.EnableMax = true;
            business.MaxFee = 25;
            // With EnableMax, the fee of 30 is cut to MaxFee 25, while 1000 × 0.6% = 6 stays under
            // the cap.
            Assert.Equal(25m, business.CaculateFee(5000));
            Assert.Equal(6m, business.CaculateFee(1000));

            var capped = AddMerchant(new Business { Rate = 0.78f, EnableMax = true, MaxFee = 20 }, 0.78f);
            // 3000 × 0.78% = 23.4 is capped at 20, and 1000 gives 7.8, below the cap.
            Assert.Equal(20m, capped.CaculateCost(3000));
            Assert.Equal(7.8m, capped.CaculateCost(1000));
            Assert.Equal(23.4m, _merchant.CaculateCost(3000));
            // A merchant whose BusinessID matches no business costs nothing.
            Assert.Equal(0m, new Merchant { BusinessID = -1, BusinessRate = 1 }.CaculateCost(3000));
            Assert.Equal(BusinessType.优惠类, new Merchant { BusinessTypeName = "优惠类" }.Type);
            // A merchant with no type name defaults to 标准类.
            Assert.Equal(BusinessType.标准类, new Merchant().Type);

            var trade = new CashTrade { MerchantID = _merchant.MID, TradeAmount = 10000, AgentFee = 100 };
            // Taken in float and not rounded: 77.99999 and 22.00001.
            Assert.Equal(78m, trade.BankFee, 4);
            Assert.Equal(22m, trade.Income, 4);
            trade.MerchantID = capped.MID;
            // Under the capped merchant the bank fee stops at 20, and the income is 100 − 20 = 80.
            Assert.Equal(new[] { 20m, 80m }, new[] { trade.BankFee, trade.Income });
            trade.MerchantID = -1;
            // With no merchant the bank fee is 0, and the whole AgentFee is income.
            Assert.Equal(new[] { 0m, 100m }, new[] { trade.BankFee, trade.Income });

            var swipe = new ConsumePlan { Type = 1, MerchantID = _merchant.MID, Amount = 3000, RealAmount = 2900, PlanDealDate = "2030-01-05" };
            // The cost takes RealAmount even before the swipe is done: 2900 × 0.78% = 22.62.
            Assert.Equal(22.62m, swipe.Cost);
            // Before the swipe ToString shows Amount, and afterwards RealAmount.
            Assert.Equal("(未刷) 交易商户:" + _merchant.MName + ";费率0.78%,交易金额:3000", swipe.ToString());
            swipe.DealStatu = 1;
            Assert.Equal("(已刷) 交易商户:" + _merchant.MName + ";费率0.78%,交易金额:2900", swipe.ToString());
            swipe.MerchantID = capped.MID;
            Assert.Equal(20m, swipe.Cost);
            swipe.MerchantID = -1;
            // With no merchant the name is empty and the rate shows as 0%.
            Assert.Equal("(已刷) 交易商户:;费率0%,交易金额:2900", swipe.ToString());

            var back = new ConsumePlan { Type = 0, Amount = 1000, RealAmount = 900, PlanDealDate = "2030-01-05" };
            // Repayment plans carry no cost.
            Assert.Equal(0m, back.Cost);
            Assert.Equal("(未还)交易类型:还,交易金额:1000", back.ToString());
            back.DealStatu = 1;
            Assert.Equal("(已还)交易类型:还,交易金额:900", back.ToString());

            // A value outside Sunday to Saturday maps to an empty string.
            Assert.Equal(new[] { "星期天", "星期一", "星期六", "" }, new[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Saturday, (DayOfWeek)7 }.Select(ConsumePlan.ToChineseWeekDay));
        }

    }

    /// <summary>
    /// Account and spelling checks, kept apart from the figure tests and their constructor.
    /// </summary>
    public class LoginAndSpellTests
    {
        private static DbContext Context { get { return DbContext.Instance; } }

        [Fact]
        public void PasswordIsCheckedAndChanged()
        {
            string login = FreshDatabase.NewKey("user");
            // The stored password is the MD5 of the text, and CheckPassword is given the plain
            // text.
            Context.UserAccounts.AddToDatabase(new UserAccount { LoginName = login, Password = EncryptUtils.MD5Encrypt("秘密") });
            Context.ReloadUserAccounts();
            var account = Context.UserAccounts.Single(a => a.LoginName == login);
            Assert.True(account.CheckPassword("秘密"));
            Assert.False(account.CheckPassword("secret"));

            // ModifyPassword writes to the database: after a reload the new password passes and
            // the old one fails.
            account.ModifyPassword("新密码");
            Context.ReloadUserAccounts();
            account = Context.UserAccounts.Single(a => a.LoginName == login);
            Assert.True(account.CheckPassword("新密码"));
            Assert.False(account.CheckPassword("秘密"));
        }

        [Fact]
        public void SpellCodeGivesInitials()
        {
            // Latin letters come back in upper case next to the initials of the Chinese
            // characters.
            Assert.Equal("ZSA", SpellHelper.GetSpellCode("张三a"));
            Assert.Equal("XXXX", SpellHelper.GetSpellCode("薛学选迅"));
            // Punctuation gives a question mark, and an empty input gives an empty code.
            Assert.Equal("?", SpellHelper.GetSpellCode("，"));
            Assert.Equal("", SpellHelper.GetSpellCode(""));
        }
    }
}
