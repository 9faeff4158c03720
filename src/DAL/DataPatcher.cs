/*
 * Brings an existing SQLite database up to the current schema by running a fixed list of SQL
 * statements, each through Update, and Update ignores any error. Most steps are pairs: an "alter
 * table ... add column" followed by an "update ... where ... is null" that fills a default into
 * rows lacking a value. When the column or table already exists, the alter or create statement
 * fails and is ignored, while the backfill only touches rows that are still null, so those pairs
 * can run again on a database that already has them. The order matters because each column must
 * exist before its backfill runs.
 */
using System;
using Selvovio.DBUtility;
using Selvovio.DBUtility.SQLite;
using System.Data.SQLite;

namespace Selvovio.CCManage.BLL.DAL
{
    public class DataPatcher
    {
        /// <summary>
        /// Statements run top to bottom, and a failing one does not stop the ones after it.
        /// </summary>
        public static void DbUpdate()
        {
            Update("alter table PlanRule add column PlanToday text");
            Update("update PlanRule set planToday='false' where planToday is null");

            Update("alter table Customer add column Photo text;");
            Update("update customer set photo = '' where photo is null;");

            Update("alter table ConsumePlan add column SettleStatu real");
            Update("update ConsumePlan set SettleStatu=0 where SettleStatu is null");

            // Two statements separated by a semicolon are passed together as one command text,
            // giving null customer and credit card statuses the value 1.
            Update("update customer set status=1 where status is null;update creditcard set status=1 where status is null");

            Update("alter table PlanRule add column EnableTest text");
            Update("update PlanRule set EnableTest='false' where EnableTest is null");

            Update("alter table CardSettlement add column Mark text");
            Update("update CardSettlement set Mark='' where Mark is null");

            Update("alter table UserAccount add column SessionID text");
            Update("update UserAccount set SessionID='' where SessionID is null");

            Update("alter table CreditCard add column Remark text");
            Update("update CreditCard set Remark='' where Remark is null");

            Update("alter table Customer add column Remark text");
            Update("update customer set Remark ='' where Remark is null");

            ///更新行业
            Update("update Business set ClassicName ='公益类' where ClassicName ='封顶类'");
            Update("insert into Acquirers(ACID,ACName) Values('900','用友畅捷通软件有限公司')");

            //2013-7-12更新
            Update("alter table CreditCard add column Enable text");
            Update("update CreditCard set Enable ='True' where Enable is null");

            //2013-12-3
            Update("alter table CardSettlement add column OperationDate text");
            // OperationDate, added just above, gets no backfill, so older CardSettlement rows keep
            // null in it, while BillAmount is defaulted to 0 below.
            Update("alter table CardSettlement add column BillAmount real");
            Update("update CardSettlement set BillAmount = 0 where BillAmount is null");

            Update("alter table Customer add column PresaveFare real");
            Update("update Customer set PresaveFare = 0 where PresaveFare is null");
            Update("alter table Agent add column PresaveFare real");
            Update("update Agent set PresaveFare = 0 where PresaveFare is null");

            // On a database that already has these trade-record tables, the create statements fail
            // and are ignored.
            Update("Create table AgentTradeRecord(TradeAgentId Integer,OpDate Text,Amount Real,TradeType Text,CardNo Text,PeriodID Integer,Mark Text)");
            Update("Create table CustomerTradeRecord(TradeCustomerId Text,OpDate Text,Amount Real,TradeType Text,CardNo Text,PeriodID Integer,Mark Text)");
            //2014.4.20
            Update("alter table CardSettlement add column SettleType integer");
            Update("update CardSettlement set SettleType = 0 where SettleType is null");

            // Balance is added after the trade-record tables are created, so databases created by
            // either statement end up with the same column set.
            Update("alter table AgentTradeRecord add column Balance real");
            Update("update AgentTradeRecord set balance=0 where balance is null");
            Update("alter table CustomerTradeRecord add column Balance real");
            Update("update CustomerTradeRecord set balance=0 where balance is null");

            Update("alter table CreditCard add column Balance real");
            Update("update CreditCard set balance=0 where balance is null");

            Update("alter table Business add column ConsumeFareType text");
            Update("update Business set ConsumeFareType='' where ConsumeFareType is null");

            Update("alter table PlanRule add column FreeMode text");
            Update("update PlanRule set FreeMode='False' where FreeMode is null");
        }

        /// <summary>
        /// Executes one statement on a connection of its own, which the using block disposes
        /// afterwards. Any exception, whether from building the connection or from executing, is
        /// caught and discarded, so callers get no signal of which statements took effect.
        /// </summary>
        private static void Update(string sql)
        {
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection(DbContext.dbConnectionString))
                {
                    SQLiteHelper.ExecuteNonQuery(SQLiteHelper.CreateCommand(connection, sql));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
