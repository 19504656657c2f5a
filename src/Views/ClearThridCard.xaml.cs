/*
 * Wipes a card using a key the operator types in rather than the configured key, and can also read
 * the card to test that key. The reader is loaded from AppConfig on first use and kept in
 * _cardReader, and the member setting loaded in the constructor supplies the sector and the
 * address. The typed key can be remembered in AppConfig.DeafaltPassword, which winPwdClear_Loaded
 * puts back into the box when the window opens. No member records or logs are written here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVMETOR.Core;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.ViewModels;
using EVMETOR.Food.Tools.Utils;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// ClearThridCard.xaml 的交互逻辑
    /// </summary>
    public partial class ClearThridCard : Window
    {
        ICardReader _cardReader = null;
        IMemberService _memberService = null;
        MemberSetting _setting = null;
        public ClearThridCard()
        {
            InitializeComponent();
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();
            // Emptied here; winPwdClear_Loaded then fills it with any saved key.
            txtPwd.Text = "";
        }

        /// <summary>
        /// 清除按钮处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearPassword_Click(object sender, RoutedEventArgs e)
        {
            var config = Singleton<AppConfig>.Instance;
            string msg = "";
            if (_cardReader == null)
            {
                _cardReader = config.LoadReader(ref msg);
                if (_cardReader == null)
                {
                    this.Error(msg);
                    txtPwd.Focus();
                    return;
                }
            }
            // The DCRF32 reader is rejected before it connects, which is why the connect below
            // uses only Port and not SettingPort.
            if (_cardReader is CardReader_DCRF32)
            {
                this.Error("德卡读卡器 不需要清除!");
                txtPwd.Focus();
                return;
            }
            if (!_cardReader.IsConnected)
            {
                _cardReader.Connect(config.CardReaderSetting.Port, config.CardReaderSetting.SettingBaud);
            }
            if (!_cardReader.IsConnected)
            {
                this.Error("设备连接失败!");
                txtPwd.Focus();
                return;
            }
            string opwd = txtPwd.Text.Trim();
            // Length is the only check: 6 or 12 characters after trimming, which the message
            // describes as a 6-character string or 12 hex digits. The content itself is not
            // validated here.
            if (opwd.Length != 12 && opwd.Length != 6)
            {
                this.Error("请输入6位字符串密码或者12位十六进制密码!");
                txtPwd.Focus();
                return;
            }

            try
            {
                bool success = false;
                if (_cardReader is MifareOneCardReader)
                {
                    // Mifare clearing uses the typed key for the blank write, then sets both
                    // sector keys to the fixed value. A failed write stops before the key change.
                    success = _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, opwd, "".PadLeft(32), ref msg);
                    if (!success)
                    {
                        this.Error(string.IsNullOrWhiteSpace(msg) ? "数据清除失败!" : msg);
                        return;
                    }
                    msg = string.Empty;
                    success = _cardReader.ChangePassword(_setting.SectorAddress, opwd, "FFFFFFFFFFFF", "FFFFFFFFFFFF", ref msg);
                    this.Information(success ? "卡密码清除成功!" : string.IsNullOrWhiteSpace(msg) ? "卡密码清除失败!" : msg);
                }
                if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                {
                    string writedata = " ".PadRight(224);
                    // SLE cards are re-keyed with the typed key first, and the 224-space write
                    // then uses the new fixed key.
                    success = _cardReader.ChangePassword(0, opwd, "FFFFFFFFFFFF", "FFFFFFFFFFFF", ref msg);
                    if (!success)
                    {
                        this.Error(msg);
                        return;
                    }
                    success = _cardReader.WriteData(0, 0, "FFFFFFFFFFFF", writedata, ref msg);
                    if (!success)
                    {
                        this.Error(msg);
                        return;
                    }
                    // The key is remembered only after both SLE steps succeed; the Mifare branch
                    // does not save it on a clear.
                    if (rdbSavePas.IsChecked.Value)
                    {
                        Singleton<AppConfig>.Instance.DeafaltPassword = txtPwd.Text.Trim();
                    }
                    this.Information("卡密码清除成功!");
                }
                if (!success)
                {
                    return;
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "");
                this.Error(exc.Message);
                txtPwd.Focus();
            }
        }

        /// <summary>
        /// 退出关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Empty handler; the click handlers read rdbSavePas.IsChecked directly to decide whether
        /// to save the key.
        /// </summary>
        private void rdbSavePas_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 窗口打开时加载密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void winPwdClear_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty saved key also ticks rdbSavePas, so successful reads and SLE clears go
            // on saving the key.
            txtPwd.Text = Singleton<AppConfig>.Instance.DeafaltPassword;
            if (!string.IsNullOrEmpty(txtPwd.Text))
            {
                rdbSavePas.IsChecked = true;
            }
            txtPwd.Focus();
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Read only displays the raw card content. Nothing is decrypted or written apart from
            // the optional saving of the key.
            var config = Singleton<AppConfig>.Instance;
            string msg = "";
            string result = string.Empty;
            if (_cardReader == null)
            {
                _cardReader = config.LoadReader(ref msg);
                if (_cardReader == null)
                {
                    this.Error(msg);
                    txtPwd.Focus();
                    return;
                }
            }
            if (!_cardReader.IsConnected)
            {
                if (_cardReader is CardReader_DCRF32)
                {
                    _cardReader.Connect(Convert.ToInt16(config.CardReaderSetting.SettingPort), config.CardReaderSetting.SettingBaud);
                }
                else
                {
                    _cardReader.Connect(config.CardReaderSetting.Port, config.CardReaderSetting.SettingBaud);
                }
            }

            if (!_cardReader.IsConnected)
            {
                this.Error("设备连接失败!");
                txtPwd.Focus();
                return;
            }

            string opwd = txtPwd.Text.Trim();
            if (opwd.Length != 12 && opwd.Length != 6)
            {
                this.Error("请输入6位字符串密码或者12位十六进制密码!");
                txtPwd.Focus();
                return;
            }

            try
            {
                if (_cardReader is CardReader_DCRF32)
                {
                    result = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, opwd, ref msg);
                    // Success is judged by msg being empty, not by result, so an empty result with
                    // no msg is still reported as a successful read.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        this.Error(string.IsNullOrWhiteSpace(msg) ? "读卡失败!" : msg);
                        return;
                    }
                    this.Information("读卡成功，当前读取内容为：" + result);
                }
                else if (_cardReader is MifareOneCardReader)
                {
                    result = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, opwd, ref msg);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        this.Error(string.IsNullOrWhiteSpace(msg) ? "读卡失败!" : msg);
                        return;
                    }
                    this.Information("读卡成功，当前读取内容为：" + result);
                    // The key is saved for Mifare only after a read that returned no message.
                    if (rdbSavePas.IsChecked.Value)
                    {
                        Singleton<AppConfig>.Instance.DeafaltPassword = txtPwd.Text.Trim();
                    }
                }
                else if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                {
                    // SLE cards are read with the configured ICCardPassword, not the typed key.
                    // The typed key must still pass the length check, and it is the one that gets
                    // saved.
                    var temp = _cardReader.ReadData(0, 0, _setting.ICCardPassword, ref msg);
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        // Only the first space-separated token is shown, still in its stored
                        // encrypted form.
                        result = temp.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                        result = result ?? string.Empty;
                        if (!string.IsNullOrEmpty(msg))
                        {
                            this.Error(msg);
                            return;
                        }
                        this.Information("读卡成功，当前读取内容为：" + result);
                        if (rdbSavePas.IsChecked.Value)
                        {
                            Singleton<AppConfig>.Instance.DeafaltPassword = txtPwd.Text.Trim();
                        }
                    }
                    else
                    {
                        // Blank content with no msg is treated as an empty card; otherwise msg is
                        // shown as the read error.
                        if (string.IsNullOrEmpty(msg))
                        {
                            this.Information("此卡为空卡!");
                            txtPwd.Focus();
                        }
                        else
                        {
                            this.Error(string.IsNullOrWhiteSpace(msg) ? "读卡失败!" : msg);
                        }
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "");
                this.Error(exc.Message);
                txtPwd.Focus();
            }
        }
    }
}
