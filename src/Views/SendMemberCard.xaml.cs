/*
 * Shows a member's details for issuing a card and works out the first-deposit amounts, then sends
 * the issue request through IMemberService. The constructor seeds the view model: the amount
 * issued is DefaultAmount plus BaseAmount, and the recharge amount is DefaultAmount. It then asks
 * the service for the present amount, ticket number and points. Once the window loads, a member
 * whose Attribute is "2" also needs a card reader from AppConfig, and the window closes if none
 * loads. Editing the issue amount recomputes the recharge and present amounts, the ticket number
 * and the points when the box loses focus. The Send button validates the grid, asks for
 * confirmation, sets the card flag and calls the service.
 */
using Newtonsoft.Json;
using EVMETOR.Core;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// SendMemberCard.xaml 的交互逻辑
    /// </summary>
    public partial class SendMemberCard : Window
    {
        /// <summary>
        /// The view model lives in DataContext so the XAML bindings (Member.*, SendAmt,
        /// RechargeAmt, PresentAmt) read from it; the getter returns null if DataContext holds
        /// another type.
        /// </summary>
        public SendMemberCardModel ViewModel
        {
            get { return DataContext as SendMemberCardModel; }
            set { DataContext = value; }
        }

        IMemberService _memberService = null;

        /// <summary>
        /// Stays null unless the member's Attribute is "2" and the reader loads after the window
        /// appears.
        /// </summary>
        ICardReader _cardReader = null;

        MemberSetting _setting = null;

        public SendMemberCard(MemberInfo member)
        {
            InitializeComponent();
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();
            // Example: DefaultAmount 100 and BaseAmount 50 give SendAmt 150 and RechargeAmt 100,
            // so the free base counts in the amount issued but not in the recharge.
            this.ViewModel = new SendMemberCardModel()
            {
                Member = member,
                SendAmt = member.DefaultAmount + member.BaseAmount,
                RechargeAmt = member.DefaultAmount,
            };
            string ticketNo = "";
            decimal point = 0;
            // The present amount is computed on the recharge part (DefaultAmount), not on SendAmt;
            // the ticket number and points that come back are kept on the view model for the issue
            // request.
            ViewModel.PresentAmt = this._memberService.CalcatuePresentAmountNew(member, member.DefaultAmount, out ticketNo, out point);
            ViewModel.ticketNo = ticketNo;
            ViewModel.point = point;
            txtPresenterAmt.Text = ViewModel.PresentAmt.ToString();
            // Runs once the window is shown: focus goes to the member name with the caret at its
            // end, and for Attribute "2" a reader must load, otherwise ErrMsg is shown and the
            // window closes.
            this.Loaded += (s, e) =>
            {
                this.txtMemberName.Focus();
                this.txtMemberName.CaretIndex = this.txtMemberName.Text.Length;
                if (member.Attribute.Equals("2"))
                {
                    string ErrMsg = string.Empty;
                    this._cardReader = Singleton<AppConfig>.Instance.LoadReader(ref ErrMsg);
                    if (this._cardReader == null)
                    {
                        this.Error(ErrMsg);
                        this.Close();
                    }
                }
            };

            // Only TextBoxes that are direct children of gridContent get this handler; read-only
            // boxes pass focus on, so Tab and Enter skip them, and editable boxes put the caret
            // after the existing text.
            foreach (UIElement element in this.gridContent.Children)
            {
                if (element is TextBox)
                {
                    element.GotFocus += (s, e) =>
                    {
                        TextBox txt = s as TextBox;
                        if (txt == null)
                        { return; }
                        if (txt.IsReadOnly)
                        {
                            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                        else
                        {
                            txt.CaretIndex = txt.Text.Length;
                        }
                    };
                }
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Issues the card: failed grid validation stops here, a declined confirmation does
        /// nothing, and on success the Send button is disabled so this window cannot send the same
        /// card again.
        /// </summary>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!this.gridContent.CheckSummaryValidation())
            {
                this.Error("输入的数据有误,请修改正确后再发卡!");
                return;
            }
            if (this.Confirm("确定为会员[" + ViewModel.Member.No + "]发卡吗！", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // CardFlag is set to "Y" before the service call, so the request carries it and
                // the bound txtCardFlag box refreshes through the property's change notification;
                // a failed call puts the old flag back.
                string cardFlag = ViewModel.Member.CardFlag;
                ViewModel.Member.CardFlag = "Y";
                string strErr = string.Empty;
                // strErr receives the service's message; when it is blank a generic failure text
                // is shown instead.
                bool success = this._memberService.SendMemberCard(ViewModel, ref strErr);
                if (!success)
                {
                    ViewModel.Member.CardFlag = cardFlag;
                    this.Error(string.IsNullOrWhiteSpace(strErr) ? "发卡失败!" : strErr);
                    return;
                }

                this.btnSend.IsEnabled = false;
                this.Information(string.Format("会员：[{0}] {1}！", this.ViewModel.Member.Name, (success ? "发卡成功！" : (string.IsNullOrEmpty(strErr) ? "发卡失败！" : strErr))));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Enter moves focus to the next element as Tab would, and with the GotFocus handlers
            // this steps through the editable fields only.
            if (e.Key == Key.Return)
            {
                var element = e.OriginalSource as UIElement;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// 输入发卡金额的时候改变赠送的金额
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSendAmt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that is not a decimal leaves SendAmt at its previous value, and the amounts
            // below are still recomputed from that value.
            if (Core.Extensions.IsDecimal(txtSendAmt.Text))
            {
                ViewModel.SendAmt = Convert.ToDecimal(txtSendAmt.Text);
            }

            // Example: SendAmt 300 with BaseAmount 50 gives a recharge of 250, and the present
            // amount, ticket number and points are computed on that 250, as the constructor does.
            string ticketNo = "";
            decimal point = 0;
            decimal presentAmt= _memberService.CalcatuePresentAmountNew(ViewModel.Member, ViewModel.SendAmt - ViewModel.Member.BaseAmount, out ticketNo, out point);
            ViewModel.ticketNo = ticketNo;
            ViewModel.point = point;

            ViewModel.PresentAmt = presentAmt;
            ViewModel.RechargeAmt = ViewModel.SendAmt - ViewModel.Member.BaseAmount;

            txtPresenterAmt.Text = presentAmt.ToString("0.00");
            txtRechargeAmt.Text = ViewModel.RechargeAmt.ToString("0.00");
        }

    }
}
