/*
 * Builds one billing period's ConsumePlan list for a single card. GetPlanDay picks the dates, and
 * CreatePlan splits the card's NotPlan balance across them as DeviceType.归还 entries.
 * GenerateConsumePlan then splits each day's amount into DeviceType.刷卡 entries, each tied to a
 * merchant chosen by GetRandomMerchant. One usedMerchants list is passed from CreatePlan through
 * every call, so AllUsed can enforce the rule's per-type merchant quotas across the whole period
 * rather than per day. CreatPlan is a separate path that builds both kinds of entries inline,
 * without choosing merchants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvovio.CCManage.BLL.DbEntity;
using System.Windows.Forms;
using Selvovio.CCManage.BLL;

namespace Selvovio.CCManage.BLL
{
    /// <summary>
    /// Holds one PlanRule and one CreditCard, and every planning call reads from these; create a
    /// new factory to plan another card or rule.
    /// </summary>
    public class PlanFactory
    {


        /// <summary>
        /// Supplies the payback count, per-type merchant quotas, allowed weekdays and flags read
        /// throughout planning.
        /// </summary>
        private PlanRule _rule;

        /// <summary>
        /// Card being planned; CreatePlan and GetPlanDay read its balance, dates and number from
        /// here, while CreatPlan looks a card up again by number.
        /// </summary>
        private CreditCard _card;

        public PlanRule CurrentRule
        {
            get { return _rule; }
        }

        public PlanFactory(PlanRule rule, CreditCard card)
        {

            _rule = rule;
            _card = card;

            // The seed concatenates the CCID, current second and millisecond as digits, then
            // parses and truncates to int; CCID 12, second 5 and millisecond 30 give "12530", so
            // the seed is 12530.
            rd = new Random((int)long.Parse(this._card.CCID.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString()));

        }




        /// <summary>
        /// Looks up the period and card, then gives each date one 归还 entry and 2 to 4 刷卡 entries
        /// with no merchant, drawing amounts from a band of ±50% around the average.
        /// </summary>
        public List<ConsumePlan> CreatPlan(int periodID, string creditCardNo)
        {

            Period period = (from p in DbContext.Instance.Period where p.PID == periodID select p).FirstOrDefault();
            if (period == null)
                throw new Exception("没有找到指定的账务周期,编号:" + periodID);


            CreditCard card = DbContext.GetNormalCreditCard(DbContext.Instance).Where(c => c.CardNo == creditCardNo).FirstOrDefault();
            if (card == null)
                throw new Exception("没有找到指定的信用卡,银行卡号:" + creditCardNo);


            if (this._rule == null)
                throw new Exception("指定安排规则不能为空");

            if (card.PayBack == 0)
                throw new Exception("还款金额为0不用安排");

            // GetPlanDay throws when too few allowed days remain and otherwise returns exactly
            // PaybackTimes dates.
            List<DateTime> payDate = GetPlanDay(periodID);

            // This local generator, seeded from the clock ticks, shadows the field rd for the rest
            // of this method.
            Random rd = new Random((int)DateTime.Now.Ticks);

            int allMerchantCount = DbContext.Instance.Merchant.Where(m => m.Enable).Count();

            // Per-type caps are the rule's per-merchant count times the number of enabled
            // merchants; the lines below lower each cap to the number of enabled merchants of that
            // type.
            int totalMaxGeneral = _rule.PURGenral * allMerchantCount;
            int totalMaxHomeCar = _rule.PURTopClass * allMerchantCount;
            int totalMaxPublic = _rule.PURMealEntertainment * allMerchantCount;

            var merQr = DbContext.GetMerchant(DbContext.Instance);

            var publicMer = merQr.Where(m => m.BusinessTypeName == "公益类" && m.Enable);
            var youhuiMer = merQr.Where(m => m.BusinessTypeName == "优惠类" && m.Enable);
            var standardMer = merQr.Where(m => m.BusinessTypeName == "标准类" && m.Enable);

            //如果按这个公司的规则设置最多只能刷的次数大于可使用的商户数，那更新为总的最大可用商户数，为了下面的概率计算
            totalMaxGeneral = totalMaxGeneral > standardMer.Count() ? standardMer.Count() : totalMaxGeneral;
            totalMaxHomeCar = totalMaxHomeCar > youhuiMer.Count() ? youhuiMer.Count() : totalMaxHomeCar;
            totalMaxPublic = totalMaxPublic > publicMer.Count() ? publicMer.Count() : totalMaxPublic;

            // With PayBack 9000 over 3 dates, avg is 3000, so min is 1500 and max is 4500.
            decimal avg = card.PayBack / payDate.Count;
            int min = (int)((float)avg - ((float)avg * 0.5f));
            int max = (int)((float)avg + ((float)avg * 0.5f));
            decimal currentTotal = 0;

            List<ConsumePlan> currentPlan = new List<ConsumePlan>();

            for (int i = 0; i < payDate.Count; i++)
            {
                ConsumePlan dPlan = new ConsumePlan();
                currentPlan.Add(dPlan);
                dPlan.CreditCardNO = creditCardNo;
                dPlan.DealStatu = (int)DealStatu.交易计划中;
                dPlan.PeriodID = periodID;
                dPlan.PeriodMonth = period.Month;
                dPlan.PeriodName = period.PName;
                dPlan.PlanDealDate = payDate[i].Date.ToString("yyyy-MM-dd");
                dPlan.Type = (int)DeviceType.归还;

                // The last date takes whatever is left, so the day amounts add up exactly to
                // PayBack.
                if (i == payDate.Count - 1)
                    dPlan.Amount = card.PayBack - currentTotal;
                else
                {
                    if (min >= max)
                        throw new Exception("数据错误");

                    // Integer division then multiplying by 100 floors the draw to whole hundreds,
                    // so 2873 becomes 2800; the upper bound of rd.Next is exclusive.
                    decimal am = DrawDayAmount(rd, min, max, card.PayBack - currentTotal, payDate.Count - 1 - i);

                    currentTotal += am;
                    dPlan.Amount = am;
                }

                // rd.Next(2, 5) yields 2, 3 or 4 swipes for this date.
                int deviceCount = rd.Next(2, 5);

                decimal MerParAm = 0;

                int serLevel = -1;

                for (int times = 0; times < deviceCount; times++)
                {

                    ConsumePlan device = new ConsumePlan();
                    currentPlan.Add(device);
                    device.CreditCardNO = creditCardNo;
                    device.DealStatu = (int)DealStatu.交易计划中;
                    device.PeriodID = periodID;
                    device.PeriodMonth = period.Month;
                    device.PeriodName = period.PName;
                    device.PlanDealDate = payDate[i].Date.ToString("yyyy-MM-dd");
                    device.Type = (int)DeviceType.刷卡;

                    // The last swipe takes the day amount minus the earlier swipes, so the swipes
                    // for the date add up to dPlan.Amount.
                    if (times == (deviceCount - 1))
                    {

                        decimal freeamount = dPlan.Amount - MerParAm;

                        device.Amount = freeamount;
                        // Bands: above 10000 gives 5, above 2500 gives 4, above 700 gives 3, above
                        // 50 gives 2, otherwise 1; for example, 800 gives 3.
                        if (freeamount > 10000)
                            serLevel = 5;

                        else if (freeamount > 2500 && freeamount <= 10000)
                            serLevel = 4;

                        else if (freeamount > 700 && freeamount <= 2500)
                            serLevel = 3;

                        else if (freeamount > 50 && freeamount <= 700)
                            serLevel = 2;

                        else
                            serLevel = 1;

                    }
                    else
                    {
                        // Earlier swipes draw a whole number from 0 up to, but excluding, the
                        // amount still unassigned, with both operands truncated to int.
                        decimal amount = decimal.Round(rd.Next(0, (int)dPlan.Amount - (int)MerParAm));
                        MerParAm += amount;

                        device.Amount = amount;

                        if (amount > 10000)
                            serLevel = 5;

                        else if (amount > 2500 && amount <= 10000)
                            serLevel = 4;

                        else if (amount > 700 && amount <= 2500)
                            serLevel = 3;

                        else if (amount > 50 && amount <= 700)
                            serLevel = 2;

                        else
                            serLevel = 1;

                    }

                    if (serLevel <= 0)
                        break;
                }
            }

            return currentPlan;
        }
        /// <summary>
        /// 创建计划
        /// </summary>
        /// <param name="periodID"></param>
        /// <returns></returns>
        public List<ConsumePlan> CreatePlan(int periodID)
        {
            // For an expired card, the customer record is fetched only to put name, phone and
            // expiry date into the message.
            if (this._card.Valid == false)
            {
                Customer cus = DbContext.Instance.Customer.Where(c => c.CID == this._card.CustomerID).FirstOrDefault();
                throw new Exception(string.Format("银行卡号为：{0}的卡片已过期；客户姓名：{1}；联系电话：{2}；卡片有效期为：{3}", this._card.CardNo, cus.Name, cus.Telephone, this._card.NoUsedate));
            }

            // A CardSettlement row with Status 1 for this period and card means the period is
            // already settled, so no plan is built.
            if (DbContext.Instance.CardSettlement.Any(s => s.PeriodID == periodID && s.CreditCardNo == this._card.CardNo && s.Status == 1))
            {
                throw new Exception(string.Format("银行卡号为：{0}的卡片已经结算；客户姓名：{1}", this._card.CardNo, this._card.Customer.Name));
            }


            Period period = (from p in DbContext.Instance.Period where p.PID == periodID select p).FirstOrDefault();
            // Starts empty on each call and is filled by GetRandomMerchant; because it is shared
            // by every date, quotas in AllUsed count picks across the whole period.
            List<Merchant> usedMerchants = new List<Merchant>();


            List<DateTime> payDate = GetPlanDay(periodID);

            if (payDate.Count <= 0)
                throw new Exception("归还次数不能小于等于0");


            var merQr = DbContext.GetMerchant(DbContext.Instance);

            var standardMer = merQr.Where(m => m.BusinessTypeName == BusinessType.标准类.ToString() && m.Enable);
            var youhuiMer = merQr.Where(m => m.BusinessTypeName == BusinessType.优惠类.ToString() && m.Enable);
            var publicMer = merQr.Where(m => m.BusinessTypeName == BusinessType.公益类.ToString() && m.Enable);

            // Upper bound on what merchants can absorb: each type's quota times the largest
            // ConsumeLimit in that type, with 0 when the type has no enabled merchants. For
            // example, 3×5000 + 2×5000 + 1×2000 gives 27000, so a NotPlan of 30000 throws.
            decimal totalLimit = _rule.PURGenral * (standardMer.Count() == 0 ? 0 : standardMer.Max(m => m.ConsumeLimit))
                            + _rule.PURTopClass * (youhuiMer.Count() == 0 ? 0 : youhuiMer.Max(m => m.ConsumeLimit))
                            + _rule.PURMealEntertainment * (publicMer.Count() == 0 ? 0 : publicMer.Max(m => m.ConsumeLimit));

            if (totalLimit < this._card.NotPlan)
                throw new Exception(string.Format("当前计划中允许安排的商户的总消费额度：{0}元,小于要还款的数量{1}元，请提高商户的最大消费额度，或者增加刷卡次数", totalLimit, _card.NotPlan));


            decimal avg = _card.NotPlan / payDate.Count;
            int min = (int)((float)avg - ((float)avg * 0.5f));
            int max = (int)((float)avg + ((float)avg * 0.5f));

            // min is clamped at 0 here, but the min < 100 check further down stops any plan whose
            // band starts below 100.
            min = min < 0 ? 0 : min;

            decimal currentTotal = 0;


            // TotalConsumeTimes 10 over PaybackTimes 3 gives a base of 3 swipes per date with a
            // remainder of 1.
            int tmpTimes = _rule.TotalConsumeTimes / _rule.PaybackTimes;
            int lastTimes = _rule.TotalConsumeTimes % _rule.PaybackTimes;

            List<int> realPaybackTimes = new List<int>();

            for (int k = 0; k < _rule.PaybackTimes; k++)
            {
                realPaybackTimes.Add(tmpTimes);
            }



            // Hands out the remainder one swipe at a time to random dates still at the base count,
            // so no date gets more than one extra: [3,3,3] can become [3,4,3]. The remainder is
            // smaller than the list length, so a base slot always remains and the loop ends.
            while (lastTimes > 0)
            {
                int addTimes = 1;
                int pos = rd.Next(0, realPaybackTimes.Count);

                if (realPaybackTimes[pos] == tmpTimes)
                {
                    realPaybackTimes[pos] += addTimes;
                    lastTimes -= addTimes;
                }

            }


            List<ConsumePlan> currentPlan = new List<ConsumePlan>();

            if (period == null)
                throw new Exception("没有找到指定的账务周期,编号:" + periodID);


            if (this._rule == null)
                throw new Exception("指定安排规则不能为空");

            if (this._card.NotPlan <= 0 || this._card.PayBack == 0)
                throw new Exception(string.Format("银行卡号[{0}]没有可安排的归还金额", _card.CardNo));

            // NotPlan 600 over 4 dates gives avg 150 and min 75, which throws here.
            if (min < 100)
                throw new Exception("归还金额太少，归还次数设置太多！请重新设置");

            for (int i = 0; i < payDate.Count; i++)
            {
                decimal planAmount = 0;

                // The last date takes the remainder, so the 归还 amounts add up exactly to NotPlan.
                if (i == payDate.Count - 1)
                    planAmount = _card.NotPlan - currentTotal;
                else if (CurrentRule.EnableTest == true && i == 0)
                {
                    // With EnableTest, the first date gets a small multiple of 10 between 20 and
                    // 90 instead of a banded amount.
                    decimal am = rd.Next(20, 100) / 10 * 10;
                    currentTotal += am;
                    planAmount = am;
                }
                else
                {
                    if (min >= max)
                        throw new Exception("数据错误");

                    // Floored to whole hundreds, as in CreatPlan.
                    decimal am = DrawDayAmount(rd, min, max, _card.NotPlan - currentTotal, payDate.Count - 1 - i);
                    currentTotal += am;
                    planAmount = am;
                }

                // For the 归还 type, GeneratePlan neither changes planAmount nor looks up a
                // merchant, so merchant 0 is passed.
                currentPlan.Add(GeneratePlan(period, payDate[i], (int)DeviceType.归还, ref planAmount, 0));

                // realPaybackTimes and payDate both hold PaybackTimes entries, so index i pairs
                // each date with its swipe count.
                currentPlan.AddRange(GenerateConsumePlan(period, payDate[i], planAmount, realPaybackTimes[i], usedMerchants));
            }

            return currentPlan;
        }


        private List<ConsumePlan> AutoPlan(int periodID)
        {
            return new List<ConsumePlan>();
        }


        /// <summary>
        /// Shared generator seeded in the constructor; CreatePlan, GenerateConsumePlan and
        /// GetRandomMerchant all draw from it, so their picks depend on call order.
        /// </summary>
        private Random rd;

        /// <summary>
        /// Draws one date's amount from min up to max, floored to whole hundreds, and kept low
        /// enough to leave at least min for each of the laterDates still to plan.
        /// </summary>
        private static decimal DrawDayAmount(Random rd, int min, int max, decimal remaining, int laterDates)
        {
            return rd.Next(min, Math.Min(max, (int)remaining - min * laterDates)) / 100 * 100;
        }

        /// <summary>
        /// Builds one ConsumePlan. For swipe entries whose merchant is found, it caps the amount
        /// under that merchant's ConsumeLimit and writes the capped value back through amount, so
        /// the caller's running total uses what was actually planned.
        /// </summary>
        private ConsumePlan GeneratePlan(Period period, DateTime dealDate, int type, ref decimal amount, int merchantID)
        {
            // Any amount under 1 throws, so callers must keep every piece at 1 or more.
            if (amount < 1)
                throw new Exception("交易金额不能小于等于0");

            ConsumePlan plan = new ConsumePlan();

            plan.CreditCardNO = this._card.CardNo;
            plan.DealStatu = (int)DealStatu.交易计划中;
            plan.PeriodID = period.PID;
            plan.PeriodMonth = period.Month;
            plan.PeriodName = period.PName;
            plan.PlanDealDate = dealDate.Date.ToString("yyyy-MM-dd");
            plan.Type = type;
            plan.MerchantID = merchantID;

            if (type == (int)DeviceType.归还)
                plan.RealAmount = plan.Amount = amount;
            else
            {

                Merchant MerchantData = DbContext.Instance.Merchant.Where(m => m.MID == merchantID).FirstOrDefault();
                // When no merchant matches merchantID, Amount and RealAmount keep their initial
                // values.
                if (MerchantData != null)
                {
                    // The comparison is strict, so an amount equal to the limit is also trimmed.
                    if (MerchantData.ConsumeLimit > amount)
                    {
                        plan.RealAmount = plan.Amount = amount;
                    }
                    else
                    {
                        Random r = new Random(int.Parse(this._card.CCID.ToString() + DateTime.Now.Millisecond.ToString()));
                        // Next(1, 3) subtracts 1 or 2, so a 3500 request against a 3000 limit
                        // becomes 2998 or 2999.
                        plan.RealAmount = plan.Amount = MerchantData.ConsumeLimit - r.Next(1, 3);
                        amount = plan.Amount;
                    }
                }
            }
            return plan;
        }

        /// <summary>
        /// Splits totalAmount into tradeTimes swipe entries, each at a merchant found by rotating
        /// over business types. It then spreads any shortfall above 6 back onto the entries within
        /// merchant limits.
        /// </summary>
        private List<ConsumePlan> GenerateConsumePlan(Period period, DateTime dealDate, decimal totalAmount, int tradeTimes, List<Merchant> usedMerchants)
        {
            int totalMaxCount = _rule.PURLiving + _rule.PURMealEntertainment + _rule.PURTopClass + _rule.PURCarHouses + _rule.PURGenral;


            if (_rule.PaybackTimes == 0)
                throw new Exception("还款次数必须大于0");


            // The sum of the five per-type quotas must be at least PaybackTimes.
            if (totalMaxCount == 0 || totalMaxCount < _rule.PaybackTimes)
                throw new Exception("交易商户数量必须大于还款的次数");

            // The first type tried comes from 0 to 4; after that, startIndex wraps modulo 3, so
            // later tries cycle through enum values 0, 1 and 2.
            int startIndex = rd.Next(0, 5);

            // totalAmount 3000 over 3 trades gives perAmount 1000, a low of 700 and a high of 1300.
            decimal perAmount = totalAmount / tradeTimes;
            decimal fullLow = perAmount - (decimal)((float)perAmount * 0.3);
            decimal fullHigh = perAmount + (decimal)((float)perAmount * 0.3);

            fullLow = fullLow < 0 ? 0 : fullLow;

            decimal totalAm = 0;

            List<ConsumePlan> deviceList = new List<ConsumePlan>();

            Merchant mer = null;

            for (int i = 0; i < tradeTimes; i++)
            {

                BusinessType type;

                //如果商户不可用则换商户，最多换6次。
                for (int retry = 0; mer == null && retry < 6; )
                {
                    type = (BusinessType)(startIndex);
                    startIndex++;
                    startIndex = startIndex % 3;

                    if (AllUsed(type, usedMerchants))
                    {
                        retry++;
                        continue;
                    }

                    mer = GetRandomMerchant(type, usedMerchants);

                    if(mer == null)
                        retry++;
                }


                if (mer != null)
                {

                    decimal tmpMoney = 0;

                    // The last trade takes the remainder minus 1 to 6, so the swipes total
                    // slightly under totalAmount; with 3000 total and 2100 already planned, it is
                    // 900 minus 1 to 6.
                    if (i == tradeTimes - 1)
                        tmpMoney = totalAmount - totalAm - rd.Next(1, 7);

                    else
                    {
                        if (fullLow >= fullHigh)
                            continue;
                        tmpMoney = rd.Next((int)fullLow, (int)fullHigh);
                    }

                    // Three quarters of the previous entry move to this one; 800 becomes 200 and
                    // tmpMoney gains 600.
                    if (tmpMoney < 1)
                    {
                        tmpMoney += (deviceList[i - 1].Amount * 3) / 4;
                        deviceList[i - 1].Amount -= (deviceList[i - 1].Amount * 3) / 4;
                    }

                    // GeneratePlan may lower tmpMoney to fit the merchant's limit; totalAm then
                    // adds the lowered value.
                    ConsumePlan device = GeneratePlan(period, dealDate, (int)DeviceType.刷卡, ref tmpMoney, mer.MID);
                    deviceList.Add(device);

                    mer = null;

                    totalAm += tmpMoney;


                }

                else
                    throw new Exception("没有可用的商户");
            }


            decimal newTotal = deviceList.Sum(p => p.Amount);

            decimal surplus = totalAmount - newTotal;

            // For each entry, tmp is the room left under its merchant's limit, and entries with
            // tmp of 5 or less are skipped. Otherwise it adds tmp, or the shortfall if smaller,
            // less 1 to 4. With shortfall 1500, amount 400 and limit 3000, about 1496 to 1499 is
            // added.
            if (surplus > 6)
            {
                foreach (var p in deviceList)
                {
                    Merchant planMer = DbContext.Instance.Merchant.Where(m => m.MID == p.MerchantID).FirstOrDefault();
                    decimal tmp = planMer.ConsumeLimit - p.Amount;

                    if (tmp <= 5)
                        continue;

                    decimal addAm = 0;

                    if (tmp > surplus)
                        addAm = surplus - rd.Next(1, 5);
                    else
                        addAm = tmp - rd.Next(1, 5);

                    if (addAm <= 0)
                        continue;

                    surplus -= addAm;
                    p.Amount += addAm;
                }
            }


            return deviceList;
        }

        /// <summary>
        /// Counts enabled merchants of this type already in usedMerchants against the rule's quota
        /// (标准类 to PURGenral, 优惠类 to PURTopClass, 公益类 to PURMealEntertainment); other types never
        /// count as used.
        /// </summary>
        private bool AllUsed(BusinessType buType, List<Merchant> usedMerchants)
        {

            int usedCount = usedMerchants.Where(m => m.BusinessTypeName == Enum.GetName(typeof(BusinessType), buType) && m.Enable == true).Count();

            switch (buType)
            {
                case BusinessType.标准类:
                    return usedCount >= _rule.PURGenral;
                case BusinessType.优惠类:
                    return usedCount >= _rule.PURTopClass;
                case BusinessType.公益类:
                    return usedCount >= _rule.PURMealEntertainment;

            }

            return false;
        }

        private Merchant GetRandomMerchant(BusinessType buType, List<Merchant> usedMerchants)
        {
            // Matches merchants by comparing BusinessTypeName with the enum member's name.
            var queryMerchant = DbContext.GetMerchant(DbContext.Instance).Where(m => m.BusinessTypeName == buType.ToString() && m.Enable);
            return GetRandomMerchant(usedMerchants, queryMerchant, buType);
        }

        /// <summary>
        /// Every pick is appended to usedMerchants, so repeats allowed when CheckMerchantName is
        /// off still count toward the quotas in AllUsed.
        /// </summary>
        private Merchant GetRandomMerchant(List<Merchant> usedMerchants, IEnumerable<Merchant> queryMerchant, BusinessType buType)
        {
            int totalMerchantCount = queryMerchant.Count();

            //是否检测商户不重复
            if (_rule.CheckMerchantName)
            {
                int usedCount = usedMerchants.Where(m => m.BusinessTypeName == buType.ToString()).Count();

                // Equal counts mean every merchant of this type is already taken; returning here
                // keeps the redraw loop below from running with nothing left to find.
                if (totalMerchantCount == usedCount)
                    return null;

                if (queryMerchant.Count() > 0)
                {

                    Merchant m = null;

                    int dp_pos;
                    IEnumerable<Merchant> tmpMerchant = null;

                    //如果该条记录已经使用过，则重新抽取
                    do
                    {
                        // Draws a random index and redraws until the merchant's MID is not already
                        // in usedMerchants.
                        dp_pos = rd.Next(0, queryMerchant.Count());
                        m = queryMerchant.ToArray()[dp_pos];

                        tmpMerchant = usedMerchants.Where(inmm => inmm.MID == m.MID);
                    } while (tmpMerchant.Count() != 0);

                    usedMerchants.Add(m);

                    return m;
                }

                else
                    return null;

            }

            else
            {
                if (queryMerchant.Count() > 0)
                {
                    Merchant m = null;

                    int dp_pos = rd.Next(0, queryMerchant.Count());
                    m = queryMerchant.ToArray()[dp_pos];

                    usedMerchants.Add(m);
                    return m;

                }
                else
                    return null;
            }
        }


        /// <summary>
        /// Uses the same type-to-quota mapping as AllUsed, returning -1 for any other type.
        /// </summary>
        private int GetMerchantCount(BusinessType buType)
        {
            switch (buType)
            {
                case BusinessType.标准类:
                    return _rule.PURGenral;
                case BusinessType.优惠类:
                    return _rule.PURTopClass;
                case BusinessType.公益类:
                    return _rule.PURMealEntertainment;

                default:
                    return -1;
            }
        }


        /// <summary>
        /// Maps level to one merchant category and takes a merchant from it via SerachSub; if none
        /// is found, it lowers level by one and recurses. A level matching none of the cases
        /// returns null, which ends the recursion.
        /// </summary>
        private Merchant SerachDevice(int level, List<Merchant> usedMerchant, bool checkMerchant)
        {

            var merchantQry = DbContext.GetMerchant(DbContext.Instance);

            var internetM = merchantQry.Where(m =>
                m.BusinessTypeName == "民生类"
                && m.Enable);

            var houseM = merchantQry.Where(m =>
                m.BusinessTypeName == "房车类"
                && m.Enable);

            var publicM = merchantQry.Where(m =>
                m.BusinessTypeName == "公益类"
                && m.Enable);

            var upModeM = merchantQry.Where(m =>
                m.BusinessTypeName == "优惠类"
                && m.Enable);

            var otherM = merchantQry.Where(m =>
                m.BusinessTypeName == "一般类"
                && m.Enable);


            if (level == (int)MerchantLevelType.从众越高属性低生活百)
            {
                var mer = SerachSub(upModeM, usedMerchant, checkMerchant);

                if (mer == null)
                {
                    level--;
                    return SerachDevice(level, usedMerchant, checkMerchant);
                }
                else
                    return mer;
            }

            else if (level == (int)MerchantLevelType.从众越高属性低生活十五)
            {
                var mer = SerachSub(internetM, usedMerchant, checkMerchant);
                if (mer == null)
                {
                    level--;
                    return SerachDevice(level, usedMerchant, checkMerchant);
                }
                else
                    return mer;
            }

            else if (level == (int)MerchantLevelType.从众越高属性低生活二百八)
            {
                var mer = SerachSub(otherM, usedMerchant, checkMerchant);
                if (mer == null)
                {
                    level--;
                    return SerachDevice(level, usedMerchant, checkMerchant);
                }
                else
                    return mer;
            }

            else if (level == (int)MerchantLevelType.从众越高属性低生活千)
            {
                var mer = SerachSub(publicM, usedMerchant, checkMerchant);
                if (mer == null)
                {
                    level--;
                    return SerachDevice(level, usedMerchant, checkMerchant);
                }
                else
                    return mer;
            }

            else if (level == (int)MerchantLevelType.从众越高属性低生活万)
            {
                var mer = SerachSub(houseM, usedMerchant, checkMerchant);
                if (mer == null)
                {
                    level--;
                    return SerachDevice(level, usedMerchant, checkMerchant);
                }
                else
                    return mer;

            }


            return null;
        }

        /// <summary>
        /// Returns the first merchant in query order. With checkMerchant, it skips merchants
        /// already in usedMerchant and records the pick; without it, it returns the first item
        /// without recording it.
        /// </summary>
        private Merchant SerachSub(IEnumerable<Merchant> merchant, List<Merchant> usedMerchant, bool checkMerchant)
        {
            foreach (var item in merchant)
            {
                if (checkMerchant)
                {
                    if (usedMerchant.Where(m => m.MID == item.MID).FirstOrDefault() != null)
                        continue;

                    usedMerchant.Add(item);
                    return item;
                }

                return item;
            }

            return null;
        }



        /// <summary>
        /// Lists allowed days from the bill date up to, but excluding, the pay date, then drops
        /// random days until exactly PaybackTimes remain. EnableWeekDays is indexed by DayOfWeek
        /// with Sunday as 0, and '1' marks an allowed day, so "0111110" allows Monday to Friday.
        /// </summary>
        private List<DateTime> GetPlanDay(int periodID)
        {

            DateTime PlanStartDate = _card.GetBillDate(periodID, true);
            // Planning before the card's bill date throws.
            if (DateTime.Now < PlanStartDate)
            {
                throw new Exception(string.Format("银行卡号：{0}，未到账单日，不能安排计划!", this._card.CardNo));
            }


            // When PlanToday is off and the start date is today, planning starts tomorrow.
            if (_rule.PlanToday == false)
            {
                if ((PlanStartDate.Date - DateTime.Now.Date).Days == 0)
                {
                    PlanStartDate = PlanStartDate.AddDays(1);
                }
            }
            DateTime end = _card.GetPayDate(periodID);



            int planDay = (end.Date - PlanStartDate.Date).Days;
            List<DateTime> days = new List<DateTime>();

            // When the start date equals the pay date, only today is considered, and only if its
            // weekday is allowed.
            if (planDay == 0)
            {
                #region 无时间段
                DayOfWeek week = DateTime.Now.DayOfWeek;
                if (_rule.EnableWeekDays[(int)week] == '1')
                {
                    days.Add(DateTime.Now.Date);
                }
                #endregion
            }

            else
            {
                for (int i = 0; i < planDay; i++)
                {
                    DateTime plan = PlanStartDate.AddDays(i);
                    DayOfWeek week = plan.DayOfWeek;

                    if (_rule.EnableWeekDays[(int)week] == '1')
                    {
                        days.Add(plan);
                    }
                }
            }

            // At most one payback per date, so too few allowed dates throws.
            if (days.Count < _rule.PaybackTimes)
            {
                throw new Exception(string.Format("每天最多只能安排一笔还款,规则中设置还款次数:{0},实际还款天数剩余:{1},当前银行卡号：{2}", this._rule.PaybackTimes, days.Count, _card.CardNo));

            }

            int remove = days.Count - _rule.PaybackTimes;



            Random rdl = new Random();

            // Each pass removes a random entry; the remaining dates keep their chronological
            // order.
            for (int i = 0; i < remove; i++)
            {
                int pos = rdl.Next(0, days.Count);
                days.RemoveAt(pos);
            }



            return days;
        }

    }
}
