/*
 * Agent-side trade record: adds the agent's numeric id to the card, period, amount and type
 * columns of TradeRecord.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 后台交易记录
    /// </summary>
    public class AgentTradeRecord : TradeRecord
    {
        [ColumnQueryAble(true)]
        [DisplayName("交易代理编号")]
        public int TradeAgentId { get; set; }
    }
}
