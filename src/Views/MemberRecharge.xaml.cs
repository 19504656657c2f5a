/*
 * Runs a member top-up window. A number entered in an InputNo dialog is looked up and checked, and
 * the paid amount in txtRealAmount becomes a recharge amount plus a present. Deposit checks both
 * amounts against the MemberSetting before saving through IMemberService. When the save succeeds
 * and the reader is a CardReader_MF_RF35LT, the encrypted new balance is written to the card. The
 * service, setting and reader are fields shared by all handlers, and each lookup or deposit
 * replaces the view model bound as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.ViewModels;
using EVMETOR.Food.Tools.CardReader;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// Interaction logic for MemberRecharge.xaml
    /// </summary>
    public partial class MemberRecharge : Window
    {


        public MemberRechargeViewModel ViewModel
        {
            get { return this.DataContext as MemberRechargeViewModel; }
            set { this.DataContext = value; }
        }

        private IMemberService _memberService = null;
        private ICardReader _cardReader = null;
        private MemberSetting _setting = null;

        public MemberRecharge()
        {
            InitializeComponent();
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();

            // The recharge amount is typed by hand only when it need not equal the paid amount and
            // no present is added; otherwise the LostFocus handler below fills it.
            if (!_setting.DepositEqualsReal 
                && !_setting.EnableDepositPresent)
            {
                txtRechargeAmount.IsReadOnly = false;
            }

            // LoadReader signals failure by returning null and filling msg; the window then shows
            // msg and closes, so Deposit uses _cardReader without a null check.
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

            // Recomputes the amounts when the paid amount loses focus. Non-decimal text resets the
            // recharge amount to 0.00, and with no member loaded the paid amount is copied as is.
            // Otherwise the recharge amount is the paid amount plus the service's present, and the
            // after balance adds the member's balance; paid 100, present 20 and balance 50 give
            // 120 and 170.
            this.txtRealAmount.LostFocus += (s, e) =>
            {
                if (ViewModel == null) { return; }
                if (!Core.Extensions.IsDecimal(txtRealAmount.Text, false))
                {
                    txtRechargeAmount.Text = "0.00";
                    return;
                }
                if (ViewModel.Member == null)
                {
                    txtRechargeAmount.Text = txtRealAmount.Text;
                    return;
                }
                var present =
                    _memberService.CalcatuePresentAmount(ViewModel.Member, Convert.ToDecimal(txtRealAmount.Text));
                ViewModel.RechargeAmount = present + Convert.ToDecimal(txtRealAmount.Text);
                txtRechargeAmount.Text = ViewModel.RechargeAmount.ToString();

                ViewModel.AfterAmount = ViewModel.Member.Balance + ViewModel.RechargeAmount;
                txtAfterBalance.Text = ViewModel.AfterAmount.ToString();
                txtPresentAmount.Text = present.ToString();
            };
            this.txtRealAmount.Focus();
        }



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            switch (btn.Name)
            {
                case "btnClose": this.Close(); break;
                case "btnDeposit": this.Deposit(); break;
                case "btnReadCard": this.ReadCard(); break;
            }
        }

        /// <summary>
        /// Takes the member number from the InputNo dialog, not from _cardReader, and fetches the
        /// member from the service.
        /// </summary>
        private void ReadCard()
        {
            string memberNo = string.Empty;

            InputNo inputNow = new InputNo(null);
            inputNow.Owner = Window.GetWindow(this);

            if (inputNow.ShowDialog() == true)
            {
                memberNo = inputNow.InputText;
                var member = _memberService.GetMemberByNo(memberNo);
                if (member == null)
                {
                    Extensions.Error(this, String.Format("找不到编号:{0}的会员资料!", memberNo));
                    return;
                }
                // Checks run in order, and the first failure shows its message and keeps the
                // current view model: a status code that is set and is not 2, 3 or 4, a valid date
                // not before today, Attribute "2", and CardFlag Y or O.
                if (String.IsNullOrEmpty(member.StatusCode))
                {
                    Extensions.Error(this, "非本公司卡或无效卡！");
                    return;
                }
                if (member.StatusCode.Equals("2"))
                {
                    Extensions.Error(this, "此卡状态为止付状态，不能充值!");
                    return;
                }
                if (member.StatusCode.Equals("3"))
                {
                    Extensions.Error(this, "此卡状态为挂失状态，不能充值!");
                    return;
                }
                if (member.StatusCode.Equals("4"))
                {
                    Extensions.Error(this, "此卡状态为作废状态，不能充值!");
                    return;
                }
                if (member.ValidDate.Date < DateTime.Now.Date)
                {
                    Extensions.Error(this, "此卡已经超过有效期！");
                    return;
                }
                if (!member.Attribute.Equals("2"))
                {
                    Extensions.Error(this, "非充值卡会员,不能充值!");
                    return;
                }
                if (!member.CardFlag.Equals("Y") && !member.CardFlag.Equals("O"))
                {
                    Extensions.Error(this, $"会员:{member.No}还未发卡,不能充值!");
                    return;
                }
                // A new view model replaces the old one so nothing from a previous member carries
                // over.
                ViewModel = new MemberRechargeViewModel()
                {
                    Member = member,
                    PaymentModes =_setting.MemberPaymentModes,
                    PayMode=_setting.DefaultPayMode,
                    OperDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                };
                txtRealAmount.Focus();
                txtRealAmount.SelectAll();
            }
        }

        /// <summary>
        /// Nothing is saved until every rule passes, in order: a loaded member, valid bindings in
        /// grid, no negative amount, equal amounts under DepositEqualsReal, no zero amount unless
        /// AllowZeroAmount, the MaxRechargeLimit, and a recharge amount not below the paid amount.
        /// </summary>
        private void Deposit()
        {
            if (ViewModel == null || ViewModel.Member == null || String.IsNullOrEmpty(ViewModel.Member.No))
            {
                Extensions.Information(this, "请先读卡!"); return;
            }
            if (!Extensions.CheckSummaryValidation(this.grid))
            {
                Extensions.Error(this, "输入的数据有误,请先修改正确后再充值!"); return;
            }
            if (ViewModel.RealAmount < 0 || ViewModel.RechargeAmount < 0)
            {
                Extensions.Information(this, "充值金额或实收金额不能为负数!"); return;
            }
            if (_setting.DepositEqualsReal
                && ViewModel.RealAmount != ViewModel.RechargeAmount)
            {
                Extensions.Error(this, "当前设置下,充值金额必需与实收金额相等!");
                txtRechargeAmount.Focus();
                return;
            }
            if (!_setting.AllowZeroAmount
                && (ViewModel.RechargeAmount == 0 || ViewModel.RealAmount == 0))
            {
                Extensions.Error(this, "当前设置下,充值金额与实收金额不能为零!");
                return;
            }
            // A limit of 0 means no limit; with a limit of 500, a recharge of 500 passes and
            // 500.01 is refused.
            if (ViewModel.RechargeAmount > _setting.MaxRechargeLimit
                && _setting.MaxRechargeLimit != 0)
            {
                Extensions.Error(this, "充值金额超过最大充值额度限制!");
                return;

            }
            if (ViewModel.RechargeAmount < ViewModel.RealAmount)
            {
                Extensions.Error(this, "充值金额不能小于实收金额!");
                return;
            }
            // The stored amount is read again and decrypted, with a missing value counting as 0,
            // then compared as text with the shown balance. A difference means the balance changed
            // since the lookup, and the user must reload.
            string curamt = _memberService.GetCardCuramount(ViewModel.Member.No);
            if (curamt == null || curamt == "")
            {
                curamt = "0";
            }
            if (curamt!="")
            {
                var main_amount = Food.Tools.Utils.SIEncrypt.DecryptAmount(curamt).ToString();
                if (txtBalance.Text != main_amount)
                {
                    Extensions.Information(this, "会员余额信息有更新,请重新加载!");
                    return;
                }
            }
            
            //更新会员
            btnDeposit.IsEnabled = false;
            string message = "";
            // The button stays disabled while the service saves, and each path after this
            // re-enables it.
            var result = _memberService.MemberDeposit(ViewModel, ref message);
            if (!result)
            {
                Extensions.Error(this, message);
                btnDeposit.IsEnabled = true;
                return;
            }

            //写MAKER
            var cfg = Core.Singleton<AppConfig>.Instance;
            // The card is touched only after the database save. A disconnected reader is connected
            // first, the DCRF32 with SettingPort converted to a short and other readers with Port.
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
            // Only a CardReader_MF_RF35LT gets the after balance written; for other readers,
            // connected or not, result keeps the true from MemberDeposit.
            if (_cardReader.IsConnected)
            {
                if (_cardReader is CardReader_MF_RF35LT)
                {
                    string v_money = Tools.Utils.SIEncrypt.EncryptAmount(ViewModel.AfterAmount);
                    result = _cardReader.WriteData(_setting.SectorAddress, _setting.BalanceAddress, _setting.ICCardPassword, v_money, ref message);
                }
            }
            else if (_cardReader is CardReader_MF_RF35LT)
            {
                result = false;
                message = "设备连接失败!";
            }

            btnDeposit.IsEnabled = true;
            if (result)
            {
                Extensions.Information(this, "会员充值成功!");
            }
            else
            {
                // The deposit is already saved, so a failed card write is reported as a partial
                // success carrying the reader message.
                Extensions.Error(this, "会员充值成功,但卡内余额未更新:" + message);
            }
            // A null Member makes Deposit refuse to run until another member is looked up.
            ViewModel = new MemberRechargeViewModel()
            {
                Member = null,
                PaymentModes = _setting.MemberPaymentModes,
                PayMode = _setting.DefaultPayMode,
                OperDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };
        }

        /// <summary>
        /// Enter moves focus to the next control, which also fires the recalculation when leaving
        /// txtRealAmount.
        /// </summary>
        private void winMemberRecharge_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                UIElement ue = e.OriginalSource as UIElement;
                ue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
