/*
 * Checks the argument errors each reader reports. The Mifare readers bound the sector to 0-15 and
 * the block to 0-2, and the SLE readers refuse a blank, empty or null code with one shared
 * message.
 */
using EVMETOR.Food.Tools.CardReader;
using Xunit;

namespace EVMETOR.Food.Tools.Tests
{
    /// <summary>
    /// Checks each reader makes before it calls its device library.
    /// </summary>
    public class ReaderArgumentTests
    {
        [Fact]
        public void Mifare_readers_refuse_a_block_or_sector_out_of_range()
        {
            foreach (ICardReader reader in new ICardReader[] { new CardReader_DCRF32_Full(), new CardReader_MF_RF35LT() })
            {
                string errMsg = "";
                // Block 3 is out of range even in a valid sector. A failed read returns an empty
                // string, while failed writes and key changes return false.
                Assert.Equal("", reader.ReadData(2, 3, "FFFFFFFFFFFF", ref errMsg));
                Assert.Equal("读卡失败:参数错误,区块号只能为0, 1, 2!", errMsg);
                Assert.False(reader.WriteData(16, 0, "FFFFFFFFFFFF", "1", ref errMsg));
                Assert.Equal("写卡失败:参数错误,扇区号只能为0-15之间的整数!", errMsg);
                // A negative sector fails the same range check as 16 does.
                Assert.False(reader.ChangePassword(-1, "FFFFFFFFFFFF", "1", "1", ref errMsg));
                Assert.Equal("更新卡密码失败:参数错误,扇区号只能为0-15之间的整数!", errMsg);
            }
        }

        [Fact]
        public void SLE_readers_refuse_a_blank_password()
        {
            foreach (ICardReader reader in new ICardReader[] { new CardReader_SLE4442(), new CardReader_SLE4428() })
            {
                string errMsg = "";
                // A whitespace-only code counts as blank, just as the empty code on 476 and the
                // null code on 477 do.
                Assert.Equal("", reader.ReadData(0, 0, " ", ref errMsg));
                Assert.Equal("没有获取到总部IC卡密码或总部没有设置此参数!", errMsg);
                Assert.False(reader.WriteData(0, 0, "", "1", ref errMsg));
                // The write's message is not checked on its own; this call overwrites errMsg
                // before the shared message is compared.
                Assert.False(reader.ChangePassword(0, null, "FFFFFF", "FFFFFF", ref errMsg));
                Assert.Equal("没有获取到总部IC卡密码或总部没有设置此参数!", errMsg);
            }
        }
    }
}
