/*
 * A test window that drives the configured card reader directly. The constructor fetches the
 * member setting, which supplies the sector, ID and balance addresses, and resolves the reader
 * through AppConfig.LoadReader. Each button handler then calls the reader against those addresses.
 * The reader reports its traffic through the DebugRefreshUI callback, which appends lines to the
 * text box on the UI thread. Issuing a card moves the sector from the all-F key to the fixed new
 * password and writes an ID and a zero balance. Clearing blanks the ID and puts the all-F key
 * back, so each reverses the other.
 */
using EVMETOR.Core;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVMETOR.Food.Tools
{
    /// <summary>
    /// DebugView.xaml 的交互逻辑
    /// </summary>
    public partial class DebugView : Window
    {
        /// <summary>
        /// Stays null when LoadReader fails; every handler checks it first, so the window stays
        /// open but does nothing.
        /// </summary>
        ICardReader _cardReader = null;
        IMemberService _memberService = null;
        /// <summary>
        /// Supplies the sector and block addresses for every card operation; the handlers assume it
        /// is non-null.
        /// </summary>
        MemberSetting _setting = null;
        /// <summary>
        /// 新的ID卡指定的密码
        /// </summary>
        string _newPwd = "123456";
        public DebugView()
        {
            InitializeComponent();
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();
            AppConfig config = Singleton<AppConfig>.Instance;
            string errMsg = "";
            if (_cardReader == null)
            {
                // On failure LoadReader fills errMsg with the reason, which is shown here; the
                // early return leaves the debug callback unset.
                _cardReader = config.LoadReader(ref errMsg);
                if (_cardReader == null)
                {
                    this.Error(errMsg);
                    return;
                }
            }
            // DisplayMsg marshals through the Dispatcher, so the reader may call it from any
            // thread.
            _cardReader.DebugRefreshUI = DisplayMsg;
        }
        /// <summary>
        /// 用于调试的消息显示
        /// </summary>
        /// <param name="msg"></param>
        public void DisplayMsg(string msg)
        {
            // BeginInvoke queues the append without blocking the caller, and posts at the same
            // priority run in order, so lines keep the order they were sent in.
            this.Dispatcher.BeginInvoke(new Action<string>((ss) =>
            {
                txtMsg.AppendText(string.Format("{0}{1}", ss, Environment.NewLine));
                txtMsg.ScrollToEnd();
                // Moving the caret to the end keeps the newest line in view.
                txtMsg.CaretIndex = txtMsg.Text.Length;  
            }), msg);
            
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_cardReader == null)
                return;
            AppConfig config = Singleton<AppConfig>.Instance;
            if (!_cardReader.IsConnected)
            {
                _cardReader.Connect(config.CardReaderSetting.Port, config.CardReaderSetting.SettingBaud);
            }
            // IsConnected is read again here, and that second reading alone decides whether the
            // failure message is shown.
            if (!_cardReader.IsConnected)
            {
                this.Error("设备连接失败!");
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            if (_cardReader == null)
                return;
            string errMsg = "";
            // The read data and errMsg are not shown; only what the reader sends through its debug
            // callback appears.
            _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, "FFFFFF", ref errMsg);
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (_cardReader == null)
                return;
            string errMsg = "";
            _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, "FFFFFF", "123456789", ref errMsg);
        }

        private void btnMakeCard_Click(object sender, RoutedEventArgs e)
        {
            if (_cardReader == null)
                return;
            string errMsg = "";
            // Issuing step one: only a card still on the all-F key takes the new password, and a
            // failure stops before any data is written.
            bool suc = _cardReader.ChangePassword(_setting.SectorAddress, "FFFFFFFFFFFF", _newPwd, _newPwd, ref errMsg);
            if (!suc)
            {
                this.Error(string.IsNullOrWhiteSpace(errMsg) ? "写密码失败!只有出厂原始密码才能写密码!" : errMsg);
                return;
            }
            // Every card issued here gets this same fixed ID string.
            string cardId = "D5xYZozHRWX";
            suc = _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, _newPwd, cardId, ref errMsg);
            if (!suc)
            {
                this.Error("卡号写入失败:" + errMsg);
                return;
            }

            // The balance is stored in the form SIEncrypt produces, so a new card starts at 0.00
            // in that form, not as plain text.
            string blankAmount = SIEncrypt.EncryptAmount(0.00M);
            suc = _cardReader.WriteData(_setting.SectorAddress, _setting.BalanceAddress, _newPwd, blankAmount, ref errMsg);
            if (!suc)
            {
                this.Error("余额写入失败:" + errMsg);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_cardReader == null)
                return;
            string errMsg = "";
            // Overwrites the ID block with 32 spaces using the new password, so this succeeds only
            // on a card that was issued with it.
            bool suc = _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, _newPwd, " ".PadLeft(32,' '), ref errMsg);
            if (!suc)
            {
                this.Error(string.IsNullOrWhiteSpace(errMsg) ? "数据清除失败!" : errMsg);
                return;
            }
            // Reset so text left by the first write does not carry into the password change.
            errMsg = string.Empty;
            // Puts the all-F key back, which returns the card to the state btnMakeCard_Click
            // expects.
            suc = _cardReader.ChangePassword(_setting.SectorAddress, _newPwd, "FFFFFFFFFFFF", "FFFFFFFFFFFF", ref errMsg);
            if (!suc)
            {
                this.Error(string.IsNullOrWhiteSpace(errMsg) ? "卡密码清除失败!" : errMsg);
            }
        }
    }
}
