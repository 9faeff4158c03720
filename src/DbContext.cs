/*
 * Copies a bundled SQLite database into a shared data folder when none is there yet, runs a schema
 * update, then reads every table into in-memory lists held by one shared instance. Rows are mapped
 * onto entity objects by reflection, matching column names to property names. Screens reach the
 * lists through the properties, call a Reload method after changing a table, and use the static
 * query helpers to join several lists into new enriched objects for display. The query helpers run
 * against whatever the lists hold when they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvovio.CCManage.BLL.DbEntity;
using System.Reflection;
using System.IO;
using Selvovio.CCManage.BLL.DAL;
using System.Windows.Forms;

namespace Selvovio.CCManage.BLL
{
    using System.Data.SQLite;
    using System.Data;
    using System.Security.Cryptography;
    using Selvovio.DBUtility.SQLite;
    public class DbContext
    {
        /// <summary>
        /// 数据目录可调整
        /// </summary>
        public static string dbSavePath = Application.CommonAppDataPath.Replace(Application.ProductVersion, string.Empty);
        /// <summary>
        /// 默认连接数据库路径
        /// </summary>
        public static string dbConnectionString = string.Format("Data Source={0}\\CCManage.db;Version=3;", dbSavePath);
        /// <summary>
        /// 默认数据表
        /// </summary>
        private DbTable<Agent> _agents;
        private DbTable<CreditCard> _cards;
        private DbTable<Customer> _customers;
        private DbTable<Bank> _banks;
        private DbTable<Business> _business;
        private DbTable<Acquirers> _acquirers;
        private DbTable<Merchant> _merchants;
        private DbTable<PlanRule> _planRules;
        private DbTable<Period> _periods;
        private DbTable<UserAccount> _userAccounts;
        /// <summary>
        /// The only table with a public setter, through ConsumePlan. ReloadPlan refills whichever
        /// table object is stored here at that moment.
        /// </summary>
        private DbTable<ConsumePlan> _plan;
        private DbTable<CashTrade> _cashTrade;
        private DbTable<CardSettlement> _cardSettlement;
        private DbTable<CustomerTradeRecord> _customerTradeRecord;
        private DbTable<AgentTradeRecord> _agentTradeRecord;
        
        #region Properties
        public DbTable<Period> Period 
        {
            get
            {
                return _periods;
            }
        }
        public DbTable<CashTrade> CashTrade
        {
            get
            {
                return _cashTrade;
            }
        }
        /// <summary>
        /// Assigning a new table here replaces the list that other code reads and that ReloadPlan
        /// refills.
        /// </summary>
        public DbTable<ConsumePlan> ConsumePlan
        {
            get { return _plan; }
            set { _plan = value; }
        }
        public DbTable<CardSettlement> CardSettlement
        {
            get { return _cardSettlement; }
        }
        public DbTable<Merchant>  Merchant {
            get { return _merchants; }
        }
        public DbTable<Agent> Agent
        {
            get { return _agents; }
        }

        public DbTable<CreditCard> CreditCard {
            get
            {
                return _cards;
            }
        }
        public DbTable<Customer> Customer
        {
            get
            {
                return _customers;
            }
        }
        public DbTable<Bank> Bank {
            get
            {
                return _banks;
            }
        }
        public DbTable<Business> Business {
            get
            {
                return _business;
            }
        }
        public DbTable<PlanRule> PlanRule
        {
            get { return _planRules; }
        }
        public DbTable<Acquirers> Acquirers {
            get
            {
                return _acquirers;
            }
        }
        public DbTable<UserAccount> UserAccounts {
            get {
                return _userAccounts;
            }
        }
        public DbTable<CustomerTradeRecord> CustomerTradeRecord
        {
            get { return _customerTradeRecord; }
        }

        public DbTable<AgentTradeRecord> AgentTradeRecord
        {
            get { return _agentTradeRecord; }
        }
        #endregion


        /// <summary>
        /// Declared after both static path fields, so the constructor sees them already set.
        /// Touching DbContext for the first time runs the file copy, the update and the full load.
        /// Any exception that escapes the constructor surfaces as a type initialisation failure.
        /// </summary>
        public static DbContext Instance = new DbContext();
        protected DbContext() {
            // Copies only when the file is missing, so an existing database is never overwritten.
            // File.Copy throws if the bundled CCManage.db is not in the startup folder. That
            // exception is not caught here.
            if (!File.Exists(dbSavePath + @"\CCManage.db"))
            {
                File.Copy(Application.StartupPath + @"\CCManage.db", dbSavePath + @"\CCManage.db");
            }
            try
            {
                // Runs before any table is read, so the loads see the updated schema. A failure is
                // only shown to the user, and loading continues against the unpatched database.
                DataPatcher.DbUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            InitializeData();      
        }
        /// <summary>
        /// Constructs every table before filling any of them. If one CreateData call throws, the
        /// tables after it stay empty instead of null, and the exception message is appended to
        /// errlog.txt in the startup folder and shown to the user.
        /// </summary>
        private void InitializeData()
        {
            try
            {
                _agents = new DbTable<Agent>();
                _cards = new DbTable<CreditCard>();
                _customers = new DbTable<Customer>();
                _banks = new DbTable<Bank>();
                _business = new DbTable<Business>();
                _acquirers = new DbTable<Acquirers>();
                _merchants = new DbTable<Merchant>();
                _planRules = new DbTable<PlanRule>();
                _periods = new DbTable<Period>();
                _plan = new DbTable<ConsumePlan>();
                _cashTrade = new DbTable<CashTrade>();
                _cardSettlement = new DbTable<CardSettlement>();
                _userAccounts = new DbTable<UserAccount>();
                _agentTradeRecord = new DbTable<AgentTradeRecord>();
                _customerTradeRecord = new DbTable<CustomerTradeRecord>();

                // No joins happen during loading, so the order of these calls does not matter.
                CreateData<Agent>(_agents);
                CreateData<CreditCard>(_cards);
                CreateData<Customer>(_customers);
                CreateData<Acquirers>(_acquirers);
                CreateData<Bank>(_banks);
                CreateData<Business>(_business);
                CreateData<Merchant>(_merchants);
                CreateData<PlanRule>(_planRules);
                CreateData<Period>(_periods);
                CreateData<ConsumePlan>(_plan);
                CreateData<CashTrade>(_cashTrade);
                CreateData<CardSettlement>(_cardSettlement);
                CreateData<UserAccount>(_userAccounts);
                CreateData<CustomerTradeRecord>(_customerTradeRecord);
                CreateData<AgentTradeRecord>(_agentTradeRecord);
            }
            catch (Exception ex)
            {
                File.AppendAllText(Application.StartupPath + @"\errlog.txt", DateTime.Now.ToString() + ":" + ex.Message);
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Each Reload method clears one table and reads it again from the database. The DbTable
        /// object stays the same, so code that already holds a reference to it sees the new rows.
        /// </summary>
        public void ReloadSettlement() {
            CreateData<CardSettlement>(_cardSettlement);
        }
        public void ReloadPeriod()
        {
            CreateData<Period>(_periods);
        }
        public void ReloadCashTrade()
        {
            CreateData<CashTrade>(_cashTrade);
        }
        public void ReloadBusiness()
        {
            CreateData<Business>(_business);
        }
        public void ReloadPlan()
        {
            CreateData(_plan);
        }
        public void ReloadPlanRule()
        {
            CreateData<PlanRule>(_planRules);
        }
        public void ReloadAgent()
        {
            CreateData<Agent>(_agents);
        }
        public void ReloadCreditCard() {
            CreateData<CreditCard>(_cards);
        }
        
        public void ReloadCustomer() {
            CreateData<Customer>(_customers);
        }
        public void ReloadBank()
        {
            CreateData<Bank>(_banks);
        }
        public void ReloadMerchant()
        {
            CreateData<Merchant>(_merchants);
        }   
        public void ReloadAcquirers() {
            CreateData<Acquirers>(_acquirers);
        }
        public void ReloadUserAccounts()
        {
            CreateData<UserAccount>(_userAccounts);
        }
        /// <summary>
        /// Builds a SELECT from a blank instance of T and reads the result into a DataTable. For
        /// each row it creates a new T and copies every column into the public property with
        /// exactly the same name; GetProperty matches names case-sensitively. T must implement
        /// IEntity and have a parameterless constructor that CreateInstance can call.
        /// </summary>
        private void CreateData<T>(IList<T> collection)
        {
            try
            {
                // The list is cleared before the query runs. If reading fails, the table is left
                // empty or only partly filled.
                collection.Clear();
                Type type = typeof(T);
                using (SQLiteConnection conn = new SQLiteConnection(DbContext.dbConnectionString))
                {
                    // The instance is used only to generate the SQL text. The cast to IEntity
                    // throws for a T that does not implement it.
                    string sql = SQLGenerator.Query((IEntity)type.Assembly.CreateInstance(type.FullName, true));
                    DataTable dt = SQLiteHelper.ExecuteDataset(SQLiteHelper.CreateCommand(conn, sql)).Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        var entity = (T)type.Assembly.CreateInstance(type.FullName, true);
                        foreach (DataColumn dc in dt.Columns)
                        {
                            // Every column in the result must have a matching property. A column
                            // without one makes pi null, and the next line throws.
                            PropertyInfo pi = type.GetProperty(dc.ColumnName);
                            var val = dr[dc];
                            // A NULL leaves a value-type property (number, enum, bool) as a new
                            // entity has it; a NULL text column still becomes "".
                            if (val is DBNull && pi.PropertyType.IsValueType)
                                continue;
                            if (pi.PropertyType.IsEnum)
                            {
                                // Parses the text form of the stored value. A stored "2" gives the
                                // enum member whose value is 2, and a stored member name gives
                                // that member.
                                object eval = Enum.Parse(pi.PropertyType, val.ToString());
                                pi.SetValue(entity, eval, null);
                            }
                            else
                            {                                
                                // Converts the raw column value to the property's type. For
                                // example, a SQLite integer read as Int64 becomes an Int32 when
                                // the property is int.
                                pi.SetValue(entity, Convert.ChangeType(dr[dc], pi.PropertyType), null);
                            }                                                       
                        }
                        collection.Add(entity);
                    }
                }


                
            }
            catch (Exception ex)
            {
                // Passes the exception to the caller. During start-up, InitializeData catches it
                // and writes it to the log.
                throw ex;
            }
            
        }



        /// <summary>
        /// 获取代理商信息
        /// </summary>
        public static IEnumerable<Agent> GetAgentInfo(DbContext  context)
        {
            // Returns the live table itself, not a copy.
            return context.Agent;
        }

        /// <summary>
        /// 获取可用信用卡
        /// </summary>
        public static IEnumerable<CreditCard> GetNormalCreditCard(DbContext context)
        {
            // The query is deferred, so it reads the tables as they are each time it is
            // enumerated. The inner joins drop cards whose customer or bank is missing, and only
            // cards with Status 1 are kept. Each result is a new CreditCard with BankName and
            // CCName filled in from the joined rows, so editing a result does not change the
            // stored card.
            return from card in context.CreditCard
                   join cust in context.Customer on card.CustomerID equals cust.CID
                   join b in context.Bank on card.BankID equals b.BID
                   where card.Status == 1
                   select new CreditCard
                   {
                       CCID = card.CCID,
                       CardNo = card.CardNo,
                       LoanLimit = card.LoanLimit,
                       MinPayBackLimit = card.MinPayBackLimit,
                       NoUsedate = card.NoUsedate,
                       PayBack = card.PayBack,
                       Status = card.Status,
                       BankID = card.BankID,
                       BankName = b.BName,
                       CustomerID = card.CustomerID,
                       CCName = cust.Name,
                       Description = card.Description,
                       PayDate = card.PayDate,
                       Remark = card.Remark,
                       BillDate = card.BillDate,
                       Enable = card.Enable,
                       Balance = card.Balance,
                       AlreadyPayback = card.AlreadyPayback,
                       NotPlan = card.NotPlan
                   };
        }

        /// <summary>
        /// Counts merchants per business three ways: all merchants, enabled ones and disabled ones.
        /// For example, a business with two enabled merchants and one disabled merchant gets
        /// PosCount 3, EnableCount 2 and DisableCount 1.
        /// </summary>
        public static IEnumerable<Business> GetBusiness(DbContext context)
        {
            var mCount = from merchant in context.Merchant
                         group merchant by merchant.BusinessID into g
                         select new { businessID = g.Key, count = g.Count() };
            // Grouping on the pair of business ID and Enable, then keeping only the true key,
            // gives at most one count per business. The same holds for the disabled counts below.
            var eCount = from merchant in context.Merchant
                         group merchant by new { id = merchant.BusinessID, enable = merchant.Enable } into g
                         where g.Key.enable == true
                         select new { businessID = g.Key.id, count = g.Count() };
            var dCount = from merchant in context.Merchant
                         group merchant by new { id = merchant.BusinessID, enable = merchant.Enable } into g
                         where g.Key.enable == false
                         select new { businessID = g.Key.id, count = g.Count() };
            // Each DefaultIfEmpty makes this a left join, so businesses with no merchants are
            // still listed. For those, the null match turns into a count of 0.
            return from business in context.Business
                   join newCount in mCount on business.BUID equals newCount.businessID
                   into cm
                   from newM in cm.DefaultIfEmpty()
                   join newECount in eCount on business.BUID equals newECount.businessID
                   into ct
                   from newE in ct.DefaultIfEmpty()
                   join newDCount in dCount on business.BUID equals newDCount.businessID
                   into cw
                   from newD in cw.DefaultIfEmpty()
                   select new Business
                   {
                       BUID = business.BUID,
                       Description = business.Description,
                       Rate = business.Rate,
                       BUName = business.BUName,
                       MccID = business.MccID,
                       PosCount = newM == null ? 0 : newM.count,
                       ClassicName = business.ClassicName,
                       EnableCount = newE == null ? 0 : newE.count,
                       DisableCount = newD == null ? 0 : newD.count,
                       MaxFee = business.MaxFee,
                       ConsumeFareType=business.ConsumeFareType,
                       EnableMax=business.EnableMax
                   };
        }

        /// <summary>
        /// The inner joins omit merchants whose business or acquirer is missing. AcquirerID and
        /// BusinessID come from the joined rows, which equal the merchant's own keys. The acquirer
        /// name, business name and business type name are added for display.
        /// </summary>
        public static IEnumerable<Merchant> GetMerchant(DbContext context)
        {
            return from merchant in context.Merchant
                   join business in context.Business on merchant.BusinessID equals business.BUID
                   join acquirer in context.Acquirers on merchant.AcquirerID equals acquirer.ACID
                   select new Merchant
                   {
                       AcquirerID = acquirer.ACID,
                       Acquirers = acquirer.ACName,
                       BusinessID = business.BUID,
                       BusinessName = business.BUName,
                       BusinessTypeName = business.ClassicName,
                       CardNo = merchant.CardNo,
                       BusinessRate = merchant.BusinessRate,
                       Enable = merchant.Enable,
                       Legal = merchant.Legal,
                       MID = merchant.MID,
                       ConsumeLimit = merchant.ConsumeLimit,
                       MName = merchant.MName,
                       Usedate = merchant.Usedate,
                       Description = merchant.Description,
                   };

        }

        /// <summary>
        /// 获取消费计划
        /// </summary>
        public static IEnumerable<ConsumePlan> GetConsumePlan(DbContext context)
        {
            // Plans whose period is missing are dropped. PeriodName and PeriodMonth come from the
            // joined period.
            return from plan in context.ConsumePlan
                   join period in context.Period on plan.PeriodID equals period.PID
                   select new ConsumePlan
                   {
                       PeriodName = period.PName,
                       PeriodID = plan.PeriodID,
                       Amount = plan.Amount,
                       RealAmount = plan.RealAmount,
                       CreditCardNO = plan.CreditCardNO,
                       DealStatu = plan.DealStatu,
                       Description = plan.Description,
                       PCID = plan.PCID,
                       MerchantID = plan.MerchantID,
                       PlanDealDate = plan.PlanDealDate,
                       Type = plan.Type,
                       PeriodMonth = period.Month
                   };
        }

        /// <summary>
        /// 获取提现记录
        /// </summary>
        public static IEnumerable<CashTrade> GetCashTrade(DbContext context)
        {
            // All three joins are left joins, so every cash record is kept. When the merchant,
            // agent or bank is missing, the matching name becomes an empty string while the stored
            // IDs are still copied.
            return from cash in context.CashTrade
                   join merchant in context.Merchant
                    on cash.MerchantID equals merchant.MID
                   into ca
                   from m in ca.DefaultIfEmpty()
                   join agent in context.Agent
                    on cash.AgentID equals agent.AID
                   into ct
                   from ag in ct.DefaultIfEmpty()
                   join bank in context.Bank
                    on cash.BankID equals bank.BID
                   into cw
                   from b in cw.DefaultIfEmpty()
                   select new CashTrade
                   {
                       BankID = cash.BankID,
                       AgentID = cash.AgentID,
                       MerchantID = cash.MerchantID,
                       AgentFee = cash.AgentFee,
                       AgentName = ag == null ? string.Empty : ag.Name,
                       BankFee = cash.BankFee,
                       BankName = b == null ? string.Empty : b.BName,
                       CardNo = cash.CardNo,
                       CDID = cash.CDID,
                       DrawAmount = cash.DrawAmount,
                       MerchantName = m == null ? string.Empty : m.MName,
                       TradeTime = cash.TradeTime,
                       TradeAmount = cash.TradeAmount,
                       UserName = cash.UserName
                   };
        }
    }
}
