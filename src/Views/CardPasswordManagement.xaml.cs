/*
 * Lets an operator read a member number from a card and then wipe that card, with the steps chosen
 * by the concrete reader type. The reader is loaded from the shared AppConfig singleton on first
 * use, kept in _cardReader across clicks and connected on demand. The member setting loaded in the
 * constructor supplies the sector, the address and the card key for every card call. Reading fills
 * txtMemberNo, and clearing depends on that text: it checks the member record, erases or re-keys
 * the card, and only then clears the member's chip data in the database and writes an operation
 * log.
 */
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Core;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVMETOR.Food.Tools.Utils;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// CardPasswordManagement.xaml 的交互逻辑
    /// </summary>
    public partial class CardPasswordManagement : Window
    {
        /// <summary>
        /// 读卡器
        /// </summary>
        ICardReader _cardReader = null;
        /// <summary>
        /// 会员服务
        /// </summary>
        IMemberService _memberService = null;
        /// <summary>
        /// 设置
        /// </summary>
        MemberSetting _setting = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CardPasswordManagement()
        {
            // txtPwd shows only a masked placeholder; every card call in this window uses
            // _setting.ICCardPassword instead.
            InitializeComponent();
            txtPwd.Text = "******";
            _memberService = new MemberService();
            // _setting is read once and is not refreshed while the window stays open, so later
            // changes to the member setting need the window to be reopened.
            _setting = _memberService.GetCurrentMemberSetting();
        }

        /// <summary>
        /// 清除按钮处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearPassword_Click(object sender, RoutedEventArgs e)
        {
            // Clearing works off the number in txtMemberNo, which btnReadCard_Click fills, so a
            // card is normally read first.
            if (string.IsNullOrEmpty(txtMemberNo.Text))
            {
                this.Information("请先读卡后再试!");
                return;
            }
            MemberService member = new MemberService();
            string memberNo = txtMemberNo.Text;
            //读取个人卡信息 判断该卡是否作废卡或者新卡
            MemberInfo info = member.GetMemberByNo(memberNo);
            if (info != null)
            {
                // The card may be cleared only when the member record exists and either StatusCode
                // is "4" or CardFlag is "I". Any other combination stops with an error before the
                // reader is touched.
                if (!info.StatusCode.Equals("4") && info.CardFlag != "I")
                {
                    this.Error("只有作废状态或已制但未发的卡才能清除!");
                    return;
                }
            }
            else
            {
                this.Error("该会员数据不存在!");
                return;
            }
            var config = Singleton<AppConfig>.Instance;
            string msg = "";
            // The reader is created once and reused by later clicks; LoadReader reports why it
            // failed through msg.
            if (_cardReader == null)
            {
                _cardReader = config.LoadReader(ref msg);
                if (_cardReader == null)
                {
                    this.Error(msg);
                    return;
                }
            }
            if (!_cardReader.IsConnected)
            {
                // The DCRF32 reader connects on SettingPort converted to a short, while every
                // other reader uses Port; both use SettingBaud.
                if (_cardReader is CardReader_DCRF32)
                {
                    _cardReader.Connect(Convert.ToInt16(config.CardReaderSetting.SettingPort), config.CardReaderSetting.SettingBaud);
                }
                else
                {
                    _cardReader.Connect(config.CardReaderSetting.Port, config.CardReaderSetting.SettingBaud);
                }
            }
            // Connect gives no result here, so IsConnected is checked again to detect a failed
            // connection.
            if (!_cardReader.IsConnected)
            {
                this.Error("设备连接失败!");
                return;
            }
            string opwd = _setting.ICCardPassword;
            try
            {
                bool success = false;
                if (_cardReader is CardReader_DCRF32)
                {
                    // For DCRF32 the card is only read, to confirm that it holds data. An empty
                    // result with no msg means a blank card, and with msg it means a read error;
                    // either way the handler returns before the database step.
                    var result = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref msg);
                    if (string.IsNullOrEmpty(result))
                    {
                        if (string.IsNullOrEmpty(msg))
                        {
                            this.Information("此卡为空卡!");
                        }
                        else
                        {
                            this.Error(msg);
                        }
                        return;
                    }
                    memberNo = result.Trim('\0');
                    //德卡卡上只有序列号,芯片不需要清除,只清除会员的芯片信息
                    success = true;
                    this.Information("清除成功!");
                }
                else if (_cardReader is MifareOneCardReader)
                {
                    // The blank 32-character write uses opwd, the current key, so it runs before
                    // ChangePassword replaces the keys. A failed write stops before any key
                    // change.
                    success = _cardReader.WriteData(_setting.SectorAddress, _setting.IdAddress, opwd, "".PadLeft(32), ref msg);
                    if (!success)
                    {
                        this.Error(string.IsNullOrWhiteSpace(msg) ? "数据清除失败!" : msg);
                        return;
                    }
                    msg = string.Empty;
                    success = _cardReader.ChangePassword(_setting.SectorAddress, opwd, "FFFFFFFFFFFF", "FFFFFFFFFFFF", ref msg);
                    // The key change result alone decides whether the member record is cleared
                    // below; the message falls back to a generic text when msg is blank.
                    this.Information(success ? "卡密码清除成功!" : string.IsNullOrWhiteSpace(msg) ? "卡密码清除失败!" : msg);
                }
                else if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                {
                    // SLE cards are re-keyed first, and the 224 spaces are then written at address
                    // 0 with the new fixed key, so the write relies on the key change having
                    // succeeded.
                    string writedata = " ".PadRight(224);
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
                    this.Information("卡密码清除成功!");
                }
                // success is still false here only when the Mifare key change failed or the reader
                // is none of the handled types; in those cases the member record is left
                // unchanged.
                if (!success)
                {
                    return;
                }
                else
                {
                    //清除会员芯片信息
                    _memberService.ClearMemberCard(txtMemberNo.Text.Trim());
                    //保存会员操作日志
                    _memberService.SaveMemberLog(new MemberLog()
                    {
                        MemberNo = txtMemberNo.Text.Trim(),
                        Memo = string.Format("操作员:{0}清除会员卡芯片", Singleton<AppConfig>.Instance.CurrentOperator.Trim()),
                        Matter = "清除芯片"
                    });
                }
            }
            catch (Exception exc)
            {
                // Exceptions from the card calls, ClearMemberCard and SaveMemberLog all end here.
                // A failure in the database step is therefore reported after the card itself has
                // already been changed.
                Logger.Error(exc, "");
                this.Error(exc.Message);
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
        /// 读卡
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadCard_Click(object sender, RoutedEventArgs e)
        {
            string msg = "";
            // Reading uses the configured key for every reader type and only fills txtMemberNo; it
            // never writes to the card.
            string opwd = _setting.ICCardPassword;
            var config = Singleton<AppConfig>.Instance;
            if (_cardReader == null)
            {
                _cardReader = config.LoadReader(ref msg);
                if (_cardReader == null)
                {
                    this.Error(msg);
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
                return;
            }

            try
            {
                if (_cardReader is CardReader_DCRF32)
                {
                    var result = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref msg);
                    if (string.IsNullOrEmpty(result))
                    {
                        if (string.IsNullOrEmpty(msg))
                        {
                            this.Information("此卡为空卡!");
                        }
                        else
                        {
                            this.Error(msg);
                        }
                        return;
                    }
                    // DCRF32 data is shown as plain text once the NUL padding is stripped from
                    // both ends.
                    result = result.Trim('\0');
                    txtMemberNo.Text = result.TrimEnd('\0');
                    if (string.IsNullOrWhiteSpace(txtMemberNo.Text))
                    {
                        this.Information("此卡为空卡!");
                    }
                }
                else if (_cardReader is MifareOneCardReader)
                {
                    // Mifare data is stored encrypted. The raw block is logged, then decrypted
                    // with SIEncrypt.pbDecrypt and stripped of trailing NULs before display.
                    var result = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, opwd, ref msg);
                    Logger.Info("读卡--加密字符串：" + result);
                    if (string.IsNullOrEmpty(result))
                    {
                        this.Error(msg);
                        return;
                    }
                    result = SIEncrypt.pbDecrypt(result);
                    Logger.Info("读卡--解密后：" + result);
                    txtMemberNo.Text = result.TrimEnd('\0');
                    if (string.IsNullOrWhiteSpace(txtMemberNo.Text))
                    {
                        this.Information("此卡为空卡!");
                    }
                }
                else if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
                {
                    var temp = _cardReader.ReadData(0, 0, opwd, ref msg);
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        // SLE data is read from address 0, and only the first space-separated
                        // token is kept before decrypting.
                        var result = temp.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                        result = result ?? string.Empty;
                        result = SIEncrypt.pbDecrypt(result);
                        // The last character of the decrypted text is dropped; the length guard
                        // avoids calling Remove with -1 on an empty result.
                        if (result.Length > 0)
                            result = result.Remove(result.Length - 1);
                        // This keeps at most the first 32 characters. A 10-character value is
                        // padded with 22 leading spaces and trimmed back to its 10 characters,
                        // while a 40-character value is cut to its first 32.
                        result = result.PadLeft(32).Substring(0, 32).Trim();
                        txtMemberNo.Text = result;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(msg))
                        {
                            this.Information("此卡为空卡!");
                        }
                        else
                        {
                            this.Error(msg);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "");
                this.Error(exc.Message);
            }
        }
    }
}
