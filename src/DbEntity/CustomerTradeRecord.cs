/*
 * Customer-side trade record: adds the customer's string id to the card, period, amount and type
 * columns of TradeRecord.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 前台交易记录
    /// </summary>
    public class CustomerTradeRecord : TradeRecord
    {
        [ColumnQueryAble(true)]
        [DisplayName("交易用户编号")]
        public string TradeCustomerId { get; set; }
    }
}
