/*
 * The 明华RFM1 Mifare One reader over the rf_ functions of Libraries\mwrf32.dll. Each operation
 * finds the card, loads and checks the sector's key, then works on the block the caller names
 * (sector*4+block); a written block is filled to its 16 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using EVMETOR.Core;

namespace EVMETOR.Food.Tools.CardReader
{
    /// <summary>
    /// 明华RF-35LT读卡器(Mifare One卡)
    /// </summary>
    public class CardReader_MF_RF35LT : MifareOneCardReader, ICardReader
    {
        #region  读卡器DLL

        /// <summary>
        /// The class treats a return of 0 from these functions as success; rf_init instead returns
        /// the handle that every other function takes as icdev.
        /// </summary>
        [DllImport("Libraries\\mwrf32.dll")]
        public static extern IntPtr rf_init(Int16 port, int baud);

        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_card(IntPtr icdev, Byte mode, ref UInt32 snr);

        /// <summary>
        /// OpenSector passes the same mode 0 and the same sector to this call and to
        /// rf_authentication.
        /// </summary>
        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_load_key(IntPtr icdev, Byte mode, Byte secnr, Byte[] nkey);

        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_authentication(IntPtr icdev, Byte mode, Byte secnr);

        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_read(IntPtr icdev, Byte adr, [Out] Byte[] data);

        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_write(IntPtr icdev, Byte adr, Byte[] data);

        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_changeb3(IntPtr icdev, Byte secnr, Byte[] keyA, Byte b0, Byte b1, Byte b2, Byte b3, Byte bk, Byte[] keyB);

        [DllImport("Libraries\\mwrf32.dll")]
        public static extern Int16 rf_reset(IntPtr icdev, UInt16 msec);

        #endregion

        /// <summary>
        /// Device handle from rf_init; it stays IntPtr.Zero until Connect, and OpenSector refuses
        /// to work while its value is 0.
        /// </summary>
        IntPtr _devAddress = IntPtr.Zero;

        public string TypeName
        {
            get { return "MF_RF35LT"; }
        }

        public string DllName
        {
            get { return "Libraries\\mwrf32.dll"; }
        }

        /// <summary>
        /// When set, each read, write and key change hands its outcome message to it through the
        /// Debug extension before returning.
        /// </summary>
        public Action<string> DebugRefreshUI { get; set; }

        /// <summary>
        /// Set by Connect and cleared when an operation finds no handle; no other code sets it
        /// true.
        /// </summary>
        public bool IsConnected { get; private set; }

        public bool Connect(short port, int baud)
        {
            _devAddress = rf_init(port, baud);
            // A handle whose value is zero or negative counts as no connection.
            this.IsConnected = _devAddress.ToInt32() > 0;
            return this.IsConnected;
        }

        public string ReadData(int sector, int block, string password, ref string errMsg)
        {
            // Block 3 of a Mifare One sector is its trailer, which holds the keys and access bits,
            // so data never goes there; only ChangePassword rewrites it.
            if (block < 0 || block > 2)
            {
                errMsg = "读卡失败:参数错误,区块号只能为0, 1, 2!";
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            if (!OpenSector(sector, password, "读卡", ref errMsg))
            {
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            Byte[] data = new byte[16];
            // Absolute block number, e.g. sector 2 block 1 is 2*4+1 = 9; the largest is 15*4+2 =
            // 62, so the byte cast cannot overflow.
            short result = rf_read(_devAddress, (byte)(sector * 4 + block), data);
            // The reset runs before the result is checked, so the reader is reset after failed
            // reads too.
            rf_reset(_devAddress, 10);
            if (result != 0)
            {
                errMsg = "读卡失败:数据读取错误,请将卡重新放入感应区再试!";
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            // Encoding.Default is the same encoding WriteData uses, so text reads back as written
            // when it fits in 16 bytes.
            string c = Encoding.Default.GetString(data);
            // WriteData pads with zero bytes, so the text ends at the first NUL; e.g. "A12"
            // written reads back as "A12", not followed by 13 NULs.
            int indexWZ = c.IndexOf('\0');
            if (indexWZ >= 0)
            {
                c = c.Substring(0, indexWZ);
            }
            errMsg = string.Empty;
            c = c.Trim();
            return this.Debug(c, "ReadData 读卡完成:" + c);
        }

        public bool WriteData(int sector, int block, string password, string text, ref string errMsg)
        {
            if (block < 0 || block > 2)
            {
                errMsg = "写卡失败:参数错误,区块号只能为0, 1, 2!";
                return this.Debug(false, "WriteData " + errMsg);
            }
            if (!OpenSector(sector, password, "写卡", ref errMsg))
            {
                return this.Debug(false, "WriteData " + errMsg);
            }
            Byte[] bytes = Encoding.Default.GetBytes(text);
            Byte[] data = new byte[16];
            // Text longer than 16 bytes is cut to 16; shorter text, and empty text, leaves the
            // remaining bytes 0.
            Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length));
            short result = rf_write(_devAddress, (byte)(sector * 4 + block), data);
            rf_reset(_devAddress, 10);
            if (result != 0)
            {
                errMsg = "写卡失败:数据写入错误,请将卡重新放入感应区再试!";
                return this.Debug(false, "WriteData " + errMsg);
            }
            errMsg = string.Empty;
            return this.Debug(true, "WriteData 写卡完成:" + text);
        }

        public bool ChangePassword(int sector, string oldPwd, string newPwdA, string newPwdB, ref string errMsg)
        {
            if (!OpenSector(sector, oldPwd, "更新卡密码", ref errMsg))
            {
                return this.Debug(false, "ChangePassword " + errMsg);
            }
            //标准密钥格式,与OpenSector装载密码时一样
            bool standard = Singleton<AppConfig>.Instance.UseOldPwd != "1" && newPwdA.Length == 12;
            // Whether newPwdB is converted depends on the test of newPwdA alone, so with UseOldPwd
            // not "1" and a 12-character key A, key B is read as hex too.
            Byte[] passBytes = standard ? ToDigitsBytes(newPwdA) : Encoding.Default.GetBytes(newPwdA);
            Byte[] passBytes2 = standard ? ToDigitsBytes(newPwdB) : Encoding.Default.GetBytes(newPwdB);
            // OpenSector has just authenticated the sector with the old key before its trailer is
            // rewritten here.
            short result = rf_changeb3(_devAddress, (byte)sector, passBytes, 0, 0, 0, 1, 0, passBytes2);
            rf_reset(_devAddress, 10);
            if (result != 0)
            {
                errMsg = "更新卡密码失败:密码修改失败!";
                return this.Debug(false, "ChangePassword " + errMsg);
            }
            errMsg = string.Empty;
            return this.Debug(true, "ChangePassword 修改密码完成");
        }

        /// <summary>
        /// 寻卡,装载并验证扇区密码
        /// </summary>
        private bool OpenSector(int sector, string password, string action, ref string errMsg)
        {
            // A Mifare One 1K card has 16 sectors, numbered 0 to 15.
            if (sector < 0 || sector > 15)
            {
                errMsg = action + "失败:参数错误,扇区号只能为0-15之间的整数!";
                return false;
            }
            if (_devAddress.ToInt32() == 0)
            {
                IsConnected = false;
                errMsg = action + "失败:设备未连接,请先连接设备!";
                return false;
            }
            UInt32 snr = 0;
            if (rf_card(_devAddress, 0, ref snr) != 0)
            {
                errMsg = action + "失败:寻卡错误,请将卡重新放入感应区再试!";
                return false;
            }
            // E.g. A0A1A2A3A4A5 becomes the six bytes A0 A1 A2 A3 A4 A5; with UseOldPwd "1", or
            // any other length, the text's own encoded bytes are loaded instead.
            Byte[] pwdBytes = Encoding.Default.GetBytes(password);
            //标准密钥格式
            if (Singleton<AppConfig>.Instance.UseOldPwd != "1" && password.Length == 12)
            {
                pwdBytes = ToDigitsBytes(password);
            }
            if (rf_load_key(_devAddress, 0, (byte)sector, pwdBytes) != 0)
            {
                errMsg = action + "失败:密码装载错误,请将卡重新放入感应区再试!";
                return false;
            }
            // A key that loads but does not match the card fails here.
            if (rf_authentication(_devAddress, 0, (byte)sector) != 0)
            {
                errMsg = action + "失败:卡密码错误,请确认此卡是否被非法篡改!";
                return false;
            }
            return true;
        }

        public bool WriteEvmetor(ref string errMsg, bool isEvmetor = true)
        {
            errMsg = "";
            return true;
        }

        public bool VildCard(ref string errMsg)
        {
            errMsg = "";
            return true;
        }
    }
}
