/*
 * Holds one card holder's details and photo. The details are decoded from the reader's
 * fixed-layout UTF-16 text buffer. The photo bytes are written to a .wlt file under Photos, turned
 * into a .bmp by GetBmp and loaded back as an Image.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Data;

namespace Selvovio.CCManage.BLL
{
    /// <summary>
    /// 身份证读卡器读出来的身份列表
    /// </summary>
    public class IDCardInfo
    {
        public IDCardInfo()
        {
           
        }

        /// <summary>
        /// Each field is a fixed byte range decoded as UTF-16, at two bytes per character: name
        /// 0–29 (15 chars), sex 30–31 (1), nation 32–35 (2), birthday 36–51 (8), address 52–121
        /// (35), ID number 122–157 (18), issuing office 158–187 (15) and validity 188–235 (24).
        /// Trim drops the padding spaces. Any exception is logged, and every property not yet set,
        /// including Photo, stays null.
        /// </summary>
        public IDCardInfo(byte[] pucCHMsg, byte[] pucPHMsg)
        {
            try
            {
                Name = Encoding.Unicode.GetString(pucCHMsg, 0, 30).Trim();

                Sex = Encoding.Unicode.GetString(pucCHMsg, 30, 2).Trim();
                Nation = Encoding.Unicode.GetString(pucCHMsg, 32, 4).Trim();
                Brithday = Encoding.Unicode.GetString(pucCHMsg, 36, 16).Trim();
                Address = Encoding.Unicode.GetString(pucCHMsg, 52, 70).Trim();

                IDCardNo = Encoding.Unicode.GetString(pucCHMsg, 122, 36).Trim();
                PublishOrg = Encoding.Unicode.GetString(pucCHMsg, 158, 30).Trim();

                Validate = Encoding.Unicode.GetString(pucCHMsg, 188, 48).Trim();
                //照片路径
                string photoPath = string.Format(Application.StartupPath + "/Photos/{0}.bmp", IDCardNo + "_" + Name);
                // Deleting the old .bmp means the file opened below can only come from this read's
                // GetBmp call. If GetBmp produces none, the open throws and the error is logged.
                if (File.Exists(photoPath))//删除原有的文件
                {
                    File.Delete(photoPath);
                }
                // FileMode.Create replaces any earlier .wlt, so it holds this read's photo alone.
                FileStream fs = new FileStream(string.Format(Application.StartupPath + "/Photos/{0}.wlt", IDCardNo + "_" + Name), FileMode.Create);
                fs.Write(pucPHMsg, 0, pucPHMsg.Length);
                fs.Close();

                CopIDCardReader.GetBmp(string.Format(Application.StartupPath + "/Photos/{0}.wlt", IDCardNo + "_" + Name), 2);
                // The photo is copied out of the file, which is closed even when decoding fails.
                using (FileStream fs2 = new FileStream(photoPath, FileMode.Open))
                using (Image image = Image.FromStream(fs2))
                    this.Photo = new Bitmap(image);
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(Application.StartupPath + "\\errlog.txt", ex.Message+ex.StackTrace);
            }
        }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        ///<summary>
        ///身份证号
        ///</summary>
        public string IDCardNo
        {
            get;
            set;
        }

        /// <summary>
        /// 生日
        /// </summary>
        public string Brithday
        {
            get;
            set;
        }

        /// <summary>
        /// 民族
        /// </summary>
        public string Nation
        {
            get;
            set;
        }

        /// <summary>
        /// 性别
        /// </summary>
        public string Sex
        {
            get;
            set;
        }

        /// <summary>
        /// 住址
        /// </summary>
        public string Address
        {
            get;
            set;
        }
        /// <summary>
        /// 有效期限
        /// </summary>
        public string Validate
        {
            get;
            set;
        }

        /// <summary>
        /// 签发机关
        /// </summary>
        public string PublishOrg
        {
            get;
            set;
        }

        /// <summary>
        /// 图片
        /// </summary>
        public Image Photo
        {
            get;
            set;
        }
    }
}
