/*
 * Builds a string of uppercase initials for Chinese text. GetSpellCode walks the input one
 * character at a time and appends what GetCharSpellCode returns for each character. A character
 * that encodes to a single byte is returned uppercased. A two-byte character is turned into one
 * number and matched against fixed ranges to pick a letter, with "?" for anything outside them.
 */
using System;
using System.Text;

namespace Selvovio.CCManage.BLL
{
    /// <summary>
    /// 转换汉字拼音首字母
    /// </summary>
    public class SpellHelper
    {
        #region 获取汉字首拼音串
       
        /// <summary>
        /// Returns an empty string for empty input and throws NullReferenceException for null,
        /// because CnStr.Length is read first; otherwise each character adds its own entry, so "a"
        /// followed by one two-byte character gives "A" followed by that character's letter or "?".
        /// </summary>
        public static string GetSpellCode(string CnStr)
        {
            string strTemp = "";
            int iLen = CnStr.Length;
            int i = 0;
            for (i = 0; i <= iLen - 1; i++)
            {
                strTemp += GetCharSpellCode(CnStr.Substring(i, 1));
            }
            return strTemp;
        }

        #endregion

        #region 取单个字符的拼音声母(首拼)

        /// <summary>
        /// 取单个字符的拼音声母(首拼)
        /// </summary>
        /// <param name="CnChar">要转换的单个汉字</param>
        /// <returns></returns>
        private static string GetCharSpellCode(string CnChar)
        {
            long iCnChar;
            // Encoding.Default is the machine's ANSI code page, so whether a character gives one
            // or two bytes, and which two, depends on the system the program runs on.
            byte[] ZW = System.Text.Encoding.Default.GetBytes(CnChar);
            //如果是单字节字符，则直接返回
            if (ZW.Length == 1)
            {
                return CnChar.ToUpper();
            }
            else
            {
                int i1 = ZW[0];
                int i2 = ZW[1];
                // The two bytes form one number with the first byte high: bytes 180 and 160 give
                // 180 * 256 + 160 = 46240, which falls in the range that returns "C".
                iCnChar = i1 * 256 + i2;
            }

            // iCnChar match the constant
            if ((iCnChar >= 45217) && (iCnChar <= 45252))
            {
                // Ranges are tested lowest first and none overlap, so each value matches at most
                // one letter; no range returns I, U or V.
                return "A";
            }
            else if ((iCnChar >= 45253) && (iCnChar <= 45760))
            {
                return "B";
            }
            else if ((iCnChar >= 45761) && (iCnChar <= 46317))
            {
                return "C";
            }
            else if ((iCnChar >= 46318) && (iCnChar <= 46825))
            {
                return "D";
            }
            else if ((iCnChar >= 46826) && (iCnChar <= 47009))
            {
                return "E";
            }
            else if ((iCnChar >= 47010) && (iCnChar <= 47296))
            {
                return "F";
            }
            else if ((iCnChar >= 47297) && (iCnChar <= 47613))
            {
                return "G";
            }
            else if ((iCnChar >= 47614) && (iCnChar <= 48118))
            {
                return "H";
            }
            else if ((iCnChar >= 48119) && (iCnChar <= 49061))
            {
                return "J";
            }
            else if ((iCnChar >= 49062) && (iCnChar <= 49323))
            {
                return "K";
            }
            else if ((iCnChar >= 49324) && (iCnChar <= 49895))
            {
                return "L";
            }
            else if ((iCnChar >= 49896) && (iCnChar <= 50370))
            {
                return "M";
            }
            else if ((iCnChar >= 50371) && (iCnChar <= 50613))
            {
                return "N";
            }
            else if ((iCnChar >= 50614) && (iCnChar <= 50621))
            {
                return "O";
            }
            else if ((iCnChar >= 50622) && (iCnChar <= 50905))
            {
                return "P";
            }
            else if ((iCnChar >= 50906) && (iCnChar <= 51386))
            {
                return "Q";
            }
            else if ((iCnChar >= 51387) && (iCnChar <= 51445))
            {
                return "R";
            }
            else if ((iCnChar >= 51446) && (iCnChar <= 52217))
            {
                return "S";
            }
            else if ((iCnChar >= 52218) && (iCnChar <= 52697))
            {
                return "T";
            }
            else if ((iCnChar >= 52698) && (iCnChar <= 52979))
            {
                return "W";
            }
            else if ((iCnChar >= 52980) && (iCnChar <= 53688))
            {
                return "X";
            }
            else if ((iCnChar >= 53689) && (iCnChar <= 54480))
            {
                return "Y";
            }
            else if ((iCnChar >= 54481) && (iCnChar <= 55289))
            {
                return "Z";
            }
            else
            {
                // Any two-byte value outside every listed range, such as one below 45217 or above
                // 55289, ends here.
                return ("?");
            }
        }

        #endregion
    }
}
