/*
 * The library's main job, as the program does it: enter a bank, a customer, a card, this month's
 * period with the card's bill, merchants of each BusinessType and a rule (reusing what an earlier
 * run left), then plan the card's repayment, save the plans and print them.
 */
using System;
using System.Linq;
using Selvovio.CCManage.BLL;
using Selvovio.CCManage.BLL.DbEntity;

namespace CCManage.Example
{
    internal static class Program
    {
        /// <summary>
        /// The card number is the key of every lookup below, so a rerun finds and reuses the same
        /// card, bill and plans instead of adding new ones.
        /// </summary>
        private const string CardNo = "6222000000000001";

        private static int Main()
        {
            var db = DbContext.Instance;

            // A reference row is added only when its name is missing. The table is then reloaded
            // and the row read back by name, so even on the first run the bank used below carries
            // the BID of the stored row.
            if (!db.Bank.Any(b => b.BName == "示例银行"))
                db.Bank.AddToDatabase(new Bank { BName = "示例银行" });
            db.ReloadBank();
            var bank = db.Bank.First(b => b.BName == "示例银行");

            if (!db.Customer.Any(c => c.CID == "EX0001"))
                db.Customer.AddToDatabase(new Customer { CID = "EX0001", Name = "张三", Telephone = "13800000000", Status = 1 });

            // Billed today, due a month on (on the 28th when billed on the 1st).
            int day = DateTime.Today.Day;
            // A stored card is reused, but every field below is set on each run, so the card ends
            // with these values either way.
            var card = db.CreditCard.FirstOrDefault(c => c.CardNo == CardNo) ?? new CreditCard { CardNo = CardNo };
            card.CustomerID = "EX0001";
            card.BankID = bank.BID;
            card.Status = 1;
            card.LoanLimit = 50000;
            card.PayBack = 30000;
            card.NoUsedate = DateTime.Today.AddYears(3).ToString("yyyy-MM-dd");
            card.BillDate = day;
            // Worked example: a card billed on the 15th gets BillDate 15 and PayDate 14.
            card.PayDate = day > 1 ? day - 1 : 28;
            if (db.CreditCard.Contains(card))
                db.CreditCard.Update(card);
            else
                db.CreditCard.AddToDatabase(card);
            db.ReloadCreditCard();
            card = db.CreditCard.First(c => c.CardNo == CardNo);

            string month = DateTime.Today.ToString("yyyy-MM");
            if (!db.Period.Any(p => p.PName == month))
                db.Period.AddToDatabase(new Period { PName = month, Month = month });
            db.ReloadPeriod();
            var period = db.Period.First(p => p.PName == month);

            // One bill of 30000 per card and period; a rerun in the same month keeps the existing
            // bill unchanged.
            if (!db.CardSettlement.Any(s => s.CreditCardNo == CardNo && s.PeriodID == period.PID))
                db.CardSettlement.AddToDatabase(new CardSettlement { CreditCardNo = CardNo, PeriodID = period.PID, BillAmount = 30000 });

            // BusinessType has three values, so this makes up to three businesses, with MccID such
            // as EX-标准类. Each gets two merchants, such as 标准类POS1 and 标准类POS2, six in all.
            foreach (BusinessType type in Enum.GetValues(typeof(BusinessType)))
            {
                string mcc = "EX-" + type;
                if (!db.Business.Any(b => b.MccID == mcc))
                    db.Business.AddToDatabase(new Business { MccID = mcc, BUName = type + "行业", ClassicName = type.ToString(), Rate = 0.78f });
                // Reloaded inside the loop so the business just added is read back with its BUID
                // before its merchants are entered.
                db.ReloadBusiness();
                var business = db.Business.First(b => b.MccID == mcc);
                for (int i = 1; i <= 2; i++)
                {
                    string name = string.Format("{0}POS{1}", type, i);
                    if (!db.Merchant.Any(m => m.MName == name))
                        db.Merchant.AddToDatabase(new Merchant { MName = name, BusinessID = business.BUID, AcquirerID = "900", BusinessRate = 0.78f, ConsumeLimit = 20000, Enable = true });
                }
            }
            db.ReloadMerchant();

            // The rule is looked up by PlanName, so a rule from an earlier run is reused as
            // stored, even if its settings differ from these.
            if (!db.PlanRule.Any(r => r.PlanName == "示例规则"))
                db.PlanRule.AddToDatabase(new PlanRule { PlanName = "示例规则", CheckMerchantName = true, PURGenral = 2, PURTopClass = 2, PURMealEntertainment = 2, PaybackTimes = 3 });
            db.ReloadPlanRule();
            var rule = db.PlanRule.First(r => r.PlanName == "示例规则");

            // Plans an earlier run left for this period and not yet dealt are planned again.
            db.ReloadPlan();
            // Only plans still at DealStatu 0 are removed. ToList copies the matches first, so the
            // removals happen outside the enumeration.
            foreach (var old in db.ConsumePlan.Where(p => p.CreditCardNO == CardNo && p.PeriodID == period.PID && p.DealStatu == 0).ToList())
                db.ConsumePlan.RemoveFromDatabase(old);

            // Printed before planning and again after saving, so the two printouts can be
            // compared.
            card.LoadPlan(period);
            Console.WriteLine(card);
            try
            {
                // An exception from planning or saving prints its message and ends the run with
                // exit code 1.
                var plans = new PlanFactory(rule, card).CreatePlan(period.PID);
                // Plans are staged in the cache and written together by one SaveChanges.
                plans.ForEach(db.ConsumePlan.AddToCache);
                db.ConsumePlan.SaveChanges();
                foreach (var plan in plans)
                    Console.WriteLine("{0} {1} {2}", plan.PlanDealDate, ConsumePlan.ToChineseWeekDay(DateTime.Parse(plan.PlanDealDate).DayOfWeek), plan);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            card.LoadPlan(period);
            Console.WriteLine(card);
            return 0;
        }
    }
}
