/*
 * The 德卡 reader as the settings offer it. It only reads the card's serial number, which the
 * system keeps as the card's number, so nothing is written to its cards and they need no clearing.
 * It drives Libraries\dcrf32.dll through the declarations of CardReader_DCRF32_Full.
 */
using System;

namespace EVMETOR.Food.Tools.CardReader
{
    /// <summary>
    /// 德卡读卡器,只读取卡序列号
    /// </summary>
    public class CardReader_DCRF32 : ICardReader
    {
        IntPtr _devAddress = IntPtr.Zero;

        public string TypeName
        {
            get { return "DCCardReader"; }
        }

        public string DllName
        {
            get { return "Libraries\\dcrf32.dll"; }
        }

        public Action<string> DebugRefreshUI { get; set; }

        public bool IsConnected { get; private set; }

        public bool Connect(short port, int baud)
        {
            _devAddress = CardReader_DCRF32_Full.dc_init(port, baud);
            this.IsConnected = _devAddress.ToInt32() > 0;
            return this.IsConnected;
        }

        public string ReadData(int sector, int block, string password, ref string errMsg)
        {
            if (_devAddress.ToInt32() == 0)
            {
                IsConnected = false;
                errMsg = "读卡失败:设备未连接,请先连接设备!";
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            UInt32 Snr = 0;
            if (CardReader_DCRF32_Full.dc_card(_devAddress, 0, ref Snr) != 0)
            {
                errMsg = "读卡失败:寻卡错误,请将卡重新放入感应区再试!";
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            CardReader_DCRF32_Full.dc_beep(_devAddress, 10);
            errMsg = string.Empty;
            return this.Debug(Snr.ToString(), "ReadData 读卡完成:" + Snr);
        }

        public bool WriteData(int sector, int block, string password, string text, ref string errMsg)
        {
            errMsg = "德卡读卡器只读取卡号,不能写卡!";
            return this.Debug(false, "WriteData " + errMsg);
        }

        public bool ChangePassword(int sector, string oldPwd, string newPwdA, string newPwdB, ref string errMsg)
        {
            errMsg = "德卡读卡器只读取卡号,不能修改卡密码!";
            return this.Debug(false, "ChangePassword " + errMsg);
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
