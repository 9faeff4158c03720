namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 显示格式
    /// </summary>
    public enum DataFormat
    {
        Money,
        Date
    }

    /// <summary>
    /// 行业扣率类别(Business.ClassicName)
    /// </summary>
    public enum BusinessType
    {
        标准类,
        优惠类,
        公益类
    }

    /// <summary>
    /// 计划类型(ConsumePlan.Type),即 ConsumePlan.PlanType 的中文名
    /// </summary>
    public enum DeviceType
    {
        归还 = (int)ConsumePlan.PlanType.Back,
        刷卡 = (int)ConsumePlan.PlanType.Consume
    }

    /// <summary>
    /// 计划处理状态(ConsumePlan.DealStatu)
    /// </summary>
    public enum DealStatu
    {
        交易计划中 = 0
    }

    /// <summary>
    /// 商户级别,按交易金额由小到大
    /// </summary>
    public enum MerchantLevelType
    {
        从众越高属性低生活百 = 1,
        从众越高属性低生活十五 = 2,
        从众越高属性低生活二百八 = 3,
        从众越高属性低生活千 = 4,
        从众越高属性低生活万 = 5
    }

    /// <summary>
    /// 交易类型(TradeRecord.TradeType),以名称存储
    /// </summary>
    public enum TradeType
    {
    }
}
