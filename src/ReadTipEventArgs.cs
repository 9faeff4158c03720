/*
 * Carries one progress or error text from the card reader to GetTips handlers.
 */
using System;

namespace Selvovio.CCManage.BLL
{
    public class ReadTipEventArgs:EventArgs
    {
        public ReadTipEventArgs(string msg)
        {
            this.Message = msg;
        }

        public string Message
        {
            get;
            set;
        }
    }
}
