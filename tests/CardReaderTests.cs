/*
 * Drives each card reader class through the calls the windows make: changing keys, writing and
 * reading the member number and balance, clearing, refusing bad cards and codes, and reporting to
 * the debug callback. Membership in the xUnit "Cards" collection keeps these tests from running in
 * parallel with each other. The constructor gives each test a fresh AppConfig singleton.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using EVMETOR.Core;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.Utils;
using Xunit;

namespace EVMETOR.Food.Tools.Tests
{
    /// <summary>
    /// The readers over the card stand-ins in stubs/cards, driven as the windows drive them.
    /// Connecting puts a new factory card in the reader.
    /// </summary>
    [Collection("Cards")]
    public class CardReaderTests
    {
        /// <summary>
        /// Factory opens a new card and Pass is the key the tests switch to. Sector 2 keeps the
        /// member number in block 0 and the balance in block 1.
        /// </summary>
        const string Factory = "FFFFFFFFFFFF";
        const string Pass = "A1B2C3D4E5F6";
        const int Sector = 2, IdAddress = 0, BalanceAddress = 1;

        public CardReaderTests()
        {
            Singleton<AppConfig>.Instance = new AppConfig();
        }

        [Fact]
        public void Mifare_readers_change_the_key_write_read_and_clear_the_card()
        {
            foreach (ICardReader reader in new ICardReader[] { new CardReader_DCRF32_Full(), new CardReader_MF_RF35LT() })
            {
                string error = "";
                Assert.True(reader.Connect(0, 9600));
                Assert.True(reader.ChangePassword(Sector, Factory, Pass, Pass, ref error), error);
                // The member number goes on the card encrypted by pbEncrypt and must decrypt back
                // to the same text.
                Assert.True(reader.WriteData(Sector, IdAddress, Pass, SIEncrypt.pbEncrypt("M0001"), ref error), error);
                Assert.Equal("M0001", SIEncrypt.pbDecrypt(reader.ReadData(Sector, IdAddress, Pass, ref error)));
                // The balance is written and read back as plain text, with no encryption.
                Assert.True(reader.WriteData(Sector, BalanceAddress, Pass, "100", ref error), error);
                Assert.Equal("100", reader.ReadData(Sector, BalanceAddress, Pass, ref error));

                // Clearing writes 32 spaces over the number block and restores the factory key. A
                // read then returns an empty string with no error, so an all-blank block reads as
                // empty rather than failing.
                Assert.True(reader.WriteData(Sector, IdAddress, Pass, "".PadLeft(32), ref error), error);
                Assert.True(reader.ChangePassword(Sector, Pass, Factory, Factory, ref error), error);
                Assert.Equal("", reader.ReadData(Sector, IdAddress, Factory, ref error));
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void Mifare_readers_in_the_old_password_mode_change_to_a_key_they_then_open()
        {
            var readers = new ICardReader[] { new CardReader_DCRF32_Full(), new CardReader_MF_RF35LT() };
            string error = "";
            foreach (var reader in readers)
            {
                reader.Connect(0, 9600);
                // A six-character key, half the length of Pass, is set first so the old mode has a
                // key to start from.
                Assert.True(reader.ChangePassword(Sector, Factory, "A1B2C3", "A1B2C3", ref error), error);
            }
            // the mode is the executable's appSettings key useold
            var exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The file's text is kept so the finally block can restore it, or delete the file if
            // the test created it.
            string saved = File.Exists(exe.FilePath) ? File.ReadAllText(exe.FilePath) : null;
            exe.AppSettings.Settings.Add("useold", "1");
            exe.Save();
            try
            {
                foreach (var reader in readers)
                {
                    // In this mode the six-character key opens the sector and is changed to the
                    // twelve-character Pass, which then opens it for a write.
                    Assert.True(reader.ChangePassword(Sector, "A1B2C3", Pass, Pass, ref error), error);
                    Assert.True(reader.WriteData(Sector, IdAddress, Pass, "M0001", ref error), error);
                }
            }
            finally
            {
                if (saved == null) File.Delete(exe.FilePath); else File.WriteAllText(exe.FilePath, saved);
            }
        }

        [Fact]
        public void SLE_readers_make_read_and_clear_a_card()
        {
            foreach (ICardReader reader in new ICardReader[] { new CardReader_SLE4442(), new CardReader_SLE4428() })
            {
                string error = "";
                Assert.True(reader.Connect(100, 9600));
                MakeSleCard(reader, "M0001");
                Assert.Equal("M0001", ReadSleCard(reader, Pass));
                // a new code that is no hex is not written
                Assert.False(reader.ChangePassword(Sector, Pass, "GHIJKLMNOPQR", "GHIJKLMNOPQR", ref error));
                // The refused change leaves the code as Pass, so the card still reads with it.
                Assert.Equal("M0001", ReadSleCard(reader, Pass));

                // 清除 as CardPasswordManagement does it
                Assert.True(reader.ChangePassword(0, Pass, Factory, Factory, ref error), error);
                Assert.True(reader.WriteData(0, 0, Factory, " ".PadRight(224), ref error), error);
                Assert.True(reader.VildCard(ref error), error);
            }
        }

        [Fact]
        public void DC_reader_reads_the_serial_as_the_card_number_and_writes_nothing()
        {
            ICardReader reader = new CardReader_DCRF32();
            string error = "";
            Assert.True(reader.Connect(0, 9600));
            // This reader returns the test card's serial as the card number for the given sector,
            // block and key, and it refuses a write with its read-only message.
            Assert.Equal("2882400001", reader.ReadData(Sector, IdAddress, Pass, ref error));
            Assert.False(reader.WriteData(Sector, IdAddress, Pass, "M0001", ref error));
            Assert.Equal("德卡读卡器只读取卡号,不能写卡!", error);
        }

        [Fact]
        public void SLE4442_refuses_a_strange_card_a_marked_card_and_wrong_codes_until_it_locks()
        {
            ICardReader reader = new CardReader_SLE4442();
            string error = "";
            reader.Connect(100, 9600);
            // A factory card without the system's mark is refused on read, with an empty result.
            Assert.Equal("", reader.ReadData(0, 0, Pass, ref error));
            Assert.Equal("此卡不是本系统所发，请核实！", error);

            // VildCard passes on the unmarked card and WriteEvmetor marks it. The marked card with
            // no data then reads empty with the empty-card message, and VildCard refuses it as
            // already issued.
            Assert.True(reader.VildCard(ref error) && reader.WriteEvmetor(ref error, true), error);
            Assert.Equal("", reader.ReadData(0, 0, Factory, ref error));
            Assert.Equal("卡此为空卡!", error);
            Assert.False(reader.VildCard(ref error));
            Assert.Equal("此卡已是本系统发卡，请先将此卡做废!", error);

            // Each of three wrong codes fails verification. After the third, even the correct
            // factory code is refused because the card is locked.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal("", reader.ReadData(0, 0, "123456", ref error));
                Assert.StartsWith("验证密码错误!", error);
            }
            Assert.Equal("", reader.ReadData(0, 0, Factory, ref error));
            Assert.Equal("卡片已被锁死,不能继续操作!", error);
        }

        [Fact]
        public void Mifare_reader_refuses_a_wrong_key()
        {
            ICardReader reader = new CardReader_MF_RF35LT();
            string error = "";
            reader.Connect(0, 9600);
            Assert.True(reader.ChangePassword(Sector, Factory, Pass, Pass, ref error), error);
            // The first change moved the key to Pass, so Factory no longer opens the sector and
            // the second change fails with the wrong-key message.
            Assert.False(reader.ChangePassword(Sector, Factory, Pass, Pass, ref error));
            Assert.Equal("更新卡密码失败:卡密码错误,请确认此卡是否被非法篡改!", error);
        }

        [Fact]
        public void Readers_hand_what_they_write_read_and_refuse_to_the_debug_view()
        {
            foreach (ICardReader reader in new ICardReader[] { new CardReader_DCRF32_Full(), new CardReader_MF_RF35LT(), new CardReader_SLE4442(), new CardReader_SLE4428() })
            {
                var lines = new List<string>();
                // Collecting the DebugRefreshUI callbacks in a list lets the test count the lines
                // and check their text.
                reader.DebugRefreshUI = lines.Add;
                string error = "";
                reader.Connect(0, 9600);
                // the SLE4442 reader takes only a card that carries the system's mark
                Assert.True(reader.VildCard(ref error) && reader.WriteEvmetor(ref error, true), error);
                // With factory keys the write logs exactly one line holding the data, and the read
                // adds a second line holding what was read.
                Assert.True(reader.WriteData(Sector, IdAddress, Factory, "123456789", ref error), error);
                Assert.Contains("123456789", lines.Single());
                string read = reader.ReadData(Sector, IdAddress, Factory, ref error);
                Assert.Equal("123456789", read);
                Assert.Equal(2, lines.Count);
                Assert.Contains(read, lines.Last());

                // A wrong key fails the read with an empty result and a non-empty error, and the
                // last debug line contains that error text.
                Assert.Equal("", reader.ReadData(Sector, IdAddress, Pass, ref error));
                Assert.NotEqual("", error);
                Assert.Contains(error, lines.Last());
            }
        }

        /// <summary>
        /// 制卡 as MemberData.MakeCard does it for SLE cards.
        /// </summary>
        static void MakeSleCard(ICardReader reader, string memberNo)
        {
            string error = "";
            Assert.True(reader.VildCard(ref error), error);
            Assert.True(reader.WriteEvmetor(ref error, true), error);
            Assert.True(reader.ChangePassword(Sector, Factory, Pass, Pass, ref error), error);
            // The number is padded to 31 characters and ended with "/" before encryption, so the
            // record has a fixed 32-character form.
            var data = SIEncrypt.pbEncrypt(memberNo.PadRight(31, ' ') + "/");
            Assert.True(reader.WriteData(Sector, IdAddress, Pass, data, ref error), error);
        }

        /// <summary>
        /// 读卡 as InputNo does it for SLE cards.
        /// </summary>
        static string ReadSleCard(ICardReader reader, string password)
        {
            string error = "";
            // The read is at 0, 0, yet it must return what MakeSleCard wrote with Sector and
            // IdAddress.
            var readData = reader.ReadData(0, 0, password, ref error);
            Assert.False(string.IsNullOrWhiteSpace(readData), error);
            // Only the first space-separated token is decrypted, so any blank padding after it is
            // ignored.
            var cardNo = SIEncrypt.pbDecrypt(readData.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault());
            // For "M0001", the decrypted text is "M0001", 26 spaces and "/". Removing the last
            // character drops the "/", PadLeft(32) and Substring give 32 characters, and Trim
            // leaves "M0001".
            return cardNo.Remove(cardNo.Length - 1).PadLeft(32).Substring(0, 32).Trim();
        }
    }
}
