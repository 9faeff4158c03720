/*
 * Writes the rows that card planning needs, and checks PlanFactory's CreatePlan and CreatPlan
 * against them. PlanSeed is built once per process on first use and shared by these tests and by
 * FiguresTests, which take its periods and bank; its constructor adds a bank, a customer, this
 * month's and next month's periods, a card billed today with a settlement of 30000, two enabled
 * merchants per BusinessType and a rule, and then reloads the tables and rereads the card and the
 * rule. CardWith makes variants of the seeded card that are never stored, so each refusal case can
 * change one field. Plans come back as a repayment followed by its swipes of the same date, and
 * the tests walk that order. Several tests call the random planner many times and check limits
 * that every run has to meet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvovio.CCManage.BLL.DbEntity;
using Xunit;

namespace Selvovio.CCManage.BLL.Tests
{
    /// <summary>
    /// Rows a card needs to be planned, entered through DbContext.Instance once per run: this
    /// month's period with the card's bill, two enabled merchants of each BusinessType (优惠类 with
    /// the highest limit), and a rule.
    /// </summary>
    public class PlanSeed
    {
        private static PlanSeed _instance;
        /// <summary>
        /// Lazily built on first use: every later use returns the same rows without writing again.
        /// </summary>
        public static PlanSeed Instance { get { return _instance ?? (_instance = new PlanSeed()); } }

        public readonly Period Period;
        public readonly Period NextPeriod;
        public readonly Customer Customer;
        public readonly CreditCard Card;
        public readonly PlanRule Rule;

        private PlanSeed()
        {
            var context = DbContext.Instance;
            // The bank is looked up again by its new name, so the card takes the BID that the
            // database gave it.
            var bank = new Bank { BName = FreshDatabase.NewKey("Bank") };
            context.Bank.AddToDatabase(bank);
            context.ReloadBank();
            bank = context.Bank.Single(b => b.BName == bank.BName);

            Customer = new Customer { CID = FreshDatabase.NewKey("C"), Name = "赵六", Telephone = "13800000000", Status = 1 };
            context.Customer.AddToDatabase(Customer);

            // Uses AddPeriod, so a run whose month is already stored takes that period instead of
            // adding a second one.
            Period = AddPeriod(DateTime.Now);
            NextPeriod = AddPeriod(DateTime.Now.AddMonths(1));

            // Billed today (this month) and due a month on, or on the 28th when billed on the 1st.
            int day = DateTime.Now.Day;
            // The card's bill date is today's day, so the current period is already billed and the
            // refusal for a bill date not yet reached does not apply.
            var card = new CreditCard
            {
                CardNo = FreshDatabase.NewKey("622"), CustomerID = Customer.CID, BankID = bank.BID, Status = 1, LoanLimit = 50000,
                PayBack = 30000, NoUsedate = DateTime.Now.AddYears(5).ToString("yyyy-MM-dd"), BillDate = day, PayDate = day > 1 ? day - 1 : 28
            };
            context.CreditCard.AddToDatabase(card);
            // An unsettled bill of 30000 for this period, which LoadPlan reads as the card's
            // BillValue and NotPlan.
            context.CardSettlement.AddToDatabase(new CardSettlement { CreditCardNo = card.CardNo, PeriodID = Period.PID, BillAmount = 30000 });

            // One business per BusinessType, each with two merchants, so that every kind of swipe
            // has two merchants to choose from.
            foreach (BusinessType type in Enum.GetValues(typeof(BusinessType)))
            {
                var business = new Business { MccID = FreshDatabase.NewKey("MCC"), BUName = type + "行业", ClassicName = type.ToString(), Rate = 0.78f };
                context.Business.AddToDatabase(business);
                // Reloaded so the merchants below can take the business's BUID.
                context.ReloadBusiness();
                business = context.Business.Single(b => b.MccID == business.MccID);
                // 优惠类 merchants take up to 30000 and the others up to 20000, the limits that the
                // refusal test's total of 30000 and the bound checks rely on.
                for (int i = 0; i < 2; i++)
                    context.Merchant.AddToDatabase(new Merchant { MName = FreshDatabase.NewKey("POS"), BusinessID = business.BUID, AcquirerID = "900", BusinessRate = 0.78f, ConsumeLimit = type == BusinessType.优惠类 ? 30000 : 20000, Enable = true, Usedate = "2026-01-01" });
            }
            // EnableWeekDays is indexed by DayOfWeek from Sunday, so "0111110" allows Monday to
            // Friday; two swipes per business type over three repayments.
            Rule = new PlanRule
            {
                PlanName = FreshDatabase.NewKey("Rule"), EnableWeekDays = "0111110", CheckMerchantName = true,
                PURGenral = 2, PURTopClass = 2, PURMealEntertainment = 2, PaybackTimes = 3, PlanToday = false
            };
            context.PlanRule.AddToDatabase(Rule);

            // The card, merchants and rule are reloaded only after all inserts, and Card and Rule
            // are replaced by the stored rows.
            context.ReloadCreditCard();
            context.ReloadMerchant();
            context.ReloadPlanRule();
            Card = context.CreditCard.Single(c => c.CardNo == card.CardNo);
            Rule = context.PlanRule.Single(r => r.PlanName == Rule.PlanName);
        }

        /// <summary>
        /// Finds or adds the period named by the month as yyyy-MM, so calling it twice for a month
        /// gives the same PID.
        /// </summary>
        public static Period AddPeriod(DateTime month)
        {
            var context = DbContext.Instance;
            var period = context.Period.FirstOrDefault(p => p.PName == month.ToString("yyyy-MM"));
            if (period != null)
                return period;
            context.Period.AddToDatabase(new Period { PName = month.ToString("yyyy-MM"), Month = month.ToString("yyyy-MM") });
            context.ReloadPeriod();
            return context.Period.Single(p => p.PName == month.ToString("yyyy-MM"));
        }

        /// <summary>A card of the seeded customer that is not in the database.</summary>
        public CreditCard CardWith(Action<CreditCard> change)
        {
            // NotPlan is set to 30000 directly, since the card is never stored and LoadPlan is not
            // called on it; the caller's change runs last and overrides any field.
            var card = new CreditCard { CardNo = FreshDatabase.NewKey("623"), CustomerID = Customer.CID, BankID = Card.BankID, Status = 1, PayBack = 30000, NoUsedate = Card.NoUsedate, BillDate = Card.BillDate, PayDate = Card.PayDate, NotPlan = 30000 };
            change(card);
            return card;
        }
    }

    public class PlanFactoryTests
    {
        /// <summary>
        /// All tests here share the one seed, and rows added by one test stay for the others.
        /// </summary>
        private static PlanSeed Seed { get { return PlanSeed.Instance; } }

        [Fact]
        public void CreatePlanSpreadsTheBillOverAllowedDaysAndMerchants()
        {
            var card = Seed.Card;
            // LoadPlan fills BillValue and NotPlan from the settlement and plans; before any plan
            // is saved both are the full 30000.
            card.LoadPlan(Seed.Period);
            Assert.Equal(30000m, card.BillValue);
            Assert.Equal(30000m, card.NotPlan);

            // Plans are built in memory; nothing is stored until AddToCache and SaveChanges below.
            var plans = new PlanFactory(Seed.Rule, card).CreatePlan(Seed.Period.PID);

            var backs = plans.Where(p => p.Type == (int)DeviceType.归还).ToList();
            Assert.Equal(3, backs.Count);
            // The three repayments together cover all that is left to plan.
            Assert.Equal(card.NotPlan, backs.Sum(p => p.Amount));
            var dates = backs.Select(p => DateTime.Parse(p.PlanDealDate)).ToList();
            // Repayment dates are ascending and never repeat, so there is at most one repayment
            // per day.
            Assert.Equal(dates.OrderBy(d => d).Distinct(), dates);
            // Each repayment falls between tomorrow and the day before the pay date, because the
            // rule has PlanToday false.
            Assert.All(dates, d => Assert.InRange(d, DateTime.Today.AddDays(1), card.GetPayDate(Seed.Period.PID).AddDays(-1)));
            // Each repayment falls on a day allowed by the rule's weekday mask.
            Assert.All(dates, d => Assert.NotEqual('0', Seed.Rule.EnableWeekDays[(int)d.DayOfWeek]));

            // Walks the list in order: each swipe must have the date of the latest repayment
            // before it.
            string date = null;
            foreach (var plan in plans)
            {
                if (plan.Type == (int)DeviceType.归还)
                {
                    date = plan.PlanDealDate;
                    continue;
                }
                Assert.Equal((int)DeviceType.刷卡, plan.Type);
                Assert.Equal(date, plan.PlanDealDate);
                // Each swipe uses an enabled merchant and stays within that merchant's
                // ConsumeLimit.
                var merchant = DbContext.GetMerchant(DbContext.Instance).Single(m => m.MID == plan.MerchantID);
                Assert.True(merchant.Enable);
                Assert.InRange(plan.Amount, 1m, merchant.ConsumeLimit);
            }
            var swipes = plans.Where(p => p.Type == (int)DeviceType.刷卡).ToList();
            Assert.Equal(Seed.Rule.TotalConsumeTimes, swipes.Count);
            // No merchant is used twice, and no business type gets more than its two merchants.
            Assert.Equal(swipes.Count, swipes.Select(p => p.MerchantID).Distinct().Count());
            Assert.All(swipes.GroupBy(p => p.Merchant.BusinessID), g => Assert.True(g.Count() <= 2));

            // Once saved and reloaded the plans belong to the card's period, so LoadPlan finds
            // nothing left to plan.
            plans.ForEach(DbContext.Instance.ConsumePlan.AddToCache);
            DbContext.Instance.ConsumePlan.SaveChanges();
            DbContext.Instance.ReloadPlan();
            Assert.Equal(plans.Count, DbContext.GetConsumePlan(DbContext.Instance).Count(p => p.CreditCardNO == card.CardNo && p.PeriodID == Seed.Period.PID));
            card.LoadPlan(Seed.Period);
            Assert.Equal(0m, card.NotPlan);
        }

        [Fact]
        public void CreatePlanRefusesWhatCannotBePlanned()
        {
            var rule = Seed.Rule;
            var context = DbContext.Instance;
            // Runs CreatePlan and returns the message of the Exception it has to throw.
            Func<CreditCard, PlanRule, int, string> fails = (card, r, periodID) =>
                Assert.Throws<Exception>(() => new PlanFactory(r, card).CreatePlan(periodID)).Message;

            Assert.Contains("已过期", fails(Seed.CardWith(c => c.NoUsedate = "2000-01-01"), rule, Seed.Period.PID));

            var settled = Seed.CardWith(c => { });
            // A settlement with Status 1 for the period blocks planning, though this card is not
            // otherwise stored.
            context.CardSettlement.AddToDatabase(new CardSettlement { CreditCardNo = settled.CardNo, PeriodID = Seed.Period.PID, Status = 1 });
            Assert.Contains("已经结算", fails(settled, rule, Seed.Period.PID));

            // A bill day of 1 puts next month's bill date ahead of today, so that period cannot be
            // planned yet.
            Assert.Contains("未到账单日", fails(Seed.CardWith(c => c.BillDate = 1), rule, Seed.NextPeriod.PID));
            Assert.Contains("归还金额太少", fails(Seed.CardWith(c => c.NotPlan = 500), rule, Seed.Period.PID));
            // A sum larger than all merchants can take is refused.
            Assert.Contains("小于要还款的数量", fails(Seed.CardWith(c => c.NotPlan = 100000000), rule, Seed.Period.PID));
            var topClassOnly = new PlanRule { EnableWeekDays = "0111110", PURTopClass = 1, PaybackTimes = 3 };
            // With only PURTopClass 1 a single 优惠类 swipe is allowed, and the message reports its
            // limit of 30000 as the total.
            Assert.Contains("总消费额度：30000元", fails(Seed.CardWith(c => c.NotPlan = 40000), topClassOnly, Seed.Period.PID));

            var noDays = new PlanRule { EnableWeekDays = "0000000", PURGenral = 2, PaybackTimes = 3 };
            // With no day enabled no date is found, and the message names the
            // one-repayment-per-day rule.
            Assert.Contains("每天最多只能安排一笔还款", fails(Seed.CardWith(c => { }), noDays, Seed.Period.PID));
        }

        [Fact]
        public void CreatePlanKeepsEveryDayAndSwipeInBounds()
        {
            // Twenty dates of eight swipes each: the draws for the early dates may add up to more
            // than the bill, and those for a day's early swipes to more than the day.
            var manyDays = new PlanRule { EnableWeekDays = "1111111", PURGenral = 54, PURTopClass = 53, PURMealEntertainment = 53, PaybackTimes = 20 };
            // 54 + 53 + 53 = 160 swipes over 20 repayments is eight a day; 160000 over 20 days
            // averages 8000 a repayment.
            var card = Seed.CardWith(c => c.NotPlan = 160000);
            var factory = new PlanFactory(manyDays, card);
            // Planning is random, so the bounds are checked over 40 runs; each repayment has to be
            // at least 4000.
            for (int run = 0; run < 40; run++)
            {
                var backs = factory.CreatePlan(Seed.Period.PID).Where(p => p.Type == (int)DeviceType.归还).ToList();
                Assert.Equal(card.NotPlan, backs.Sum(p => p.Amount));
                Assert.All(backs, p => Assert.True(p.Amount >= 4000));
            }

            // Days beyond what two merchants take: a shortfall stays only when no swipe has room.
            var twoADay = new PlanRule { EnableWeekDays = "1111111", PURGenral = 2, PURTopClass = 2, PURMealEntertainment = 2, PaybackTimes = 3 };
            // Two swipes a day, and 120000 over three days averages 40000 a day, near what two
            // merchants can take.
            factory = new PlanFactory(twoADay, Seed.CardWith(c => c.NotPlan = 120000));
            for (int run = 0; run < 30; run++)
            {
                var plans = factory.CreatePlan(Seed.Period.PID);
                foreach (var back in plans.Where(p => p.Type == (int)DeviceType.归还))
                {
                    var swipes = plans.Where(p => p.Type == (int)DeviceType.刷卡 && p.PlanDealDate == back.PlanDealDate).ToList();
                    Assert.All(swipes, p => Assert.InRange(p.Amount, 1m, p.Merchant.ConsumeLimit));
                    // A day's swipes may fall short of its repayment by at most 6, unless every
                    // swipe on that day is within 5 of its merchant's limit.
                    Assert.True(back.Amount - swipes.Sum(p => p.Amount) <= 6 || swipes.All(p => p.Merchant.ConsumeLimit - p.Amount <= 5));
                }
            }
        }

        [Fact]
        public void EnableWeekDaysTakesSevenDaysOnly()
        {
            var rule = new PlanRule();
            // A mask that is not seven characters long throws, and the default "1111111" stays in
            // place.
            Assert.Equal("计划设置天数不符合要求，应该为7天", Assert.Throws<Exception>(() => rule.EnableWeekDays = "11111").Message);
            Assert.Equal("1111111", rule.EnableWeekDays);
            rule.EnableWeekDays = "0111110";
            Assert.Equal("0111110", rule.EnableWeekDays);
        }

        [Fact]
        public void CreatPlanSplitsEachRepaymentIntoSwipes()
        {
            var factory = new PlanFactory(Seed.Rule, Seed.Card);
            // CreatPlan looks the card up by number and splits the card's PayBack instead of
            // NotPlan.
            var plans = factory.CreatPlan(Seed.Period.PID, Seed.Card.CardNo);

            Assert.Equal(Seed.Card.PayBack, plans.Where(p => p.Type == (int)DeviceType.归还).Sum(p => p.Amount));
            // Groups the list into days: each repayment starts a group and the swipes that follow
            // join it.
            var days = new List<List<ConsumePlan>>();
            foreach (var plan in plans)
            {
                if (plan.Type == (int)DeviceType.归还)
                    days.Add(new List<ConsumePlan> { plan });
                else
                    days.Last().Add(plan);
            }
            Assert.Equal(Seed.Rule.PaybackTimes, days.Count);
            Assert.All(days, day =>
            {
                // Each day has two to four swipes whose amounts add up exactly to that day's
                // repayment.
                Assert.InRange(day.Count - 1, 2, 4);
                Assert.Equal(day[0].Amount, day.Skip(1).Sum(p => p.Amount));
                Assert.All(day, p => Assert.Equal(day[0].PlanDealDate, p.PlanDealDate));
            });

            // Fifteen dates: the draws for the early ones may add up to more than PayBack.
            factory = new PlanFactory(new PlanRule { EnableWeekDays = "1111111", PaybackTimes = 15 }, Seed.Card);
            // Over 100 random runs with 15 days, no repayment may fall below 1000.
            for (int run = 0; run < 100; run++)
                Assert.All(factory.CreatPlan(Seed.Period.PID, Seed.Card.CardNo).Where(p => p.Type == (int)DeviceType.归还), p => Assert.True(p.Amount >= 1000));

            // An unknown card number throws, and the message ends with that number.
            Assert.Equal("没有找到指定的信用卡,银行卡号:0000", Assert.Throws<Exception>(() => factory.CreatPlan(Seed.Period.PID, "0000")).Message);
        }
    }
}
