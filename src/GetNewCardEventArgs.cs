/*
 * Carries the IDCardInfo decoded by the reader to GetNewIDCard handlers.
 */
using System;

namespace Selvovio.CCManage.BLL
{
    /// <summary>
    /// 获取新卡的事件类型
    /// </summary>
   public class GetNewCardEventArgs:EventArgs
    {
       public GetNewCardEventArgs(IDCardInfo cardInfo)
       {
           this.CardInfo = cardInfo;
       }
       public IDCardInfo CardInfo
       {
           get;
           set;
       }
    }
}
