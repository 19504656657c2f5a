/*
 * A WPF window for topping up a member's stored-value card. The member is found either by number
 * typed into the member box or by a number read from a card reader, and is checked against status,
 * expiry, card type and issue flag before anything else happens. QueryMember builds a fresh view
 * model and calls GetUseablePlan, which shows either a paged list of recharge plans or an
 * on-screen keypad for free entry of amounts. The amount boxes' lost-focus handlers keep the gift
 * amount and the balance after recharge in step. Deposit then validates against the member
 * settings, saves through the member service and, for one reader type, writes the new balance back
 * to the card. The fields `focus`, `_currentDetailPlan` and the plan paging fields are shared by
 * the keypad, the plan list and the deposit path.
 */
namespace EVMETOR.Food.Tools.Views
{
    using EVMETOR.Core;
    using EVMETOR.Food.Tools;
    using EVMETOR.Food.Tools.Business;
    using EVMETOR.Food.Tools.CardReader;
    using EVMETOR.Food.Tools.Models;
    using EVMETOR.Food.Tools.Utils;
    using EVMETOR.Food.Tools.ViewModels;
    using EVMETOR.Food.Tools.Views.UC;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MemberRechargeNew : Window
    {
        /// <summary>
        /// Stored in and read from the window's DataContext; the `as` cast yields null if the
        /// DataContext holds any other type, which is why several handlers check for null first.
        /// </summary>
        public MemberRechargeNewViewModel ViewModel
        {
            get { return this.DataContext as MemberRechargeNewViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Created in the constructor; its settings snapshot is read once there and kept in
        /// `_setting` for the window's lifetime.
        /// </summary>
        private IMemberService _memberService = null;
        /// <summary>
        /// Assigned only in the Loaded handler, so code that uses it depends on Loaded having run
        /// without closing the window.
        /// </summary>
        private ICardReader _cardReader = null;
        private MemberSetting _setting = null;
        /// <summary>
        /// Index of the text box the on-screen keypad writes to: 0 member number, 1 real amount, 2
        /// recharge amount, 3 remark. Each box's LostFocus handler sets it, so it holds the box
        /// that most recently lost focus.
        /// </summary>
        private int focus = 0;
        /// <summary>
        /// Set to true in GetUseablePlan when the CustPresent setting is on. No shown code sets it
        /// back to false, so once set it stays true while the window is open.
        /// </summary>
        private bool _IsUseAutoPlan = false;
        /// <summary>
        /// The mode currently shown: true means keypad and editable amounts, false means the plan
        /// list. It is toggled by lbChange_MouseDown and set by GetUseablePlan.
        /// </summary>
        private bool _isAutoPlan = false;
        /// <summary>
        /// The plan chosen in the list and sent with the deposit. Null means the amounts were
        /// entered by hand and no bonus points are granted.
        /// </summary>
        private BasicPlanDetailModel _currentDetailPlan = null;
        /// <summary>
        /// Number of plans shown on one page of the plan list.
        /// </summary>
        private int _planPageSize = 5;
        /// <summary>
        /// Ceiling of plan count divided by page size, used for wrap-around paging; it is not
        /// updated when the plan list is empty.
        /// </summary>
        private int _planPageCount = 1;
        /// <summary>
        /// Zero-based page index; reset to 0 each time plans are reloaded.
        /// </summary>
        private int _planPageIndex = 0;
        public MemberRechargeNew()
        {
            InitializeComponent();
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();

            // The recharge box starts editable only when both the deposit-equals-real rule and
            // deposit presents are switched off; otherwise it stays read-only until
            // PlanChangeRefresh changes it.
            if (_setting.DepositEqualsReal == false && _setting.EnableDepositPresent==false) txtRechargeAmount.IsReadOnly = false;
            // Fallback pay mode code used only when the settings give none.
            string defaultMode = "ZU";
            if (!string.IsNullOrEmpty(_setting.DefaultPayMode))
                defaultMode = _setting.DefaultPayMode;

            ViewModel = new MemberRechargeNewViewModel()
            {  
                Member = new MemberInfo(),
                MarkId = "",
                MemberMarkIds = _setting.MemberMarkIds,
                PaymentModes = _setting.MemberPaymentModes,
                PayMode= defaultMode,
                OperDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };

            // The reader is loaded on Loaded rather than in the constructor so that a failure can
            // show its message and then close a window that already exists.
            this.Loaded += (s, e) =>
            {
                string outMsg = "";
                // LoadReader reports the reason for a failure through outMsg, which is what the
                // user sees if the reader comes back null.
                _cardReader = Singleton<AppConfig>.Instance.LoadReader(ref outMsg);
                if (_cardReader == null)
                {
                    this.Error(outMsg);
                    this.Close();
                }
            };

            // These handlers record the last box left into `focus` and, for the two amount boxes,
            // recompute the derived amounts.
            this.txtRealAmount.LostFocus += txtRealAmount_LostFocus;
            this.txtRechargeAmount.LostFocus += txtRechargeAmount_LostFocus;
            this.txtRemark.LostFocus += txtRemark_LostFocus;
            this.txtMemberNo.LostFocus += TxtMemberNo_LostFocus;
            txtMemberNo.Focus();
            // The plan list and the keypad report clicks through these delegates rather than
            // through events.
            this.ucplan.lbClickAction = PlanSelected;
            this.ucboard.btnClickAction = NumBoardClick;
            // The mode-switch label stays hidden until GetUseablePlan finds both plans and custom
            // entry allowed.
            lbChange.Visibility = Visibility.Collapsed;
        }

        private void TxtMemberNo_LostFocus(object sender, RoutedEventArgs e)
        {
            this.focus = 0;
        }

        private void txtRemark_LostFocus(object sender, RoutedEventArgs e)
        {
            this.focus = 3;
        }

        /// <summary>
        /// Derives the gift amount as recharge minus real. For example, recharge 120 and real 100
        /// show 20.00, while recharge 80 and real 100 show 0.00, because a negative difference is
        /// shown as zero.
        /// </summary>
        private void txtRechargeAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            this.focus = 2;
            if (this.ViewModel == null)
            {
                return;
            }
            // An empty box counts as 0, so clearing either box does not raise a parse error.
            decimal presentAmount = 0M, rechargeAmount = 0M, realAmount;
            try
            {
                if (!string.IsNullOrWhiteSpace(this.txtRechargeAmount.Text.Trim()))
                {
                    rechargeAmount = decimal.Parse(this.txtRechargeAmount.Text.Trim());
                }
                realAmount = 0M;
                if (!string.IsNullOrWhiteSpace(this.txtRealAmount.Text.Trim()))
                {
                    realAmount = decimal.Parse(this.txtRealAmount.Text.Trim());
                }
                presentAmount = rechargeAmount - realAmount;
                if (presentAmount >= 0)
                {
                    this.txtPresentAmount.Text = presentAmount.ToString("0.00");
                }
                else
                {
                    this.txtPresentAmount.Text = "0.00";
                }
            }
            catch
            {
                // Any parse error puts 0 in the recharge box, selects it for retyping and returns
                // before the view model is updated, so RechargeAmount and the after-balance keep
                // their previous values.
                this.txtRechargeAmount.Focus();
                this.txtRechargeAmount.Text = "0";
                this.txtRechargeAmount.SelectAll();
                return;
            }
            // The after-balance uses the recharge amount, gift included. A balance of 50 with a
            // recharge of 120 shows 170.
            this.ViewModel.RechargeAmount = rechargeAmount;
            //设置充值后的余额
            this.ViewModel.AfterAmount = this.ViewModel.Member.Balance + this.ViewModel.RechargeAmount;
            this.txtAfterBalance.Text = this.ViewModel.AfterAmount.ToString();
        }

        /// <summary>
        /// For free entry, the recharge amount simply follows the real amount and the gift becomes
        /// zero. Typing 100 sets the recharge to 100 and the after-balance to the balance plus 100.
        /// </summary>
        private void txtRealAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            this.focus = 1;
            if(this.ViewModel == null)
                return;

            // A non-numeric real amount resets only the recharge box text and leaves the view
            // model untouched.
            if (!this.txtRealAmount.Text.IsDecimal(false))
            {
                this.txtRechargeAmount.Text = "0.00";
                return;
            }

            // Without a member there is no balance to add to, so only the text boxes are mirrored.
            if (this.ViewModel.Member == null)
            {
                txtRechargeAmount.Text = txtRealAmount.Text;
                this.txtPresentAmount.Text = "0.00";
            }
            else
            {
                decimal realAmount = 0M;
                if (!string.IsNullOrWhiteSpace(this.txtRealAmount.Text.Trim()))
                {
                    realAmount=decimal.Parse(this.txtRealAmount.Text.Trim());
                }
                this.ViewModel.RechargeAmount = realAmount;
                this.txtRechargeAmount.Text = this.ViewModel.RechargeAmount.ToString();
                //设置充值后的余额
                this.ViewModel.AfterAmount = this.ViewModel.Member.Balance + this.ViewModel.RechargeAmount;
                this.txtAfterBalance.Text = this.ViewModel.AfterAmount.ToString();
                this.txtPresentAmount.Text = decimal.Zero.ToString();
            }
            // An editable recharge box means the amounts were typed by hand, so any earlier plan
            // selection is dropped and will not be sent with the deposit.
            if (!this.txtRechargeAmount.IsReadOnly)
            {
                _currentDetailPlan = null;
            }
        }

        /// <summary>
        /// Dispatches on the clicked button's Name; a button whose name is not listed does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnClose":
                    this.Close();
                    break;
                case "btnQuery":
                    this.QueryMember();
                    break;
                case "btnDeposit":
                    this.Deposit();
                    break;
                case "btnReadCard":
                    this.ReadCard();
                    break;
            }
        }
        /// <summary>
        /// 读取IC卡卡号
        /// </summary>
        private void ReadCard()
        {
            // Stays empty unless one of the reader-type branches below sets it. For a reader type
            // none of them matches, the method ends without querying.
            string cardNo =string.Empty;
            try
            {
                var config = Singleton<AppConfig>.Instance;
                // Connects on demand. This reader type takes its port from SettingPort converted
                // to a short, while the others use Port.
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
                // A second check, because Connect gives no result here and only IsConnected tells
                // whether it worked.
                if (!_cardReader.IsConnected)
                {
                    this.Error("设备连接失败!");
                    return;
                }
                else
                {
                    // An empty read is shown as an information notice when the reader gave no
                    // error text, and as an error otherwise.
                    if (_cardReader is CardReader_DCRF32)
                    {
                        int sectorAddress = _setting.SectorAddress;
                        int IdAddress = _setting.IdAddress;
                        string outErrMsg = "";
                        cardNo = _cardReader.ReadData(sectorAddress, IdAddress, _setting.ICCardPassword, ref outErrMsg);
                        if (string.IsNullOrEmpty(cardNo))
                        {
                            if (string.IsNullOrEmpty(outErrMsg)) this.Information("此卡为空卡!");
                            else this.Error(outErrMsg);
                            return;
                        }
                        // Trailing or leading NUL characters from the card block are stripped so
                        // the number matches the stored member number.
                        cardNo = cardNo.Trim('\0');
                    }

                    // The same read as above, except the block content is decrypted before the
                    // empty check, so a block that decrypts to nothing also counts as an empty
                    // card.
                    if (_cardReader is MifareOneCardReader)
                    {
                        int sectorAddress = _setting.SectorAddress;
                        int IdAddress = _setting.IdAddress;
                        string outErrMsg = "";
                        cardNo = _cardReader.ReadData(sectorAddress, IdAddress, _setting.ICCardPassword, ref outErrMsg);
                        cardNo = SIEncrypt.pbDecrypt(cardNo);
                        if (string.IsNullOrEmpty(cardNo))
                        {
                            if (string.IsNullOrEmpty(outErrMsg)) this.Information("此卡为空卡!");
                            else this.Error(outErrMsg);
                            return;
                        }
                        cardNo = cardNo.Trim('\0');
                    }

                    // These memory-card readers are read from address 0 and return space-separated
                    // data; only the first token carries the number.
                    if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                    {
                        string outErrMsg = "";
                        string cardData = _cardReader.ReadData(0, 0, _setting.ICCardPassword, ref outErrMsg);
                        if (!string.IsNullOrWhiteSpace(cardData))
                        {
                            // FirstOrDefault gives null if the data splits into no tokens, hence
                            // the fallback to an empty string before decryption.
                            cardNo = cardData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                            cardNo = cardNo ?? string.Empty;
                            cardNo = SIEncrypt.pbDecrypt(cardNo);
                            // After decryption the last character is dropped.
                            // PadLeft(32).Substring(0, 32).Trim() then keeps at most the first 32
                            // characters: "ABC" stays "ABC", and a 40-character value is cut to
                            // its first 32.
                            if (cardNo.Length > 0) cardNo = cardNo.Remove(cardNo.Length - 1);
                            cardNo = cardNo.PadLeft(32).Substring(0, 32).Trim();
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(outErrMsg)) this.Information("此卡为空卡!");
                            else this.Error(string.IsNullOrWhiteSpace(outErrMsg) ? "读卡失败!" : outErrMsg);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from connecting, reading or decrypting is logged and shown, and
                // the method returns without touching the member box.
                Logger.Error(ex, "");
                this.Error(ex.Message);
                MessageBox.Show(ex.Message);
                return;
            }

            // A read number is put into both the view model and the box, then goes through the
            // same lookup and checks as a typed number.
            if (!string.IsNullOrEmpty(cardNo))
            {
                this.ViewModel.Member.No = cardNo;
                this.txtMemberNo.Text = cardNo;
                this.QueryMember();
            }
        }
        /// <summary>
        /// Loads the member by the trimmed number and checks it in a fixed order. The first check
        /// that fails shows its message, refocuses and selects the member box, and leaves the
        /// current view model in place.
        /// </summary>
        private void QueryMember()
        {
            string memberNo = this.txtMemberNo.Text.Trim();
            if (string.IsNullOrEmpty(memberNo))
            {
                this.Error("请输入会员编号查询！");
                this.txtMemberNo.Focus();
                return;
            }

            // The status checks come first, so a member without a status code is rejected before
            // expiry, card attribute or card flag are looked at. Only Attribute "2" and CardFlag
            // "Y" or "O" are let through.
            MemberInfo member = _memberService.GetMemberByNo(memberNo);
            if (member == null)
            {
                this.Error(string.Format("找不到编号:{0}的会员资料!", memberNo));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (string.IsNullOrEmpty(member.StatusCode))
            {
                this.Error(string.Format("会员[{0}],会员状态异常,非本公司卡或无效卡！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (member.StatusCode.Equals("2"))
            {
                this.Error(string.Format("会员[{0}],此卡状态为止付状态，不能充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (member.StatusCode.Equals("3"))
            {
                this.Error(string.Format("会员[{0}],此卡状态为挂失状态，不能充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (member.StatusCode.Equals("4"))
            {
                this.Error(string.Format("会员[{0}],此卡状态为作废状态，不能充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (member.ValidDate.Date < DateTime.Now.Date)
            {
                this.Error(string.Format("会员[{0}],此卡已经超过有效期，不能充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (!member.Attribute.Equals("2"))
            {
                this.Error(string.Format("会员[{0}],非充值卡会员，不能充值！", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else if (!member.CardFlag.Equals("Y") && !member.CardFlag.Equals("O"))
            {
                this.Error(string.Format("会员:{0}还未发卡,不能充值!", member.No));
                this.txtMemberNo.Focus();
                this.txtMemberNo.SelectAll();
            }
            else
            {
                // The chosen pay mode is carried over into the new view model so that looking up
                // another member does not reset it.
                string modeNo = string.Empty;
                if (this.ViewModel == null)
                {
                    modeNo = _setting.DefaultPayMode;
                }
                else
                {
                    modeNo = this.ViewModel.PayMode;
                }
                // A fresh view model replaces the old one, so amounts and any mark chosen for the
                // previous member are dropped.
                this.ViewModel = new MemberRechargeNewViewModel()
                {
                    Member = member,
                    MarkId="",
                    MemberMarkIds = _setting.MemberMarkIds,
                    PaymentModes = _setting.MemberPaymentModes,
                    PayMode = modeNo,
                    OperDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                };

                //设置充值后的余额
                this.ViewModel.AfterAmount = this.ViewModel.Member.Balance + this.ViewModel.RechargeAmount;
                this.txtAfterBalance.Text = this.ViewModel.AfterAmount.ToString();
                // Plans are loaded only after the new view model exists, because GetUseablePlan
                // reads the member's number and type from it.
                GetUseablePlan();
                Logger.Info("查询可用的充值方案返回");
                this.txtRealAmount.Focus();
                this.txtRealAmount.SelectAll();
            }
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure: member present, grid validation,
        /// no negative amounts, equal amounts when required, zero amounts, maximum limit, recharge
        /// not below real, and pay mode chosen.
        /// </summary>
        private void Deposit()
        {
            if (this.ViewModel == null || this.ViewModel.Member == null || string.IsNullOrEmpty(this.ViewModel.Member.No))
            {
                this.Information("请先读卡!");
                return;
            }
            if (!this.grid.CheckSummaryValidation())
            {
                this.Error("输入的数据有误,请先修改正确后再充值!");
                return;
            }
            if (this.ViewModel.RealAmount < 0 || this.ViewModel.RechargeAmount <0)
            {
                this.Information("充值金额或实收金额不能为负数!");
                return;
            }
            // The equal-amounts rule is only enforced while the keypad is visible, that is in
            // free-entry mode, since plan amounts legitimately differ by their gift.
            if (this._setting.DepositEqualsReal && this.ViewModel.RealAmount != this.ViewModel.RechargeAmount && ucboard.Visibility==Visibility.Visible)
            {
                this.Error("当前设置下,充值金额必须与实收金额相等!");
                this.txtRechargeAmount.Focus();
                return;
            }
            // With zero amounts disallowed, either amount being 0 blocks the deposit.
            if (!this._setting.AllowZeroAmount && (this.ViewModel.RechargeAmount == 0 || this.ViewModel.RealAmount == 0))
            {
                this.Error("当前设置下,充值金额与实收金额不能为零!");
                return;
            }
            // A MaxRechargeLimit of 0 means no limit is applied.
            if (this.ViewModel.RechargeAmount > this._setting.MaxRechargeLimit && this._setting.MaxRechargeLimit != 0)
            {
                this.Error("充值金额超过最大充值额度限制!");
                return;
            }
            // Recharge below real would make the gift computed below negative.
            if (this.ViewModel.RechargeAmount < this.ViewModel.RealAmount)
            {
                this.Error("充值金额不能小于实收金额!");
                return;
            }
            if (string.IsNullOrEmpty(this.ViewModel.PayMode))
            {
                this.Error("请选择付款方式!");
                return;
            }

            // Branch number is fixed to "0000", the same value GetUseablePlan passes when loading
            // plans.
            MemberRechargeSubmitModel req = new MemberRechargeSubmitModel();
            req.Memo = this.txtRemark.Text.Trim();
            req.BranchNo = "0000";
            req.Computer = Dns.GetHostName();
            req.CurrentMember = this.ViewModel.Member;
            req.CurrentPlan = _currentDetailPlan;
            req.OperID = Singleton<AppConfig>.Instance.CurrentOperator;
            req.PayModeNo = this.ViewModel.PayMode;
            // Bonus points come only from a selected plan; PresentScore is read through .Value, so
            // a plan without a score value would throw here.
            req.Point = _currentDetailPlan == null ? 0.0m : _currentDetailPlan.PresentScore.Value;
            // Gift money is the difference of the two amounts: recharge 120 and real 100 submit
            // 20.
            req.PresentMoney = this.ViewModel.RechargeAmount - this.ViewModel.RealAmount;
            req.RealPayMoney = this.ViewModel.RealAmount;
            req.RechargeMoney = this.ViewModel.RechargeAmount;
            req.MarkId = this.ViewModel.MarkId;
            // The button is disabled for the duration of the save and re-enabled on both the
            // failure and the success paths.
            this.btnDeposit.IsEnabled = false;
            string msg = "";
            var res = _memberService.SaveCardRechargeNew(req,ref msg);
            if (!res)
            {
                this.Error(msg);
                this.btnDeposit.IsEnabled = true;
            }
            else
            {
                // 写卡
                AppConfig config = Singleton<AppConfig>.Instance;
                // Only a saved recharge reaches the card step. The connection here always uses
                // Port, unlike ReadCard's per-type choice.
                if (!_cardReader.IsConnected)
                {
                    _cardReader.Connect(config.CardReaderSetting.Port, config.CardReaderSetting.SettingBaud);
                }
                // Only this reader type gets the new balance written back. For any other type
                // `res` keeps the save's true value and success is reported.
                if (_cardReader.IsConnected && _cardReader is CardReader_MF_RF35LT)
                {
                    // AfterAmount is read here, before the view model may be replaced below, so
                    // the balance written is the one computed for this recharge.
                    string blockData = SIEncrypt.EncryptAmount(this.ViewModel.AfterAmount);
                    res = _cardReader.WriteData(_setting.SectorAddress, _setting.BalanceAddress, this._setting.ICCardPassword, blockData, ref msg);
                }
                else if (_cardReader is CardReader_MF_RF35LT)
                {
                    // A failed connection on the writing reader type turns the result into a
                    // card-update failure, even though the recharge itself was saved.
                    res = false;
                    msg = "设备连接失败!";
                }

                // The pay mode is captured before a possible reset so it survives into the cleared
                // form.
                this.btnDeposit.IsEnabled = true;
                string payMode = this.ViewModel.PayMode;
                // When the clear option is checked, the form is emptied for the next member,
                // including the plan list and the plan text. Otherwise the same member is looked
                // up again so the shown balance reflects the saved recharge.
                if (chkClear.IsChecked.Value)
                {
                    this.ViewModel = new MemberRechargeNewViewModel()
                    {
                        Member = new MemberInfo(),
                        MarkId = "",
                        MemberMarkIds = _setting.MemberMarkIds,
                        PaymentModes = _setting.MemberPaymentModes,
                        PayMode = payMode,
                        OperDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                    };
                    this.ViewModel.ListPlanDetail = new List<BasicPlanDetailModel>();
                    ucplan.DataContext = new MarketPlanViewModel() { NoticeInfoList = null };
                    lbDisplay.Text = "";
                    txtMemberNo.Focus();
                }
                else
                {
                    this.QueryMember();
                }
                // The message tells apart a full success from a saved recharge whose card balance
                // could not be written.
                if (res)
                {
                    this.Information("会员充值成功!");
                }
                else
                {
                    this.Error("会员充值成功,但卡内余额未更新:" + msg);
                }
            }
        }
        /// <summary>
        /// 处理窗体输入事件，主要是快捷键
        /// </summary>
        private void winMemberRecharge_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is marked handled so it does not reach the focused control. In the member box
            // it runs the lookup; elsewhere it moves focus to the next control.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (this.txtMemberNo.IsFocused)
                {
                    this.QueryMember();
                }
                else
                {
                    // Assumes the key event came from a UIElement.
                    UIElement keyboardElem = e.OriginalSource as UIElement;
                    keyboardElem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// 加载方案对象
        /// </summary>
        public void GetUseablePlan()
        {
            // Fetches the plans that apply to the member's number and type. The four cases below
            // choose the mode: no plans with custom entry allowed gives the keypad only; plans
            // with custom entry allowed gives the plan list plus the switch label; plans without
            // custom entry gives the plan list only; and no plans without custom entry gives a
            // fixed fallback list.
            Logger.Info("开始查询可用的充值方案1");
            List<BasicPlanDetailModel> ableBDModel = _memberService.GetCurrentMarketPlan(ViewModel.Member.No, ViewModel.Member.TypeNo, "0000");
            Logger.Info("开始查询可用的充值方案3"+ ableBDModel.Count.ToString());
            if (_setting.CustPresent) { _IsUseAutoPlan = true; }
            if (_IsUseAutoPlan && ableBDModel.Count == 0)
            {
                _isAutoPlan = true;
                lbChange.Visibility = Visibility.Collapsed;
                PlanChangeRefresh(true);
            }
            if (_IsUseAutoPlan && ableBDModel.Count > 0)
            {
                _isAutoPlan = false;
                 lbChange.Visibility = Visibility.Visible;
                PlanChangeRefresh(false);
            }
            if (!_IsUseAutoPlan && ableBDModel.Count > 0)
            {
                _isAutoPlan = false;
                lbChange.Visibility = Visibility.Collapsed;
                PlanChangeRefresh(false);
            }
            Logger.Info("开始查询可用的充值方案4" + _IsUseAutoPlan.ToString()+"   "+ ableBDModel.Count.ToString());
            // The fallback offers fixed amounts from 20 to 3000 with no gift or points, so a plan
            // list is always available when custom entry is off.
            if (!_IsUseAutoPlan && ableBDModel.Count == 0)
            {
                List<BasicPlanDetailModel> detailmodel = new List<BasicPlanDetailModel>();
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 20, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 50, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 100, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 200, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 500, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 1000, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 1100, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 1200, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 1300, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 1400, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 1500, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 2000, PresentAmount = 0, PresentScore = 0 });
                detailmodel.Add(new BasicPlanDetailModel { BasicPlanNo = "A1", RechargeAmount = 3000, PresentAmount = 0, PresentScore = 0 });
                ableBDModel = detailmodel;
                this._isAutoPlan = false;
                lbChange.Visibility = Visibility.Collapsed;
                PlanChangeRefresh(false);
            }
            // For the keypad-only case the list stays empty, and no page view is built below.
            ViewModel.ListPlanDetail = ableBDModel;
            _planPageIndex = 0;
            if (ableBDModel.Count > 0)
            {
                int i = 0;
                // Plans are numbered from 1 in list order for display.
                ableBDModel.ForEach(x => x.index = ++i);
                // Page count is the ceiling of count divided by page size. With 13 plans and a
                // page size of 5, 13 % 5 is 3, so 13 / 5 + 1 gives 3 pages.
                if (ableBDModel.Count > _planPageSize)
                    _planPageCount = ableBDModel.Count % _planPageSize == 0 ?
                        ableBDModel.Count / _planPageSize : ableBDModel.Count / _planPageSize + 1;
                else
                    _planPageCount = 1;

                // The paging arrows are shown only when there is more than one page.
                if (_planPageCount > 1)
                {
                    picDown.Visibility = Visibility.Visible;
                    picUp.Visibility = Visibility.Visible;
                }
                else
                {
                    picDown.Visibility = Visibility.Collapsed;
                    picUp.Visibility = Visibility.Collapsed;
                }
                Logger.Info("开始查询可用的充值方案6");
                CreateProjectView();
                Logger.Info("开始查询可用的充值方案8");
            }
            Logger.Info("开始查询可用的充值方案9");
        }
        /// <summary>
        /// 创建可用方案列表
        /// </summary>
        private void CreateProjectView()
        {
            // Builds the plan view for the current page only; without plans it returns and leaves
            // the view as it was.
            if (ViewModel == null || ViewModel.ListPlanDetail == null || ViewModel.ListPlanDetail.Count == 0) return;
            // With page index 2 and page size 5 this skips 10 and takes up to 5, so 13 plans yield
            // plans 11 to 13 on the last page.
            var ableBDModel = ViewModel.ListPlanDetail
                    .Skip(_planPageIndex * _planPageSize)
                    .Take(_planPageSize)
                    .ToList();

            // A new view model is assigned to the plan list each time, so it refreshes by
            // replacement rather than by changing the collection.
            var _noticeInfoList = new ObservableCollection<BasicPlanDetailModel>();
            ableBDModel.ForEach(x => _noticeInfoList.Add(x));
            ucplan.DataContext = new MarketPlanViewModel()
            {
                NoticeInfoList = _noticeInfoList
            };
        }

        /// <summary>
        /// 切换键盘与方案列表显示
        /// </summary>
        /// <param name="isAutoPlan"></param>
        private void PlanChangeRefresh(bool isAutoPlan)
        {
            // Free-entry mode: the keypad is shown and both amount boxes become editable. Because
            // the recharge box is editable, the real-amount handler clears any selected plan.
            if (isAutoPlan)
            {
                ucboard.Visibility = Visibility.Visible;     //存储卡键盘
                ucplan.Visibility = Visibility.Collapsed; //方案列表
                txtRealAmount.IsReadOnly = false;
                txtRechargeAmount.IsReadOnly = false;
                lbDisplay.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Plan mode: the amounts are read-only and can only be filled by selecting a plan,
                // which keeps them consistent with `_currentDetailPlan`.
                ucboard.Visibility = Visibility.Collapsed;     //存储卡键盘
                ucplan.Visibility = Visibility.Visible; //方案列表
                txtRealAmount.IsReadOnly = true;
                txtRechargeAmount.IsReadOnly = true;
                lbDisplay.Visibility = Visibility.Visible;
            }

            // Focus moves to the real-amount box in both modes so the next keypad input or Enter
            // starts there.
            txtRealAmount.Focus();//把光标移动到实收金额框
        }
        /// <summary>
        /// 切换显示方案
        /// </summary>
        private void lbChange_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flips between keypad and plan list; the label is only visible when GetUseablePlan
            // allowed both.
            _isAutoPlan = !_isAutoPlan;
            PlanChangeRefresh(_isAutoPlan);
        }

        /// <summary>
        /// 方案选中处理
        /// </summary>
        public void PlanSelected(BasicPlanDetailModel item)
        {
            // Fills the amounts from the plan. Real is the plan's recharge amount, and recharge
            // adds the gift: a plan of 100 with a gift of 20 gives real 100.00 and recharge
            // 120.00.
            _currentDetailPlan = item;
            txtRealAmount.Text = item.RechargeAmount.ToString("0.00");
            // The recharge box is focused before its text is written, so a lost-focus
            // recalculation on the real-amount box runs first and is then overwritten by the plan
            // total.
            txtRechargeAmount.Focus();
            txtRechargeAmount.Text = (item.RechargeAmount + item.PresentAmount.Value).ToString("0.00");
            // Summary line built only from the non-zero parts of the plan, plus its extra text
            // when present.
            string s = "";
            if (item.RechargeAmount > 0)
            {
                s += "充值:" + item.RechargeAmount.ToString("0.00");
            }
            if (item.PresentAmount > 0)
            {
                s += " 赠送金额:" + item.PresentAmount.Value.ToString("0.00");
            }

            if (item.PresentScore > 0)
            {
                s += " 赠送积分:" + item.PresentScore.Value.ToString("0.00");
            }

            if (!string.IsNullOrEmpty(item.other))
            {
                s += " 其他:" + item.other;
            }
            // Moving to the remark box makes the recharge box lose focus, so its handler
            // recomputes the gift and the after-balance from the new texts.
            lbDisplay.Text = s;
            txtRemark.Focus();
        }

        #region 数字键盘
        /// <summary>
        /// Receives the keypad's button text: ENTER steps through member number, real amount,
        /// recharge amount and remark using `focus`, ESC closes, and anything else is typed.
        /// </summary>
        public void NumBoardClick(string content)
        {
            #region 是否会员编号 或者 充值数额(更新)
            if (content == "ENTER")  //进入下一个选项 如会员编号 充值等 
            {
                if (this.focus == 0)  //查询会员
                {
                    QueryMember();
                }
                else if (this.focus == 1)
                {
                    this.txtRechargeAmount.Focus();
                    this.txtRechargeAmount.SelectAll();
                }
                else if (this.focus == 2)
                {
                    this.txtRemark.Focus();
                    this.txtRemark.SelectAll();
                }
                else
                {
                    // Enter from the remark box, or from any unknown state, submits the deposit.
                    Deposit();
                }
            }
            else if (content == "ESC") //关闭窗口
            {
                this.Close();
            }
            else //进行会员编号 和数量值的输入操作
            {
                this.KeyPressAction(content);
            }
            #endregion
        }
        /// <summary>
        /// Edits the text box chosen by `focus` directly, since the keypad's input does not go to
        /// the focused control.
        /// </summary>
        private void KeyPressAction(string key)  //会员编号和数量值获取里的输入操作
        {
            TextBox txt;
            // Any value other than 0 to 3 falls back to the remark box.
            if (focus == 0) { txt = txtMemberNo; }    //会员编号
            else if (focus == 1) { txt = txtRealAmount; }
            else if (focus == 2) { txt = txtRechargeAmount; }
            else if (focus == 3) { txt = txtRemark; }
            else { txt = txtRemark; }
            string str = txt.Text.Trim();
            // Selected text is removed first, so typing or backspace replaces a selection the way
            // normal typing would.
            if (!string.IsNullOrEmpty(txt.SelectedText))
            {
                str = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength).Trim();
            }
            #region 输入操作

            // Backspace always removes the last character, not the one at the caret, and leaves
            // the caret at the end.
            if (key == "BACKSPACE")
            {
                if (string.IsNullOrEmpty(str) || str.Length == 1)
                {
                    txt.Text = string.Empty;
                }
                else
                {
                    txt.Text = str.Substring(0, str.Length - 1);
                }
                txt.Focus();
                txt.SelectionStart = txt.Text.Length; //设置光标长度
            }
            #endregion
            #region 编号长度和充值金额长度限制为8位
            else if (str.Length >= 8)
            {
                // At 8 or more characters further keys are ignored in every box, remark included;
                // only the selection removal is applied.
                txt.Text = str;
                txt.Focus();
                txt.SelectionStart = txt.Text.Length; //设置光标长度
            }
            #endregion
            else
            {
                // Keys are appended at the end. Typing 5 after 12 gives 125.
                str = str + key;
                txt.Text = str;
                txt.SelectionStart = txt.Text.Length; //设置光标长度
                #region 充值和实收金额处理操作
                // The lost-focus handlers are called directly, with no event arguments, so the
                // amounts recompute on each key instead of waiting for focus to leave the box.
                if (txt == this.txtRealAmount)
                {
                    this.txtRealAmount_LostFocus(txt, null);
                }
                else if (txt == this.txtRechargeAmount)
                {
                    this.txtRechargeAmount_LostFocus(txt, null);
                }
                #endregion
                txt.Focus();
            }
        }
        #endregion

        private void picUp_Click(object sender, RoutedEventArgs e)
        {
            // Wraps from the first page to the last: with 3 pages, going up from page 0 lands on
            // page 2.
            _planPageIndex--;
            if (_planPageIndex < 0) _planPageIndex = _planPageCount - 1;
            CreateProjectView();
        }

        private void picDown_Click(object sender, RoutedEventArgs e)
        {
            // Wraps from the last page back to page 0.
            _planPageIndex++;
            if (_planPageIndex >= _planPageCount) _planPageIndex = 0;
            CreateProjectView();
        }
    }
}
