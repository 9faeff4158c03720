/*
 * Integration tests that run against the SQLite database file behind the DbContext.Instance
 * singleton. The assembly fixture deletes that file once before any test runs, and parallel runs
 * are turned off, so all tests share one context and one database in turn. Each test makes its
 * keys with NewKey, so rows from other tests or earlier runs do not collide. The tests cover
 * creating and reloading the tables, the direct and staged write paths of DbTable, the joined
 * views from DbContext's static helpers, and the property order that Entity attributes give.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Selvovio.CCManage.BLL.DbEntity;
using Selvovio.DBUtility.SQLite;
using Xunit;

[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]
[assembly: AssemblyFixture(typeof(Selvovio.CCManage.BLL.Tests.FreshDatabase))]

namespace Selvovio.CCManage.BLL.Tests
{
    /// <summary>
    /// Each run starts from the bundled database: the copy in the data folder is removed before
    /// anything touches DbContext.
    /// </summary>
    public class FreshDatabase
    {
        /// <summary>
        /// Application.CommonAppDataPath ends in a version folder; removing ProductVersion points
        /// at the product folder instead. The first test asserts that the context has created the
        /// file here.
        /// </summary>
        public static readonly string DataFile = Application.CommonAppDataPath.Replace(Application.ProductVersion, string.Empty) + "/CCManage.db";

        public FreshDatabase()
        {
            // File.Delete does not throw when the file is absent, so the first run on a machine
            // also works.
            File.Delete(DataFile);
        }

        /// <summary>A key no other test uses.</summary>
        public static string NewKey(string prefix)
        {
            // Format N gives 32 hex digits with no hyphens. The first 10 are kept, so NewKey("C")
            // is an 11-character key such as C followed by 10 hex digits.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }
    }

    public class DataStoreTests
    {
        /// <summary>
        /// Read on every use, so all tests work with the one shared context.
        /// </summary>
        private static DbContext Context { get { return DbContext.Instance; } }

        [Fact]
        public void FirstTouchCopiesPatchesAndLoadsEveryTable()
        {
            var context = DbContext.Instance;

            // The fixture deleted the file, so its existence here shows that touching the context
            // recreated it.
            Assert.True(File.Exists(FreshDatabase.DataFile));
            Assert.Contains(context.Acquirers, a => a.ACID == "900");
            using (var conn = new SQLiteConnection(DbContext.dbConnectionString))
            {
                // The table list is read straight from sqlite_master, bypassing the context's own
                // tables.
                var tables = SQLiteHelper.ExecuteDataset(SQLiteHelper.CreateCommand(conn, "select name from sqlite_master where type='table'")).Tables[0];
                Assert.Contains(tables.Rows.Cast<System.Data.DataRow>(), r => (string)r[0] == "AgentTradeRecord");
            }
            context.PlanRule.AddToDatabase(new PlanRule { PlanName = FreshDatabase.NewKey("job1"), FreeMode = true });
            // A row entered outside the program, with NULL in its integer columns.
            string bare = FreshDatabase.NewKey("C");
            // The raw insert leaves every other column NULL. The last assertion expects such a row
            // to load with the same Status as a freshly built Customer.
            using (var conn = new SQLiteConnection(DbContext.dbConnectionString))
                SQLiteHelper.ExecuteNonQuery(SQLiteHelper.CreateCommand(conn, "insert into Customer (CID, Name) values (@id, '无代理')", new SQLiteParameter("@id", bare)));

            // Each Reload reads its table again and throws when the table does not load.
            var customers = context.Customer;
            context.ReloadAgent(); context.ReloadCreditCard(); context.ReloadCustomer(); context.ReloadBank();
            context.ReloadBusiness(); context.ReloadAcquirers(); context.ReloadMerchant(); context.ReloadPlanRule();
            context.ReloadPeriod(); context.ReloadPlan(); context.ReloadCashTrade(); context.ReloadSettlement();
            context.ReloadUserAccounts();
            // The reloads refill the same table object rather than replacing it, so references
            // taken before a reload, like those kept in other tests, stay usable.
            Assert.Same(customers, context.Customer);
            Assert.Contains(context.PlanRule, r => r.FreeMode);
            Assert.Equal(new Customer().Status, context.Customer.Single(c => c.CID == bare).Status);
        }

        [Fact]
        public void AddUpdateAndRemoveKeepTableAndDatabaseInStep()
        {
            var table = Context.Customer;
            var changed = new List<object>();
            // The handler records every item the event reports. After one add, one update and one
            // remove it expects three entries, while the failed duplicate add records nothing.
            DbTable<Customer>.EntityChangedEventHandler handler = (s, e) => changed.Add(e.AddItem);
            table.EntityAdded += handler;
            try
            {
                var customer = new Customer { CID = FreshDatabase.NewKey("C"), Name = "张三", Status = 1 };
                table.AddToDatabase(customer);
                Assert.Same(customer, changed.Single());
                Context.ReloadCustomer();
                var stored = table.Single(c => c.CID == customer.CID);
                Assert.Equal("张三", stored.Name);

                int count = table.Count;
                // A second row with the same CID throws a plain Exception whose message ends in
                // 重复, and the in-memory count stays the same.
                var ex = Assert.Throws<Exception>(() => table.AddToDatabase(new Customer { CID = customer.CID, Name = "重名" }));
                Assert.EndsWith("重复", ex.Message);
                Assert.Equal(count, table.Count);

                // The single quote must survive the update and the reload unchanged.
                stored.Name = "O'Brien";
                table.Update(stored);
                Context.ReloadCustomer();
                stored = table.Single(c => c.CID == customer.CID);
                Assert.Equal("O'Brien", stored.Name);

                table.RemoveFromDatabase(stored);
                // Removal takes the object out of the in-memory table at once; the reload then
                // shows the row is gone from the database too.
                Assert.DoesNotContain(stored, table);
                Context.ReloadCustomer();
                Assert.DoesNotContain(table, c => c.CID == customer.CID);
                Assert.Equal(3, changed.Count);
            }
            finally
            {
                // The table is shared by all tests, so the handler is removed even when an
                // assertion fails.
                table.EntityAdded -= handler;
            }
        }

        [Fact]
        public void StagedRowsAreSavedInOnePass()
        {
            var table = Context.Bank;
            var kept = new Bank { BName = FreshDatabase.NewKey("B") };
            var takenBack = new Bank { BName = FreshDatabase.NewKey("B") };
            var alsoKept = new Bank { BName = FreshDatabase.NewKey("B") };
            table.AddToCache(kept);
            table.AddToCache(takenBack);
            table.AddToCache(alsoKept);
            table.RemoveCacheItem(takenBack);
            // Staged rows stay in AddEntities in the order they were added, and an item taken back
            // leaves both the staged list and the table.
            Assert.Equal(new[] { kept, alsoKept }, table.AddEntities);
            Assert.DoesNotContain(takenBack, table);

            int finished = 0;
            EventHandler handler = (s, e) => finished++;
            table.SaveFinished += handler;
            table.SaveChanges();
            table.SaveFinished -= handler;
            // One SaveChanges raises SaveFinished exactly once and empties the staged list.
            Assert.Equal(1, finished);
            Assert.Empty(table.AddEntities);

            var cleared = new Bank { BName = FreshDatabase.NewKey("B") };
            table.AddToCache(cleared);
            // Cleared rows are not written by the following SaveChanges; the name checks at the
            // end confirm it.
            table.ClearCache();
            table.SaveChanges();

            // An insert that fails part way leaves staged only the rows not yet inserted, so a retry
            // inserts each row once.
            var customers = Context.Customer;
            var taken = new Customer { CID = FreshDatabase.NewKey("C"), Name = "先存" };
            customers.AddToDatabase(taken);
            var first = new Customer { CID = FreshDatabase.NewKey("C"), Name = "甲" };
            var clash = new Customer { CID = taken.CID, Name = "乙" };
            customers.AddToCache(first);
            customers.AddToCache(clash);
            // Rows are inserted in order: first is inserted, clash fails on its duplicate CID, and
            // only clash stays staged.
            Assert.Throws<SQLiteException>(() => customers.SaveChanges());
            Assert.Equal(new[] { clash }, customers.AddEntities);
            clash.CID = FreshDatabase.NewKey("C");
            // The retry inserts only the remaining row, so first is not inserted twice.
            customers.SaveChanges();
            Context.ReloadCustomer();
            Assert.Equal(new[] { "先存", "甲", "乙" }, new[] { taken, first, clash }.Select(c => customers.Single(x => x.CID == c.CID).Name));

            // DbTable supports collection initializers; AddRangeToDataBase writes both banks.
            var range = new DbTable<Bank> { new Bank { BName = FreshDatabase.NewKey("B") }, new Bank { BName = FreshDatabase.NewKey("B") } };
            table.AddRangeToDataBase(range);
            // Parse gives a DbTable of IEntity holding the same banks in the same order.
            DbTable<IEntity> parsed = DbTable<Bank>.Parse(range);
            Assert.Equal(range.Cast<IEntity>(), parsed);

            Context.ReloadBank();
            var names = table.Select(b => b.BName).ToList();
            Assert.Contains(kept.BName, names);
            Assert.Contains(alsoKept.BName, names);
            Assert.DoesNotContain(takenBack.BName, names);
            Assert.DoesNotContain(cleared.BName, names);
            Assert.All(range, b => Assert.Contains(b.BName, names));
        }

        [Fact]
        public void JoinedViewsFillNamesAndCounts()
        {
            var bank = new Bank { BName = FreshDatabase.NewKey("B") };
            Context.Bank.AddToDatabase(bank);
            Context.ReloadBank();
            bank = Context.Bank.Single(b => b.BName == bank.BName);
            var customer = new Customer { CID = FreshDatabase.NewKey("C"), Name = "王五", Status = 1 };
            Context.Customer.AddToDatabase(customer);
            string normalNo = FreshDatabase.NewKey("N"), stoppedNo = FreshDatabase.NewKey("S");
            // The two cards differ only in Status, 1 against 0; GetNormalCreditCard is expected to
            // return only the Status 1 card.
            Context.CreditCard.AddToDatabase(new CreditCard { CardNo = normalNo, CustomerID = customer.CID, BankID = bank.BID, Status = 1, NoUsedate = "2099-01-01" });
            Context.CreditCard.AddToDatabase(new CreditCard { CardNo = stoppedNo, CustomerID = customer.CID, BankID = bank.BID, Status = 0, NoUsedate = "2099-01-01" });
            Context.ReloadCreditCard();
            // After the reload, CCName holds the customer's Name.
            Assert.Equal("王五", Context.CreditCard.Single(c => c.CardNo == normalNo).CCName);

            var normal = DbContext.GetNormalCreditCard(Context).Where(c => c.CustomerID == customer.CID).ToList();
            Assert.Equal(normalNo, normal.Single().CardNo);
            Assert.Equal(bank.BName, normal[0].BankName);
            Assert.Equal("王五", normal[0].CCName);

            string mcc = FreshDatabase.NewKey("M");
            // Two businesses share one MccID. Only the first gets merchants, so the view is
            // expected to list a business even when it has none.
            Context.Business.AddToDatabase(new Business { MccID = mcc, BUName = "餐饮", ClassicName = "公益类", Rate = 0.5f });
            Context.Business.AddToDatabase(new Business { MccID = mcc, BUName = "空", ClassicName = "标准类", Rate = 0.5f });
            Context.ReloadBusiness();
            var used = Context.Business.Single(b => b.MccID == mcc && b.BUName == "餐饮");
            var merchants = new[] { true, true, false }.Select(enable => new Merchant { MName = FreshDatabase.NewKey("M"), BusinessID = used.BUID, AcquirerID = "900", Enable = enable, ConsumeLimit = 50000 }).ToList();
            merchants.ForEach(Context.Merchant.AddToDatabase);
            Context.ReloadMerchant();

            var counts = DbContext.GetBusiness(Context).Where(b => b.MccID == mcc).ToDictionary(b => b.BUName);
            // Worked numbers: three merchants, two enabled and one disabled, give PosCount 3,
            // EnableCount 2 and DisableCount 1.
            Assert.Equal(new[] { 3, 2, 1 }, new[] { counts["餐饮"].PosCount, counts["餐饮"].EnableCount, counts["餐饮"].DisableCount });
            Assert.Equal(new[] { 0, 0, 0 }, new[] { counts["空"].PosCount, counts["空"].EnableCount, counts["空"].DisableCount });

            var merchant = DbContext.GetMerchant(Context).Single(m => m.MName == merchants[0].MName);
            // The name stored for acquirer 900 in the bundled data.
            Assert.Equal("用友畅捷通软件有限公司", merchant.Acquirers);
            Assert.Equal("餐饮", merchant.BusinessName);
            Assert.Equal("公益类", merchant.BusinessTypeName);

            var period = new Period { PName = FreshDatabase.NewKey("P"), Month = "2026-12" };
            Context.Period.AddToDatabase(period);
            Context.ReloadPeriod();
            period = Context.Period.Single(p => p.PName == period.PName);
            Context.ConsumePlan.AddToDatabase(new ConsumePlan { CreditCardNO = normalNo, PeriodID = period.PID, Amount = 100, PlanDealDate = "2026-12-20" });
            Context.ReloadPlan();
            var viewed = DbContext.GetConsumePlan(Context).Single(p => p.CreditCardNO == normalNo);
            Assert.Equal(new[] { "2026-12", period.PName }, new[] { viewed.PeriodMonth, viewed.PeriodName });

            var agent = new Agent { Name = FreshDatabase.NewKey("A") };
            Context.Agent.AddToDatabase(agent);
            Context.ReloadAgent();
            agent = Context.Agent.Single(a => a.Name == agent.Name);
            Assert.Contains(agent, DbContext.GetAgentInfo(Context));
            var merchantID = Context.Merchant.Single(m => m.MName == merchants[0].MName).MID;
            Context.CashTrade.AddToDatabase(new CashTrade { CardNo = normalNo, MerchantID = merchantID, AgentID = agent.AID, BankID = bank.BID, TradeTime = "2026-12-01" });
            // IDs of -1 match no row; the view is then expected to give empty strings for the
            // names, not null.
            Context.CashTrade.AddToDatabase(new CashTrade { CardNo = stoppedNo, MerchantID = -1, AgentID = -1, BankID = -1, TradeTime = "2026-12-01" });
            Context.ReloadCashTrade();
            var trades = DbContext.GetCashTrade(Context).Where(t => t.CardNo == normalNo || t.CardNo == stoppedNo).ToDictionary(t => t.CardNo);
            Assert.Equal(new[] { merchants[0].MName, agent.Name, bank.BName }, new[] { trades[normalNo].MerchantName, trades[normalNo].AgentName, trades[normalNo].BankName });
            Assert.Equal(new[] { "", "", "" }, new[] { trades[stoppedNo].MerchantName, trades[stoppedNo].AgentName, trades[stoppedNo].BankName });

            // Enabled merchants of a real type stay out of the planning tests.
            Context.Merchant.Where(m => merchants.Any(x => x.MName == m.MName)).ToList().ForEach(Context.Merchant.RemoveFromDatabase);
        }

        [Fact]
        public void PropertyListsFollowDisplayIndex()
        {
            var card = new CreditCard();
            // The first six queryable properties appear in DisplayIndex order.
            Assert.Equal(new[] { "CustomerID", "CCName", "CardNo", "NoUsedate", "LoanLimit", "PayBack" }, card.GetProperties(false).Take(6).Select(p => p.Name));
            // Valid and BankName are left out of the queryable list, while the full list still has
            // Valid.
            Assert.DoesNotContain(card.GetProperties(false), p => p.Name == "Valid" || p.Name == "BankName");
            Assert.Contains(card.GetProperties(true), p => p.Name == "Valid");
            // CCID is the only primary key and is dropped from the non-identity list, which is the
            // column list for inserts and updates.
            Assert.Equal(new[] { "CCID" }, card.GetPrimaryKeyProperties().Select(p => p.Name));
            Assert.DoesNotContain(card.GetNoIdentityProperties(), p => p.Name == "CCID");
            Assert.Equal(new[] { "用户编号", "客户姓名", "所属银行", "银行卡号" }, card.GetExportAbleProperties().Take(4)
                .Select(p => ((System.ComponentModel.DisplayNameAttribute)p.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false)[0]).DisplayName));

            var settlement = new CardSettlement();
            // The composite key comes back in display order, CreditCardNo before PeriodID.
            Assert.Equal(new[] { "CreditCardNo", "PeriodID" }, settlement.GetPrimaryKeyProperties().Select(p => p.Name));
            Assert.Equal(new[] { "CreditCardNo", "PeriodID", "BeginDate", "EndDate", "TotalPayback", "TotalConsume", "AgentFee" }, settlement.GetProperties(false).Take(7).Select(p => p.Name));
            // OperationDate sorts after every other queryable property.
            Assert.Equal("OperationDate", settlement.GetProperties(false).Last().Name);
        }
    }
}
