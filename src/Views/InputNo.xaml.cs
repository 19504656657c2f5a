/*
 * Lets the user enter a number by typing it or by reading it from a card, and returns the trimmed
 * text through InputText and DialogResult. The constructor loads the member settings and wires
 * keyboard shortcuts, and the Loaded handler loads the configured card reader, closing the window
 * if there is none. A card read fills the text box, and Return or the confirm button commits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVMETOR.Food.Tools.ViewModels;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.Business;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// InputNo.xaml 的交互逻辑
    /// </summary>
    public partial class InputNo : Window
    {       

        /// <summary>
        /// Optional check run on confirm after InputText is set, so it can read the entered value;
        /// when it returns false the window stays open.
        /// </summary>
        Func<bool> _inputValidation = null;
        IMemberService _memberService = null;
        ICardReader _cardReader = null;

        /// <summary>
        /// 输入的内容
        /// </summary>
        public string InputText { get; private set; }
        /// <summary>
        /// Loaded once in the constructor; gives the sector, address and password used for every
        /// card read.
        /// </summary>
        MemberSetting _setting = null;

        /// <summary>
        /// 初始化一个窗口,能输入内容
        /// </summary>
        public InputNo(Func<bool> inputValidation = null)
        {
            InitializeComponent();
            _inputValidation = inputValidation;
            _memberService = new MemberService();
            _setting = _memberService.GetCurrentMemberSetting();
            KeyDown += new KeyEventHandler(InputNo_KeyDown);
            // 聚焦
            txtNo.Focus();
            // The reader is loaded only after the window is shown, so the error message has a
            // visible owner; if no reader is returned the window closes, which keeps
            // btnReadCard_Click from running with a null reader.
            Loaded += (s, e) =>
                {
                    var error = "";
                    _cardReader = Core.Singleton<AppConfig>.Instance.LoadReader(ref error);
                    if (_cardReader == null)
                    {
                        this.Error(error);
                        Close();
                    }
                };
        }

        /// <summary>
        /// Escape and Return go through the same handlers as the buttons, so keyboard and mouse
        /// follow one path.
        /// </summary>
        private void InputNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancel_Click(btnCancel, EventArgs.Empty);
            }
            if (e.Key == Key.Return)
            {
                btnConfirm_Click(btnConfirm, EventArgs.Empty);
            }
        }

        // 取消输入
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // 确定内容
        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // Set before validation runs, because the validation callback may read it.
            InputText = txtNo.Text.Trim();
            // 如果未设置验证,直接返回TRUE
            if (_inputValidation == null)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                var bValid = _inputValidation();
                if (bValid)
                {
                    // Setting DialogResult on a window opened with ShowDialog also closes it, so
                    // no explicit Close is needed here.
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Connects the reader if needed, then reads the card number in the format of the reader
        /// type. Results show in the text box only when the number is non-empty; empty cards and
        /// errors only show a message.
        /// </summary>
        private void btnReadCard_Click(object sender, RoutedEventArgs e)
        {
            var cardNo = string.Empty;
            try
            {
                var configuration = Core.Singleton<AppConfig>.Instance;
                // DCRF32 readers take the port as a short parsed from SettingPort; other readers
                // use Port directly.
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
					return;
				}
				if (_cardReader is CardReader_DCRF32)
				{
                    var error = "";
					cardNo = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref error);
					if (string.IsNullOrEmpty(cardNo))
					{
						if (string.IsNullOrEmpty(error))
						{
							this.Information("此卡为空卡!");
						}
						else
						{
							this.Error(error);
						}
						return;
					}
					// Trailing or leading NUL characters from the card data block are stripped.
					cardNo = cardNo.Trim('\0');
				}
				if (_cardReader is MifareOneCardReader)
				{
                    var readError = "";
					cardNo = _cardReader.ReadData(_setting.SectorAddress, _setting.IdAddress, _setting.ICCardPassword, ref readError);
					// The raw data is decrypted before the empty check, so an empty result here
					// may come from either the read or the decryption.
					cardNo = SIEncrypt.pbDecrypt(cardNo);
					if (string.IsNullOrEmpty(cardNo))
					{
						if (string.IsNullOrEmpty(readError))
						{
							this.Information("此卡为空卡!");
						}
						else
						{
							this.Error(readError);
						}
						return;
					}
                    cardNo = cardNo.Trim('\0');
				}
                // SLE cards store the number written by MemberData.MakeCard: the member number
                // right-padded to 31 spaces plus "/", then encrypted. Only the first
                // space-separated token of the read data is decrypted.
                if (_cardReader is CardReader_SLE4442 || _cardReader is CardReader_SLE4428)
				{
					// 先解密,再去掉最后一个字节,然后取32
                    var error = "";
                    var readData = _cardReader.ReadData(0, 0, _setting.ICCardPassword, ref error);
					if (!string.IsNullOrWhiteSpace(readData))
					{
						cardNo = readData.Split(new char[]
						{
							' '
						}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
						cardNo = cardNo ?? string.Empty;
						cardNo = SIEncrypt.pbDecrypt(cardNo);
						if (cardNo.Length > 0)
						{
							cardNo = cardNo.Remove(cardNo.Length - 1);
						}
						// Traced for member "12345": decrypted "12345" plus 26 spaces and "/" (32
						// chars) loses the "/" to give 31 chars, PadLeft(32) adds one leading
						// space, Substring keeps all 32, and Trim gives "12345". Longer results
						// are cut to their first 32 characters.
						cardNo = cardNo.PadLeft(32).Substring(0, 32).Trim();
					}
					else
					{
						if (string.IsNullOrEmpty(error))
						{
							this.Information("此卡为空卡!");
						}
						else
						{
							this.Error(string.IsNullOrWhiteSpace(error) ? "读卡失败!" : error);
						}
						return;
					}
				}
			}
            catch (Exception ex)
            {
                // The exception is logged and then shown twice, through the window helper and a
                // plain message box.
                Logger.Error(ex,"");
                this.Error(ex.Message);
                MessageBox.Show(ex.Message);
                return;
            }
            if (!string.IsNullOrEmpty(cardNo))
            {
                // Caret is placed after the number so the user can edit or confirm it at once.
                txtNo.Text = cardNo;
                txtNo.Focus();
                txtNo.CaretIndex = cardNo.Length;
            }
        }
    }
}
