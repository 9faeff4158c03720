/*
 * Checks CopIDCardReader's polling loop and its one-shot text read with a card written to a
 * temporary file. PutCardOnReader writes the text fields in UTF-16, padded to 256 bytes, followed
 * by 300 bytes of photo data, and points SDT_CARD at the file; TakeCardAway deletes the file. The
 * loop test waits for two successful reads and then for the prompt that appears once the card is
 * gone, stops the reader, and checks the fields, the photo file and that no further tips arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Selvovio.CCManage.BLL.Tests
{
    /// <summary>
    /// Runs CopIDCardReader on the reader's stand-in (stubs/): a card lies on the reader while the
    /// file named by SDT_CARD exists.
    /// </summary>
    public class ReaderTests
    {
        private static readonly string CardFile = Path.Combine(Path.GetTempPath(), "ccmanage-idcard.bin");

        /// <summary>
        /// Pads to a set number of characters; in UTF-16 each one takes two bytes.
        /// </summary>
        private static byte[] Field(string text, int chars)
        {
            return Encoding.Unicode.GetBytes(text.PadRight(chars));
        }

        private static void PutCardOnReader()
        {
            var text = new[] { Field("张三", 15), Field("男", 1), Field("汉", 2), Field("19800101", 8), Field("北京市东城区东长安街1号", 35),
                Field("110101198001010011", 18), Field("北京市公安局东城分局", 15), Field("2010.01.01-2030.01.01", 24) }.SelectMany(b => b).ToList();
            // The fields fill 118 characters, which is 236 bytes, and zeros bring the text block
            // to 256 bytes.
            text.AddRange(new byte[256 - text.Count]);
            // 300 bytes of photo data, which the read saves as a .wlt file of that length.
            text.AddRange(Enumerable.Range(0, 300).Select(i => (byte)(i * 7)));
            File.WriteAllBytes(CardFile, text.ToArray());
            Environment.SetEnvironmentVariable("SDT_CARD", CardFile);
        }

        private static void TakeCardAway()
        {
            File.Delete(CardFile);
            // SDT_CARD keeps naming the deleted file, so the reader finds no card.
            Environment.SetEnvironmentVariable("SDT_CARD", CardFile);
        }

        [Fact]
        public void ReadingLoopDeliversTheCardAndStops()
        {
            PutCardOnReader();
            IDCardInfo card = null;
            var tips = new List<string>();
            var read = new ManualResetEventSlim();
            using (var reader = new CopIDCardReader())
            {
                reader.GetNewIDCard += (s, e) => card = e.CardInfo;
                // Two reads of the same card, so that the second must replace the first's photo.
                reader.GetTips += (s, e) => { lock (tips) { tips.Add(e.Message); if (tips.Count(t => t == "信息读取成功") == 2) read.Set(); } };
                reader.StartReadCard();
                // Waits up to ten seconds for the second successful read before the card is taken
                // away.
                Assert.True(read.Wait(10000));
                TakeCardAway();
                SpinWait.SpinUntil(() => { lock (tips) return tips.Contains("请放身份证到读卡区域..."); }, 10000);
                reader.StopReadCard();
            }

            Assert.Equal(new[] { "张三", "男", "汉", "19800101", "北京市东城区东长安街1号", "110101198001010011", "北京市公安局东城分局", "2010.01.01-2030.01.01" },
                new[] { card.Name, card.Sex, card.Nation, card.Brithday, card.Address, card.IDCardNo, card.PublishOrg, card.Validate });
            Assert.Equal(300, new FileInfo(Path.Combine(System.Windows.Forms.Application.StartupPath, "Photos", "110101198001010011_张三.wlt")).Length);
            Assert.Equal(100, card.Photo.Width);
            Assert.Contains("请放身份证到读卡区域...", tips);
            // After StopReadCard the tip count has to stay the same across 1.2 seconds, which
            // shows that polling has ended.
            Thread.Sleep(700);
            int count = tips.Count;
            Thread.Sleep(1200);
            Assert.Equal(count, tips.Count);
        }

        [Fact]
        public void GetTextInfoReadsTheTextOnce()
        {
            Assert.True(CopIDCardReader.Open());
            PutCardOnReader();
            Assert.StartsWith("张三", CopIDCardReader.GetTextInfo());
            TakeCardAway();
            // Once the card is removed the text read throws, with this message.
            Assert.Equal("寻卡失败128", Assert.Throws<Exception>(() => CopIDCardReader.GetTextInfo()).Message);
            Assert.True(CopIDCardReader.Close());
        }
    }
}
