using System;
using Selvovio.DBUtility;
using Selvovio.DBUtility.SQLite;
using System.Data.SQLite;

namespace Selvovio.CCManage.BLL.DAL
{
    public class DataPatcher
    {
        public static void DbUpdate()
        {
            Update("alter table PlanRule add column PlanToday text");
            Update("update PlanRule set planToday='false' where planToday is null");

            string sql1 = "alter table Customer add column Photo text;";
            string sql2 = "update customer set photo = '' where photo is null;";
            Update(sql1);
            Update(sql2);

            string sql3 = "alter table ConsumePlan add column SettleStatu real";
            string sql5 = "update ConsumePlan set SettleStatu=0 where SettleStatu is null";
            Update(sql3);
            Update(sql5);

            Update("update customer set status=1 where status is null;update creditcard set status=1 where status is null");


            string sql7 = "alter table PlanRule add column EnableTest text";
            string sql8 = "update PlanRule set EnableTest='false' where EnableTest is null";
            Update(sql7);
            Update(sql8);

            string sql9 = "alter table CardSettlement add column Mark text";
            string sql10 = "update CardSettlement set Mark='' where Mark is null";
            Update(sql9);
            Update(sql10);

            string sql11 = "alter table UserAccount add column SessionID text";
            string sql12 = "update UserAccount set SessionID='' where SessionID is null";

            Update(sql11);
            Update(sql12);

            string sql13 = "alter table CreditCard add column Remark text";
            string sql14 = "update CreditCard set Remark='' where Remark is null";
            Update(sql13);
            Update(sql14);

            string sql15 = "alter table Customer add column Remark text";
            string sql16 = "update customer set Remark ='' where Remark is null";
            Update(sql15);
            Update(sql16);

            ///更新行业
            string sql17 = "update Business set ClassicName ='公益类' where ClassicName ='封顶类'";
            string sql18 = "insert into Acquirers(ACID,ACName) Values('900','用友畅捷通软件有限公司')";
            Update(sql17);
            Update(sql18);

            //2013-7-12更新
            string sql19 = "alter table CreditCard add column Enable text";
            string sql20 = "update CreditCard set Enable ='True' where Enable is null";

            Update(sql19);
            Update(sql20);

            //2013-12-3
            string sql21 = "alter table CardSettlement add column OperationDate text";
            string sql22 = "alter table CardSettlement add column BillAmount real";
            string sql23 = "update CardSettlement set BillAmount = 0 where BillAmount is null";

            Update(sql21);
            Update(sql22);
            Update(sql23);

            string sql24 = "alter table Customer add column PresaveFare real";
            string sql25 = "update Customer set PresaveFare = 0 where PresaveFare is null";
            string sql26 = "alter table Agent add column PresaveFare real";
            string sql27 = "update Agent set PresaveFare = 0 where PresaveFare is null";
            Update(sql24);
            Update(sql25);
            Update(sql26);
            Update(sql27);

            string sql28 = "Create table AgentTradeRecord(TradeAgentId Integer,OpDate Text,Amount Real,TradeType Text,CardNo Text,PeriodID Integer,Mark Text)";
            string sql29 = "Create table CustomerTradeRecord(TradeCustomerId Text,OpDate Text,Amount Real,TradeType Text,CardNo Text,PeriodID Integer,Mark Text)";
            Update(sql28);
            Update(sql29);
            //2014.4.20
            string sql30 = "alter table CardSettlement add column SettleType integer";
            string sql31 = "update CardSettlement set SettleType = 0 where SettleType is null";
            Update(sql30);
            Update(sql31);

            string sql321 = "alter table AgentTradeRecord add column Balance real";
            string sql32 = "update AgentTradeRecord set balance=0 where balance is null";
            string sql331 = "alter table CustomerTradeRecord add column Balance real";
            string sql33 = "update CustomerTradeRecord set balance=0 where balance is null";
            Update(sql321);
            Update(sql32);
            Update(sql331);
            Update(sql33);

            string sql34 = "alter table CreditCard add column Balance real";
            string sql35 = "update CreditCard set balance=0 where balance is null";
            Update(sql34);
            Update(sql35);

            string sql341 = "alter table Business add column ConsumeFareType text";
            string sql351 = "update Business set ConsumeFareType='' where ConsumeFareType is null";
            Update(sql341);
            Update(sql351);

            string sql346 = "alter table PlanRule add column FreeMode text";
            string sql355 = "update PlanRule set FreeMode='False' where FreeMode is null";
            Update(sql346);
            Update(sql355);
        }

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
