/*
 * Member list window that searches members by type, card number or phone, and writes member data
 * onto IC cards. Searches fill the view model's Members collection and select the first row.
 * Making a card checks the selected member's stored record, then MakeCard writes the card in the
 * format of the configured reader type, after which the service records the card state. Optionally
 * the card is also issued with its default recharge. The card reader is loaded lazily on the first
 * card write and kept for later ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EVMETOR.Food.Tools.ViewModels;
using System.Windows.Controls.Primitives;
using EVMETOR.Food.Tools.Business;
using log4net;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.Utils;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// MemberData.xaml 的交互逻辑
    /// </summary>
    public partial class MemberData : Window
    {
        /// <summary>
        /// The view model lives in DataContext, so bindings and code share one instance.
        /// </summary>
        public MemberDataViewModel ViewModel
        {
            get { return this.DataContext as MemberDataViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// 会员服务
        /// </summary>
        IMemberService _memberService = null;

        /// <summary>
        /// 当前会员设置
        /// </summary>
        MemberSetting _setting = null;

        /// <summary>
        /// 卡片读取器
        /// </summary>
        ICardReader _cardReader = null;

        public MemberData()
        {
            InitializeComponent();

            _memberService = new MemberService();
            MemberDataViewModel model = new MemberDataViewModel();
            _setting = _memberService.GetCurrentMemberSetting();

            // Row numbers are set as each row container is created.
            gridMember.LoadingRow += new EventHandler<DataGridRowEventArgs>(gridData_LoadingRow);
            model.Types = _memberService.GetMemberTypes();
            ViewModel = model;
            // Both text boxes share one handler, so Return in either runs a search.
            txtNo.KeyDown += new KeyEventHandler(txtNo_KeyDown);
            txtPhone.KeyDown += new KeyEventHandler(txtNo_KeyDown);
            //聚焦
            txtNo.Focus();
            
        }

        // 卡号或手机号输入后,回车处理
        private void txtNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var txtBox = sender as TextBox;
                if (txtBox != null)
                {
                    // Focus moves to the next element and then back to this box, with the caret
                    // placed at the end of the text.
                    txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    txtBox.Focus();
                    txtBox.CaretIndex = txtBox.Text.Length;
                }
                // 查询
                QueryMember();
                GridGetFocus();
            }
        }

        /// <summary>
        /// GetIndex is zero-based, so the first row shows 1.
        /// </summary>
        private void gridData_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        //treeview 选择改变
        private void tvMemberType_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            QueryMember();
        }

        //查询
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            QueryMember();
        }

        // 查询会员
        private void QueryMember()
        {
            // With no tree item selected, the previous TypeNo stays in the condition and still
            // filters the search.
            var type = tvMemberType.SelectedItem as MemberType;
            if (type != null)
            {
                ViewModel.Condiction.TypeNo = type.No;
            }
            var members = _memberService.FindMembers(ViewModel.Condiction);
            // A null result is treated as no matches, so the grid is cleared rather than left
            // stale.
            if (members == null)
            {
                members = new List<MemberInfo>();
            }
            ViewModel.Members = new ObservableCollection<MemberInfo>(members);
            // -1 clears the selection on an empty result, which also makes GridGetFocus do
            // nothing.
            gridMember.SelectedIndex = ViewModel.Members.Count > 0 ? 0 : -1;
        }

        //制卡
        private void btnMakeCard_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the card is written, to stop a second click, and
            // re-enabled on the failure and success paths that follow.
            Extensions.CheckPermission(btnMakeCard);
            btnMakeCard.IsEnabled = false;

            // 看选择的结果
            MemberInfo selected = gridMember.SelectedItem as MemberInfo;
            if (selected == null)
            {
                this.Information("请先选择要制卡的会员!");
                btnMakeCard.IsEnabled = true;
                return;
            }

            // The member is re-fetched by number, so the checks below use stored data rather than
            // the grid row, which may be stale.
            var member = _memberService.GetMemberByNo(selected.No);
            if (member == null)
            {
                this.Information("找不到要编号:" + selected.No + " 的会员资料,请查询此会员资料是否存在!");
                btnMakeCard.IsEnabled = true;
                return;
            }
            // Members of type "WX" are refused; the comparison ignores case.
            if (member.TypeNo.Equals("WX", StringComparison.CurrentCultureIgnoreCase))
            {
                this.Information("微会员不能制卡!");
                btnMakeCard.IsEnabled = true;
                return;
            }
            // Only members whose CardFlag is "N" or "O" may get a card; after success the row is
            // set to "I", and to "Y" if the card is also issued.
            if (!member.CardFlag.Equals("N", StringComparison.CurrentCultureIgnoreCase) && !member.CardFlag.Equals("O", StringComparison.CurrentCultureIgnoreCase))
            {
                this.Information("只有未制卡的会员才能制卡!");
                btnMakeCard.IsEnabled = true;
                GridGetFocus();
                return;
            }
            if (string.IsNullOrEmpty(member.CardNo))
            {
                this.Information("卡面卡号不能为空,不能再制卡!");
                btnMakeCard.IsEnabled = true;
                GridGetFocus();
                return;
            }
            if (member.StatusCode != "1")
            {
                this.Information("该会员的状态异常，不是正常状态，不能制卡");
                btnMakeCard.IsEnabled = true;
                GridGetFocus();
                return;
            }


            // MakeCard shows its own error messages, so only the button and focus are restored
            // here.
            var success = MakeCard(member);
            if (!success)
            {
                btnMakeCard.IsEnabled = true;
                GridGetFocus();
                return;
            }


            // 更新制卡状态
            success = _memberService.SetMemberCardState(member);
            if (!success)
            {
                this.Error("制卡失败:会员数据更新失败!");
                btnMakeCard.IsEnabled = true;
                GridGetFocus();
            }
            else
            {
                this.Information("制卡成功!");
                selected.CardFlag = "I";
                selected.CardState = "已制卡";
                // Issuing on card creation happens only when the parameter is exactly "1" and the
                // user confirms.
                var sendOutCard = _memberService.GetVipParamenter("send_out_card");
                if (sendOutCard=="1")
                {
                    var result = this.Confirm("在会员参数设置中启用了[制卡时发卡]，是否继续发卡？", MessageBoxButton.YesNo, MessageBoxResult.Yes);
                    if (result==MessageBoxResult.Yes)
                    {
                        // The member is read again so the amounts reflect the state saved after
                        // the card was made.
                        var mem = _memberService.GetMemberByNo(selected.No);
                        // Recharge is DefaultAmount + BaseAmount; for example 100 + 50 recharges
                        // 150, and a present amount of 20 gives a total balance of 170 in the
                        // message below.
                        var presentAmt = _memberService.CalcatuePresentAmount(mem, mem.DefaultAmount + mem.BaseAmount);
                        SendMemberCardModel model = new SendMemberCardModel()
                        {
                            Member = mem,
                            SendAmt = mem.DefaultAmount + mem.BaseAmount,
                            RechargeAmt = mem.DefaultAmount + mem.BaseAmount,
                            PresentAmt = presentAmt,
                        };
                        var error=string.Empty;
                        success = _memberService.SendMemberCard(model, ref error);
                        if (!success)
                        {
                            this.Error(string.IsNullOrWhiteSpace(error) ? "发卡失败!" : error);
                            GridGetFocus();
                            return;
                        }

                        string message = "发卡成功，默认充值：" + mem.DefaultAmount.ToString() + ",保本金额：" + mem.BaseAmount.ToString();
                        if (presentAmt > 0)
                        {
                            message += "，赠送金额：" + presentAmt.ToString();
                        }
                        message += "，总余额：" + (mem.DefaultAmount + mem.BaseAmount + presentAmt).ToString();
                        this.Information(message);
                        selected.CardFlag = "Y";
                        selected.CardState = "已发卡";
                    }
                }
                btnMakeCard.IsEnabled = true;
                GridGetFocus();
            }
        }

        // 制卡
        private bool MakeCard(MemberInfo member)
        {
            var error = "";
            var configuration = Core.Singleton<AppConfig>.Instance;
            // The reader is loaded once and reused; an open connection is kept between cards.
            if (_cardReader == null)
            {
                _cardReader = configuration.LoadReader(ref error);
                if (_cardReader == null)
                {
                    this.Error(error);
                    return false;
                }
            }
            if (!_cardReader.IsConnected)
            {
                if (_cardReader is CardReader_DCRF32)
                {
                    _cardReader.Connect(Convert.ToInt16(configuration.CardReaderSetting.SettingPort), configuration.CardReaderSetting.SettingBaud);
                }
                else
                {
                    _cardReader.Connect(configuration.CardReaderSetting.Port, configuration.CardReaderSetting.SettingBaud);
                }
            }           

            if (!_cardReader.IsConnected)
            {
                this.Error("设备连接失败!");
                return false;
            }

            var pass = _setting.ICCardPassword;

            // 先加密,因为序列号是固定的,这样可以没事先加密好
            var no = SIEncrypt.pbEncrypt(member.No);
            try
            {
                // For DCRF32 nothing is written: the value read from the card becomes
                // member.CardNo.
                if (_cardReader is CardReader_DCRF32)
                {
                    var cardId = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref error);
                    if (string.IsNullOrEmpty(cardId))
                    {
                        this.Error("为读取到卡序列号,无法制卡!");
                        return false;
                    }
                    member.CardNo = cardId;
                    return true;
                }
                if (_cardReader is MifareOneCardReader)
                {
                    // 修改初始密码
                    var success = _cardReader.ChangePassword(_setting.SectorAddress, "FFFFFFFFFFFF", pass, pass, ref error);
                    if (!success)
                    {
                        this.Error(string.IsNullOrWhiteSpace(error) ? "写密码失败!只有出厂原始密码才能写密码!" : error);
                        return false;
                    }
                    // 更改密码后,写卡号
                    success = _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, pass, no, ref error);
                    if (!success)
                    {
                        this.Error("卡号写入失败:" + error);
                        return false;
                    }

                    // 写入第一个金额0,方便系统计算
                    var amountData = SIEncrypt.EncryptAmount(0);
                    success = _cardReader.WriteData(_setting.SectorAddress, _setting.BalanceAddress, pass, amountData, ref error);
                    if (!success)
                    {
                        this.Error("余额写入失败:" + error);
                        return false;
                    }

                    return true;
                }

                if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                {
                    // The card is checked before its marker is written and its password changed.
                    var success = _cardReader.VildCard(ref error);
                    if (!success)
                    {
                        this.Error(string.IsNullOrWhiteSpace(error) ? "制卡前验证标记和初始密码失败！" : error);
                        return false;
                    }
                    // 写siss标识
                    success = _cardReader.WriteEvmetor(ref error, true);
                    if (!success)
                    {
                        this.Error("标识写入失败:" + error);
                        return false;
                    }

                    // 修改初始密码
                    success = _cardReader.ChangePassword(_setting.SectorAddress, "FFFFFFFFFFFF", pass, pass, ref error);
                    if (!success)
                    {
                        this.Error(string.IsNullOrWhiteSpace(error) ? "写密码失败!只有出厂原始密码才能写密码!" : error);
                        return false;
                    }
                    // 更改密码后,写卡号  no最后一位填充的是控制符
                    var mark = member.No;
                    // Numbers shorter than 32 ASCII bytes become 31 characters padded with spaces
                    // plus "/" (e.g. "12345" turns into 32 characters); InputNo strips the "/"
                    // when reading. Longer numbers are written unchanged.
                    if (Encoding.ASCII.GetByteCount(mark) < 32)
                    {
                        mark = mark.PadRight(31, ' ');
                        mark += "/";
                    }
                    no = SIEncrypt.pbEncrypt(mark);
                    success = _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, pass, no, ref error);
                    if (!success)
                    {
                        this.Error("卡号写入失败:" + error);
                        return false;
                    }
                    // 不能写余额
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any reader exception is logged, shown and reported as a failed write.
                Logger.Error(ex,"");
                this.Error(ex.Message);
                return false;
            }
            return false;
        }


        /// <summary>
        /// Focuses the first cell of the selected row so keyboard navigation continues in the grid.
        /// Returns early when nothing is selected or the row container has not been generated.
        /// </summary>
        private void GridGetFocus()
        {
            if (gridMember.SelectedIndex == -1)
            {
                return;
            }
            var row = (DataGridRow)gridMember.ItemContainerGenerator.ContainerFromIndex(gridMember.SelectedIndex);
            if (row == null)
            {
                return;
            }
            var cellsPresenter = FindVisualChild<DataGridCellsPresenter>(row);
            var cell = (DataGridCell)cellsPresenter.ItemContainerGenerator.ContainerFromIndex(0);
            cell.Focus();
        }

        /// <summary>
        /// Depth-first search of the visual tree under parent; returns the first descendant of type
        /// T found, checking each child before its subtree, or null when there is none.
        /// </summary>
        public T FindVisualChild<T>(Visual parent) where T : Visual
        {
            T t = default(T);
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var index = 0; index < childCount; index++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(parent, index);
                t = child as T;
                if (t == null)
                {
                    t = FindVisualChild<T>(child);
                }
                if (t != null)
                {
                    break;
                }
            }
            return t;
        }




    }
}
