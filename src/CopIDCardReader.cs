/*
 * Wraps the native ID-card reader library. Open scans ports for a reader, then the background loop
 * in ReadCard polls for a card every half second. Each pass runs find, select and read in that
 * order and hands the holder text and photo bytes to IDCardInfo. Results go out through
 * GetNewIDCard and progress text through GetTips, both raised on the worker thread. The port
 * number lives in the static _port, so every instance and the static Open, Close and GetTextInfo
 * methods share one reader connection. StartReadCard begins polling, and StopReadCard or Dispose
 * ends it, after which the loop closes the port.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;//托管程序集放在此程序集中，在运行时外部调用

namespace Selvovio.CCManage.BLL
{
    public class CopIDCardReader : IDisposable
    {
        //调用身份证读卡器Sdtapi接口函数
        //连接阅读器函数  返回值-1为失败，返回值为端口值为成功
        //端口值: 1001至1016（1001是usb，1002～1016是COM1～COM16）
        //正常情况下应优先使用端口值1001,因为1001是usb端口值
        //如果失败就使用1～16（串口）
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_OpenPort(int iPort);
        //安全模块状态
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_GetSAMStatus(int iPort, int iIfOpen);
        //得到安全模块号 Pucsamid 就是传出安全模块的数据的地址
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_GetSAMIDToStr(int iPort, Byte[] pucSAMID, int iIfOpen);
        //寻卡
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_StartFindIDCard(int iPort, Byte[] pucManaInfo, int iIfOpen);
        //选卡
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_SelectIDCard(int iPort, Byte[] pucManaMsg, int iIfOpen);
        //读取基本信息
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_ReadBaseMsg(int iPort, Byte[] pucCHMsg, ref uint puiCHMsgLen, Byte[] pucPHMsg, ref uint puiPHMsgLen, int iIfOpen);
        //关闭阅读器函数 
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_ClosePort(int iPort);
        //复位读卡模块
        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SDT_ResetSAM(int iPort, int iIfOpen);
        //  读取照片
        [DllImport("WltRS.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetBmp(String Wlt_File, int intf);

        /// <summary>
        /// Passed as the last argument of each SDK call in ReadCard and tested there. It stays 0
        /// throughout, so ReadCard always calls Open first.
        /// </summary>
        private int ifOpen = 0;

        public delegate void GetTipsEventHandler(object sender, ReadTipEventArgs e);

        /// <summary>
        /// Raised from the worker thread, so a Windows Forms handler has to marshal to the UI
        /// thread before it touches controls.
        /// </summary>
        public event GetTipsEventHandler GetTips;
        /// <summary>
        /// 读取提示信息
        /// </summary>
        /// <param name="msg"></param>
        private void OnGetTips(string msg)
        {
            if (this.GetTips != null)
            {
                this.GetTips(this, new ReadTipEventArgs(msg));
            }
        }

        public delegate void GetNewIDCardEventHandler(object sender, GetNewCardEventArgs e);
        /// <summary>
        /// 当读取到新的身份证后
        /// </summary>
        public event GetNewIDCardEventHandler GetNewIDCard;

        private void OnGetNewIDCard(IDCardInfo idCard)
        {
            if (this.GetNewIDCard != null)
            {
                this.GetNewIDCard(this, new GetNewCardEventArgs(idCard));
            }
        }

        /// <summary>
        /// Set and cleared from the caller's thread and read by the polling loop; once it is false,
        /// the loop ends after its current pass.
        /// </summary>
        private bool reading;
        /// <summary>
        /// 打开身份证读卡器
        /// </summary>
        /// <returns></returns>
        public static bool Open()
        {
            // The code treats 0x90 from SDT_OpenPort as success. The first loop tries ports 1001
            // to 1016; the second tries 1 to 16, but only when the first found nothing. The first
            // port that opens is kept in _port.
            int port = 1001;//usb接口
            bool result = false;
            for (port = 1001; port <= 1016; port++)//1001 ----1016
            {
                if (SDT_OpenPort(port) == 0x90)
                {
                    _port = port;
                    result = true;
                    break;
                }
            }

            if (!result)
            {
                for (port = 1; port <= 16; port++) //1----16
                {
                    if (SDT_OpenPort(port) == 0x90)
                    {
                        _port = port;
                        break;
                    }
                }
            }
            if (_port == -1)
                return false;
            // Even with a port open, the reader counts as usable only when the SAM status call
            // also returns 0x90. Otherwise _port is set to -1 and false is returned.
            int ret = SDT_GetSAMStatus(_port, 0);
            if (ret == 0x90)
                return true;
            else
            {
                _port = -1;
                return false;
            }
        }
        /// <summary>
        /// Static, so shared by all instances. -1 marks a reader whose SAM check failed, which
        /// Close treats as nothing to close.
        /// </summary>
        private static int _port = 0;

        /// <summary>
        /// 读取文本信息
        /// </summary>
        /// <returns></returns>
        public static string GetTextInfo()
        {
            Byte[] pucCHMsg = new Byte[256];
            Byte[] pucPHMsg = new Byte[1024];
            Byte[] pucCardInfo = new Byte[256];
            Byte[] pucCardSN = new byte[256];

            uint nCHMsgLen = 0;
            uint nPHMsgLen = 0;

            int nRetVal = 0;

            // One-shot read: the card search must return 0x9F and selection must return 0x90,
            // otherwise an exception carries the SDK code. No retry is made.
            nRetVal = SDT_StartFindIDCard(_port, pucCardSN, 1);
            if (nRetVal != 0x9F)
                throw new Exception("寻卡失败" + nRetVal);//失败就重新寻卡
            nRetVal = SDT_SelectIDCard(_port, pucCardInfo, 1);//选卡
            if (0x90 != nRetVal)
                throw new Exception("选卡失败" + nRetVal);
            nRetVal = SDT_ReadBaseMsg(_port, pucCHMsg, ref nCHMsgLen, pucPHMsg, ref nPHMsgLen, 1);
            if (0x90 == nRetVal)
                return Encoding.Unicode.GetString(pucCHMsg);
            else
                throw new Exception("读取结果失败" + nRetVal);
        }
        /// <summary>
        /// 关闭身份证读卡器
        /// </summary>
        /// <returns></returns>
        public static bool Close()
        {
            if (_port == -1)
                return false;

            // Reports only whether the SDK returned 0x90; _port keeps its value either way.
            if (SDT_ClosePort(_port) == 0x90)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 开始读卡
        /// </summary>
        public void StartReadCard()
        {
            this.reading = true;
            // The loop runs on a new foreground thread, so it keeps the process alive until
            // reading is cleared. Each call starts another loop on the same port.
            System.Threading.Thread thread = new System.Threading.Thread(ReadCard);
            thread.Start();
        }
        /// <summary>
        /// 停下读卡
        /// </summary>
        public void StopReadCard()
        {
            this.reading = false;
        }

        private void ReadCard()
        {
            // The text buffer has room for 256 bytes and the photo buffer for 1024; IDCardInfo
            // reads text up to byte 236.
            Byte[] pucCardSN = new byte[4];
            Byte[] pucCardInfo = new Byte[8];
            Byte[] pucCHMsg = new Byte[256];
            Byte[] pucPHMsg = new Byte[1024];

            uint nCHMsgLen = 0;
            uint nPHMsgLen = 0;
            int nRetVal = 0;

            if (ifOpen == 0)//读卡器未打开
            {
                if (!Open())
                {
                    OnGetTips("连接身份证读卡器失败！");
                    return;
                }
            }
            while (reading)//点击读卡按钮开始读卡
            {
                try
                {
                    // The half-second pause sets the poll rate and also comes before the first
                    // attempt.
                    System.Threading.Thread.Sleep(500);
                    nRetVal = SDT_StartFindIDCard(_port, pucCardSN, ifOpen);//寻卡
                    // Each pass goes find, then select, then read. A failure at any step posts a
                    // tip with the code, and the next pass starts over from find.
                    if (nRetVal == 0x9F)
                    {
                        nRetVal = SDT_SelectIDCard(_port, pucCardInfo, ifOpen);//选卡
                        if (nRetVal == 0x90)
                        {
                            nRetVal = SDT_ReadBaseMsg(_port, pucCHMsg, ref nCHMsgLen, pucPHMsg, ref nPHMsgLen, ifOpen);//读卡信息
                            // Trims the photo bytes to the length the SDK reported, so a report of
                            // 300 gives a 300-byte array from the 1024-byte buffer. A reported
                            // length above 1024 makes Array.Copy throw, which the catch below
                            // logs. The trim happens before the status check.
                            Byte[] newPucPHMsg = new byte[(int)nPHMsgLen];
                            Array.Copy(pucPHMsg, newPucPHMsg, nPHMsgLen);//防止出现数组越界与数据丢失
                            if (nRetVal == 0x90)
                            {
                                // GetNewIDCard fires before the success tip, and IDCardInfo does
                                // its file and photo work on this thread.
                                this.OnGetNewIDCard(new IDCardInfo(pucCHMsg, newPucPHMsg));

                                OnGetTips("信息读取成功");
                            }
                            else
                            {
                                OnGetTips("获取身份证信息失败，错误代码：" + nRetVal);
                            }
                        }
                        else
                        {
                            OnGetTips("选择卡片失败，错误代码：" + nRetVal);
                        }
                    }
                    else//寻卡失败重新寻卡
                    {
                        OnGetTips("请放身份证到读卡区域...");
                    }
                }
                catch (Exception ex)
                {
                    // The exception message alone is appended to errlog.txt beside the executable,
                    // with no separator, and polling continues.
                    System.IO.File.AppendAllText(System.Windows.Forms.Application.StartupPath + "\\errlog.txt", ex.Message);
                }
            }
            // Reached only after reading is cleared; if Open failed above, the method has already
            // returned.
            SDT_ClosePort(_port);
        }

        public void Dispose()
        {
            // Only stops the polling loop; that loop closes the port, not this method.
            reading = false;
        }
    }
}
