/*
 * Drives a DC-RF32 contactless reader through P/Invoke calls into dcrf32.dll to read, write and
 * re-key blocks of a MIFARE-style card. Connect must run first, because it stores the device
 * handle that every later card operation checks; a zero handle makes those operations fail with an
 * error message. ReadData, WriteData and ChangePassword share one chain of steps: check the sector
 * and block ranges, select the card with dc_card, load the sector key, authenticate, and then do
 * their work. Failures come back as a false or empty result plus errMsg text, and messages go
 * through LogDebug to the log and to an optional UI callback.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using EVMETOR.Core;

namespace EVMETOR.Food.Tools.CardReader
{
    /// <summary>
    /// DC-RF32读卡器(OEM版)
    /// </summary>
    public class CardReader_DCRF32_Full:MifareOneCardReader, ICardReader
    {
        //读卡器C#包装
        //DLL说明书看 dcrfoem32.dll SDK开发手册V3.4.txt

        #region  读卡器DLL

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr dc_init(int port, int baud);
        
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_exit(IntPtr icdev);

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_load_key(IntPtr icdev, Byte mode, Byte sec, Byte[] nKey);
        
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_card(IntPtr icdev, Byte mode, ref UInt32 Snr);
        
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_authentication(IntPtr icdev, Byte mode, Byte sec);
        
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_authentication_passaddr(Int32 icdev, Byte _Mode, Byte _Addr, [In]Byte[] passbuff);
        
        /// <summary>
        /// ReadData passes a 16-byte buffer, matching the SizeConst here, which receives one card
        /// block.
        /// </summary>
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_read(IntPtr icdev, Byte adr, [Out]
        [MarshalAs (UnmanagedType.LPArray, SizeConst = 16)]Byte[] data);

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_write(IntPtr icdev, Byte adr, Byte[] data);
                
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_check_write(IntPtr icdev, UInt32 Snr, Byte mode, Byte adr, Byte[] data);

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_changeb3(IntPtr icdev, Byte set, Byte[] keyA, Byte b0, Byte b1, Byte b2, Byte b3, Byte bk, Byte[] keyB);

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_halt(IntPtr icdev);

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_beep(IntPtr icdev, UInt16 p_time);
        
        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_reset(IntPtr icdev, UInt16 p_time);

        [DllImport("Libraries\\dcrf32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 dc_config_card(IntPtr icdev, UInt16 p_time);

        [DllImport("Libraries\\dcrf32.dll")]
        public static extern Int16 dc_read_hex(IntPtr icdev, byte adr, [Out]
        [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] data);

        /// <summary>
        /// Optional callback. LogDebug hands it every message it logs, but step messages written
        /// straight through Logger.Debug are not passed to it.
        /// </summary>
        public Action<string> DebugRefreshUI { get; set; }

        #endregion

        public string TypeName
        {
            get { return "DCCardReaderFull"; }
        }

        public string DllName
        {
            // Same relative path as the DllImport attributes above, so the two must change
            // together.
            get { return "Libraries\\dcrf32.dll"; }
        }
        /// <summary>
        /// Device handle from dc_init. Zero means no connection and makes the read, write, password
        /// and beep paths return early.
        /// </summary>
        IntPtr _devAddress = IntPtr.Zero;
        public CardReader_DCRF32_Full()
        {

        }

        public bool IsConnected { get; private set; }

        public bool Connect(short port, int baud)
        {
            _devAddress = dc_init(port, baud);
            // Only a positive handle counts as connected. A zero or negative return from dc_init
            // leaves IsConnected false, though the returned value is still stored in _devAddress.
            this.IsConnected = _devAddress.ToInt32() > 0;
            return this.IsConnected;
        }

        public string ReadData(int sector, int block, string password, ref string errMsg)
        {
            // Only block offsets 0-2 are accepted, so index 3 of each sector is never reached
            // through this method; in the MIFARE Classic 1K layout that block is the sector
            // trailer. Sectors are limited to 0-15.
            if (block < 0 || block > 2)
            {
                errMsg = "读卡失败:参数错误,区块号只能为0, 1, 2!";
                LogDebug("ReadData " + errMsg);
                return string.Empty;
            }

            if (sector < 0 || sector > 15)
            {
                errMsg = "读卡失败:参数错误,扇区号只能为0-15之间的整数!";
                LogDebug("ReadData " + errMsg);
                return string.Empty;
            }

            // The zero-handle check also resets IsConnected, so a caller polling that property
            // sees the lost connection.
            if (_devAddress.ToInt32() == 0)
            {
                IsConnected = false;
                errMsg = "读卡失败:设备未连接,请先连接设备!";
                LogDebug("ReadData " + errMsg);
                return string.Empty;
            }

            UInt32 Snr = 0;
            // The card must be selected before a key is loaded. A non-zero status here ends the
            // call before the try block, so no dc_reset is sent on this path or on a key-load
            // failure.
            short result = dc_card(_devAddress, 0, ref Snr);

            if (result != 0)
            {
                errMsg = "读卡失败:寻卡错误,请将卡重新放入感应区再试!";
                LogDebug("ReadData " + errMsg);
                return string.Empty;
            }
            
            Logger.Debug("ReadData 密码加载");
            // Key bytes default to the raw Encoding.Default bytes of the password. They are
            // replaced by ToDigitsBytes only when UseOldPwd is not "1" and the password has
            // exactly 12 characters. For example, a 6-character password is sent as 6 raw bytes
            // under either setting.
            Byte[] pwdBytes = Encoding.Default.GetBytes(password);

            //标准密钥格式
            if (Singleton<AppConfig>.Instance.UseOldPwd != "1")
            {
                if (password.Length == 12)
                {
                    Logger.Debug("ReadData 12位密码加载");
                    pwdBytes = ToDigitsBytes(password);
                }
            }
            Logger.Debug("ReadData 加载进读卡器");

            // The key is loaded for this sector and then authenticated with the same mode 0 and
            // sector number, so the two calls must stay paired.
            result = dc_load_key(_devAddress, 0, (byte)sector, pwdBytes);
            if (result != 0)
            {
                errMsg = "读卡失败:密码装载错误,请将卡重新放入感应区再试!";
                LogDebug("ReadData " + errMsg);
                return string.Empty;
            }

            // From here on, errors are raised as ApplicationException so the catch block sets
            // errMsg. The finally block resets the reader on success and on failure alike.
            try
            {
                result = dc_authentication(_devAddress, 0, (byte)sector);
                if (result != 0)
                {
                    Logger.Debug("ReadData 验证卡密码失败");
                    throw new ApplicationException("验证卡密码失败!");
                }

                Byte[] data = new byte[16];

                // The absolute block address is sector * 4 + block; for example, sector 3, block 1
                // reads block 13.
                short readResult = dc_read(_devAddress, (byte)(sector * 4 + block), data);
                if (readResult != 0)
                {
                    Logger.Debug("ReadData 读卡号失败");
                    throw new ApplicationException("读卡号失败!");
                }
                

                // The beep sounds only after a successful read.
                dc_beep(_devAddress, 10);

                string c = Encoding.Default.GetString(data);
                // The text is cut at the first zero character only when that character is past
                // position 0, so "AB\0\0..." becomes "AB". A block that starts with a zero byte is
                // not cut; only its trailing zero characters and surrounding whitespace are
                // removed.
                int indexWZ = c.IndexOf('\0');
                if(indexWZ > 0)
                {
                    c = c.Substring(0, indexWZ); 
                }

                c = c.TrimEnd(new char[] { '\0' }).Trim();

                LogDebug("ReadData 读卡完成:" + c);

                return c;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                // errMsg carries the exception message, such as the authentication or read failure
                // text thrown above.
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            finally
            {
                dc_reset(_devAddress, 10);
            }
        }
                
        /// <summary>
        /// Runs the same checks as ReadData, but an authentication failure returns false directly
        /// instead of throwing. dc_reset is sent only after a successful write.
        /// </summary>
        public bool WriteData(int sector, int block, string password, string text, ref string errMsg)
        {
            if (block < 0 || block > 2)
            {
                errMsg = "写卡失败:参数错误,区块号只能为0, 1, 2!";

                LogDebug("WriteData " + errMsg);
                return false;
            }

            if (sector < 0 || sector > 15)
            {
                errMsg = "写卡失败:参数错误,扇区号只能为0-15之间的整数!";

                LogDebug("WriteData " + errMsg);
                return false;
            }

            if (_devAddress.ToInt32() == 0)
            {
                IsConnected = false;
                errMsg = "写卡失败:设备未连接,请先连接设备!";

                LogDebug("WriteData " + errMsg);
                return false;
            }

            UInt32 Snr = 0;
            short result = dc_card(_devAddress, 0, ref Snr);

            if (result != 0)
            {
                errMsg = "写卡失败:寻卡错误,请将卡重新放入感应区再试!";

                LogDebug("WriteData " + errMsg);
                return false;
            }
            Logger.Debug("WriteData 加载密码");
            Byte[] pwdBytes = Encoding.Default.GetBytes(password);

            if (Singleton<AppConfig>.Instance.UseOldPwd != "1")
            {
                if (password.Length == 12)
                {
                    Logger.Debug("WriteData 12位密码加载");
                    pwdBytes = ToDigitsBytes(password);
                }
            }

            Logger.Debug("WriteData 加载进读卡器");

            result = dc_load_key(_devAddress, 0, (byte)sector, pwdBytes);

            if (result != 0)
            {
                errMsg = "写卡失败:密码装载错误,请将卡重新放入感应区再试!";

                LogDebug("WriteData " + errMsg);
                return false;
            }

            result = dc_authentication(_devAddress, 0, (byte)sector);
            if (result != 0)
            {
                errMsg = "写卡失败:卡密码错误,请确认此卡是否被非法篡改!";
                LogDebug("WriteData " + errMsg);
                return false;
            }


            int subIndex = sector * 4 + block;
            // Array.Resize pads short text with zero bytes and truncates long text to one 16-byte
            // block. For example, "12345" becomes 5 bytes plus 11 zeros, and 20 bytes of text lose
            // their last 4.
            Byte[] data = Encoding.Default.GetBytes(text);
            Array.Resize(ref data, 16);

            Logger.Debug("WriteData 开始写卡:" + text);
            Logger.LogByte("WriteData 卡号加载进读卡器 ", data);

            result = dc_write(_devAddress, (byte)subIndex, data);

            if (result != 0)
            {
                errMsg = "写卡失败:数据写入错误,请将卡重新放入感应区再试!";
                
                LogDebug("WriteData " + errMsg);
                return false;
            }

            dc_reset(_devAddress, 10);
            // errMsg is cleared only on success; each failure path above leaves its own message.
            errMsg = string.Empty;
            
            LogDebug("WriteData 写卡完成:" + text);
            return true;
        }

        /// <summary>
        /// Authenticates with the old key, then writes both new keys with dc_changeb3, passing the
        /// fixed byte arguments exactly as given below. Only the sector is validated, since no
        /// block offset is involved.
        /// </summary>
        public bool ChangePassword(int sector, string oldPwd, string newPwdA, string newPwdB, ref string errMsg)
        {
            if (sector < 0 || sector > 15)
            {
                errMsg = "更新卡密码失败:参数错误,扇区号只能为0-15之间的整数!";
                LogDebug("ChangePassword " + errMsg);
                return false;
            }

            if (_devAddress.ToInt32() == 0)
            {
                IsConnected = false;
                errMsg = "更新卡密码失败:设备未连接,请先连接设备!";
                LogDebug("ChangePassword " + errMsg);
                return false;
            }

            UInt32 Snr = 0;
            short result = dc_card(_devAddress, 0, ref Snr);

            if (result != 0)
            {
                errMsg = "更新卡密码失败:寻卡错误,请将卡重新放入感应区再试!";
                LogDebug("ChangePassword " + errMsg);
                return false;
            }

            Logger.Debug("ChangePassword 旧密码加载");
            Byte[] oldPwdBytes = Encoding.Default.GetBytes(oldPwd);

            if (Singleton<AppConfig>.Instance.UseOldPwd != "1")
            {
                if (oldPwd.Length == 12)
                {
                    Logger.Debug("ChangePassword 旧密码12位密码加载");
                    oldPwdBytes = ToDigitsBytes(oldPwd);
                }
            }

            Logger.Debug("ChangePassword  旧密码加载进读卡器");

            result = dc_load_key(_devAddress, 0, (byte)sector, oldPwdBytes);

            if (result != 0)
            {
                errMsg = "更新卡密码失败:密码装载错误,请将卡重新放入感应区再试!";

                LogDebug("ChangePassword " + errMsg);
                return false;
            }

            result = dc_authentication(_devAddress, 0, (byte)sector);
            if (result != 0)
            {
                errMsg = "更新卡密码失败:卡密码错误,请确认此卡是否被非法篡改!";
                LogDebug("ChangePassword " + errMsg);
                return false;
            }

            Logger.Debug("ChangePassword 新密码加载");
            //IC卡修改密码请用以下代码
            Byte[] passBytes = Encoding.Default.GetBytes(newPwdA);
            Byte[] passBytes2 = Encoding.Default.GetBytes(newPwdB);

            //标准密钥格式
            if (Singleton<AppConfig>.Instance.UseOldPwd != "1" && newPwdA.Length == 12)
            {
                // Whether the new keys are converted depends on newPwdA's length alone. With a
                // 12-character newPwdA, both keys go through ToDigitsBytes whatever newPwdB's
                // length is.
                passBytes = ToDigitsBytes(newPwdA);
                passBytes2 = ToDigitsBytes(newPwdB);
            }
            Logger.Debug("ChangePassword  新密码加载进读卡器");


            // dc_changeb3 takes the sector number itself rather than a block address, so no sector
            // * 4 arithmetic is applied here.
            result = dc_changeb3(_devAddress, (byte)sector, passBytes, 0, 0, 0, 1, 0, passBytes2);

            if (result != 0)
            {
                errMsg = "更新卡密码失败:密码修改失败!";

                LogDebug("ChangePassword " + errMsg);
                return false;
            }

            dc_reset(_devAddress, 10);
            errMsg = string.Empty;


            LogDebug("ChangePassword 修改密码完成");
            return true;
        }

        public void Beep(int msec)
        {
            if (!IsConnected || _devAddress.ToInt32() == 0)
            { return; }

            // msec is cast to ushort, so out-of-range values wrap: 70000 becomes 4464 and -1
            // becomes 65535.
            dc_beep(_devAddress, (ushort)msec);
        }

        private bool CheckPassword(ref string pwd, ref string errMsg)
        {
            if (string.IsNullOrWhiteSpace(pwd))
            {
                errMsg = "没有获取到总部IC卡密码或总部没有设置此参数!";
                return false;
            }

            Regex r = new Regex("^[0-9|a-f|A-F]{6}$");
            if (!r.IsMatch(pwd))
            {
                errMsg = "密码长度必需为6位的数字0-9或字母A-F";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 写调试日志,同一行也交给调试显示
        /// </summary>
        private void LogDebug(string msg)
        {
            Logger.Debug(msg);
            // The null check lets the reader run with no UI attached.
            if (DebugRefreshUI != null)
            {
                DebugRefreshUI(msg);
            }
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
