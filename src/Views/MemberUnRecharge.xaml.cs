/*
 * Runs a window that reverses a member's most recent deposit. A member number, typed or read from
 * the card, is checked by QueryMember, which loads the member and the last deposit record into a
 * new view model. UnDeposit then asks IMemberService to reverse that record and, for a
 * CardReader_MF_RF35LT, writes the record's CurrentBalance back to the card. The service, setting
 * and reader are shared fields, with the reader loaded once the window has loaded. chkClear
 * decides whether the form is reset or queried again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.ViewModels;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.CardReader;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// Interaction logic for MemberUnRecharge.xaml
    /// </summary>
    public partial class MemberUnRecharge : Window
    {
        /// <summary>
        /// Returns null when DataContext is unset or of another type; replacing it rebinds the
        /// whole form.
        /// </summary>
        public MemberRechargeViewModel ViewModel
        {
            get { return this.DataContext as MemberRechargeViewModel; }
            set { this.DataContext = value; }
        }

        private IMemberService _memberService = null;
        private ICardReader _cardReader = null;

        private MemberSetting _setting = null;

        public MemberUnRecharge()
        {
            InitializeComponent();
            // LoadReader signals failure by returning null and filling msg; the window then shows
            // msg and closes, so ReadCard and UnDeposit use _cardReader without a null check.
            this.Loaded += (s, e) =>
            {
                string msg = "";
                _cardReader = Core.Singleton<AppConfig>.Instance.LoadReader(ref msg);
                if (_cardReader == null)
                {
                    Extensions.Error(this, msg);
                    this.Close();
                }
            };
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();

            // The empty MemberInfo lets ReadCard assign Member.No before any query. Its empty No
            // also makes UnDeposit refuse to run until a query succeeds.
            ViewModel = new MemberRechargeViewModel()
            {
                Member = new MemberInfo()
            , PaymentModes = _setting.MemberPaymentModes
            , PayMode = _setting.DefaultPayMode
                ,OperDate=DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };
            this.txtMemberNo.Focus();
        }

        /// <summary>
        /// Enter in the member number box runs the query; anywhere else it moves focus to the next
        /// control.
        /// </summary>
        private void winMemberUnDeposit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (this.txtMemberNo.IsFocused)
                {
                    QueryMember();
                    return;
                }
                UIElement ue = e.OriginalSource as UIElement;
                ue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            switch (btn.Name)
            {
                case "btnClose": this.Close(); break;
                case "btnUnDeposit": this.UnDeposit(); break;
                case "btnReadCard": this.ReadCard(); break;
                case "btnQuery": this.QueryMember(); break;
            }
        }

        /// <summary>
        /// The button is disabled at the start and each exit path re-enables it. LastDeposit is set
        /// only by QueryMember, so a reversal needs a successful query first.
        /// </summary>
        private void UnDeposit()
        {
            btnUnDeposit.IsEnabled = false;
            if (ViewModel == null || ViewModel.Member == null || String.IsNullOrEmpty(ViewModel.Member.No))
            {
                Extensions.Information(this, "请先读卡!");
                btnUnDeposit.IsEnabled = true;
                return;
            }
            if (ViewModel.LastDeposit == null)
            {
                Extensions.Information(this, "没有充值记录,不能反充值!");
                btnUnDeposit.IsEnabled = true;
                return;
            }

            string message = string.Empty;
            // The database reversal comes first, and the card is touched only when it succeeds.
            var result = _memberService.MemberUnDeposit(ViewModel.LastDeposit, ref message);
            if (!result)
            {
                Extensions.Error(this, message);
                btnUnDeposit.IsEnabled = true;
                return;
            }

            //写MAKER
            var cfg = Core.Singleton<AppConfig>.Instance;
            // Only a CardReader_MF_RF35LT is written, and it connects through Port; for any other
            // reader, result keeps the true from the service call and success is reported.
            if (_cardReader is CardReader_MF_RF35LT)
            {
                if (!_cardReader.IsConnected)
                {
                    _cardReader.Connect(cfg.CardReaderSetting.Port, cfg.CardReaderSetting.SettingBaud);
                }
                if (_cardReader.IsConnected)
                {
                    // The value written is CurrentBalance of the record loaded by QueryMember,
                    // encrypted with the same SIEncrypt.EncryptAmount the recharge window uses.
                    string v_money = Food.Tools.Utils.SIEncrypt.EncryptAmount(ViewModel.LastDeposit.CurrentBalance);
                    result = _cardReader.WriteData(_setting.SectorAddress, _setting.BalanceAddress, _setting.ICCardPassword, v_money, ref message);
                }
                else
                {
                    result = false;
                    message = "设备连接失败!";
                }
            }

            btnUnDeposit.IsEnabled = true;
            if (result)
            {
                Extensions.Information(this, "会员反充值成功!");
            }
            else
            {
                // The reversal is already saved, so a failed card write is reported as a partial
                // success carrying the reader message.
                Extensions.Error(this, "会员反充值成功,但卡内余额未更新:" + message);
            }

            // When checked, the form resets to an empty member. When unchecked, QueryMember runs
            // again on the number still in txtMemberNo, reloading the member and its latest
            // deposit record.
            if (chkClear.IsChecked.Value)
            {
                ViewModel = new MemberRechargeViewModel()
                {
                    Member = new MemberInfo()
                , PaymentModes = _setting.MemberPaymentModes
                , PayMode = _setting.DefaultPayMode
                    ,
                    OperDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                };
                this.txtMemberNo.Focus();
            }
            else
            {
                this.QueryMember();
            }
        }

        /// <summary>
        /// Reads the member number from the card and hands it to QueryMember. A disconnected reader
        /// is connected on demand, the DCRF32 with SettingPort as a short and others with Port. A
        /// reader that is still disconnected ends the read with an error.
        /// </summary>
        private void ReadCard()
        {
            string memberNo = string.Empty;
            try
            {
                var cfg = Core.Singleton<AppConfig>.Instance;

                if (!_cardReader.IsConnected)
                {
                    if (_cardReader is CardReader_DCRF32)
                    {
                        _cardReader.Connect(Convert.ToInt16(cfg.CardReaderSetting.SettingPort), cfg.CardReaderSetting.SettingBaud);
                    }
                    else
                    {
                        _cardReader.Connect(cfg.CardReaderSetting.Port, cfg.CardReaderSetting.SettingBaud);
                    }
                }
                if (!_cardReader.IsConnected)
                {
                    Extensions.Error(this, "设备连接失败!");
                    return;
                }
                // The DCRF32 returns the number as plain text from IdAddress, and NUL padding is
                // trimmed from both ends. An empty result means a blank card unless the reader
                // gave a message.
                if (_cardReader is CardReader_DCRF32)
                {
                    string msg2 = "";
                    memberNo = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref msg2);
                    if (string.IsNullOrEmpty(memberNo))
                    {
                        if (String.IsNullOrEmpty(msg2))
                        {
                            Extensions.Information(this, "此卡为空卡!");
                        }
                        else
                        {
                            Extensions.Error(this, msg2);
                        }
                        return;
                    }
                    memberNo = memberNo.Trim('\0');
                }
                // Mifare One data goes through pbDecrypt before the emptiness check, so the check
                // and the NUL trim apply to the decrypted value.
                if (_cardReader is MifareOneCardReader)
                {
                    string msg2 = "";
                    memberNo = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref msg2);
                    memberNo = SIEncrypt.pbDecrypt(memberNo);
                    if (string.IsNullOrEmpty(memberNo))
                    {
                        if (String.IsNullOrEmpty(msg2))
                        {
                            Extensions.Information(this, "此卡为空卡!");
                        }
                        else
                        {
                            Extensions.Error(this, msg2);
                        }
                        return;
                    }
                    memberNo = memberNo.Trim('\0');
                }
                // SLE4442 and SLE4428 cards are read from address 0,0. Only the first
                // space-separated token is decrypted; its last character is dropped, and the rest
                // is cut to its first 32 characters and trimmed. For example, a decrypted "M001X"
                // becomes "M001", and a 40-character result keeps its first 32 characters.
                if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                {
                    string msg2 = "";
                    var temp = _cardReader.ReadData(0, 0, _setting.ICCardPassword, ref msg2);
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        memberNo =
                            temp.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                        memberNo = memberNo ?? string.Empty;
                        memberNo = SIEncrypt.pbDecrypt(memberNo);
                        if (memberNo.Length > 0) memberNo = memberNo.Remove(memberNo.Length - 1);
                        memberNo = memberNo.PadLeft(32).Substring(0, 32).Trim();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(msg2))
                        {
                            Extensions.Information(this, "此卡为空卡!");
                        }
                        else
                        {
                            Extensions.Error(this, String.IsNullOrWhiteSpace(msg2) ? "读卡失败!" : msg2);
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Extensions.Error(this, ex.Message);
                MessageBox.Show(ex.Message);
                return;
            }

            // A reader type matched by none of the branches leaves memberNo empty, so nothing is
            // queried.
            if (!string.IsNullOrEmpty(memberNo))
            {
                ViewModel.Member.No = memberNo;
                txtMemberNo.Text = memberNo;
                QueryMember();
            }

        }

        /// <summary>
        /// Looks up the trimmed number from txtMemberNo and checks, in order: a status code that is
        /// set and is not 2, 3 or 4, a valid date not before today, Attribute "2", CardFlag Y or O,
        /// and then a last deposit record. Each failure shows a message, refocuses and selects the
        /// number for retyping, and leaves the current view model as it was.
        /// </summary>
        private void QueryMember()
        {
            string memberNo = this.txtMemberNo.Text.Trim();
            if (String.IsNullOrEmpty(memberNo))
            {
                Extensions.Error(this, "请输入会员编号查询！");
                txtMemberNo.Focus();
                return;
            }
            var member = _memberService.GetMemberByNo(memberNo);
            if (member == null)
            {
                Extensions.Error(this, String.Format("找不到编号:{0}的会员资料!", memberNo));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();

                return;
            }
            if (String.IsNullOrEmpty(member.StatusCode))
            {
                Extensions.Error(this, String.Format("会员[{0}],会员状态异常,非本公司卡或无效卡！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            if (member.StatusCode.Equals("2"))
            {
                Extensions.Error(this, String.Format("会员[{0}],此卡状态为止付状态，不能反充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            if (member.StatusCode.Equals("3"))
            {
                Extensions.Error(this, String.Format("会员[{0}],此卡状态为挂失状态，不能反充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            if (member.StatusCode.Equals("4"))
            {
                Extensions.Error(this, String.Format("会员[{0}],此卡状态为作废状态，不能反充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            if (member.ValidDate.Date < DateTime.Now.Date)
            {
                Extensions.Error(this, String.Format("会员[{0}],此卡已经超过有效期，不能反充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            if (!member.Attribute.Equals("2"))
            {
                Extensions.Error(this, String.Format("会员[{0}],非充值卡会员，不能反充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            if (!member.CardFlag.Equals("Y") && !member.CardFlag.Equals("O"))
            {
                Extensions.Error(this, $"会员:{member.No}还未发卡,不能反充值!");
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }
            // GetLastDepositRecord supplies the record that UnDeposit reverses; without one there
            // is nothing to undo.
            var lastRecharge = _memberService.GetLastDepositRecord(member.No);
            if (lastRecharge == null)
            {
                Extensions.Information(this, "该会员没有充值记录,不需要反充值!");
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
                return;
            }

            // The amounts and pay mode are copied from the last record for display, while
            // LastDeposit keeps the record itself, which is what UnDeposit hands to the service.
            this.ViewModel = new MemberRechargeViewModel()
            {
                Member = member,
                LastDeposit = lastRecharge,
                RealAmount = lastRecharge.RealAmount,
                RechargeAmount = lastRecharge.DepositAmount,
                PaymentModes = _setting.MemberPaymentModes,
                PayMode = lastRecharge.PayModeNo,
                OperDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };
            this.txtRealAmount.Focus();
            this.txtRealAmount.SelectAll();
        }
    }
}
