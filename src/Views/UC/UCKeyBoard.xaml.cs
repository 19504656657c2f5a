/*
 * Provides an on-screen numeric keypad whose buttons all share one click handler. The handler
 * turns the pressed button into a key string and passes it to the host through btnClickAction.
 * Digit and amount buttons send their caption, while the back, cancel and confirm buttons send
 * BACKSPACE, ESC and ENTER.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVMETOR.Food.Tools.Views.UC
{
    /// <summary>
    /// UCKeyBoard.xaml 的交互逻辑
    /// </summary>
    public partial class UCKeyBoard : UserControl
    {
        public UCKeyBoard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 键盘右下角的确认按钮的文本内容
        /// </summary>
        public string ConfirmText
        {
            get;
            set;
        }

        /// <summary>
        /// 键盘右上角的取消按钮的文本
        /// </summary>
        public string CancelText
        {
            get;
            set;
        }

        /// <summary>
        /// 使用按键代替按钮事件,默认使用Key
        /// </summary>
        [System.ComponentModel.Category("EVMETOR"),
        System.ComponentModel.DefaultValue(true),
        System.ComponentModel.Description("使用按键事件替换按钮点击事件,默认True,通过注册键盘的KeyDown事件来接收此控件的按钮点击,否则通过OnButtonClick接收")]
        public bool UseKeyEventReplaceButtonClick { get; set; }

        /// <summary>
        /// 虚拟数字键盘的Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumKeyBoard_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                string key = string.Empty;
                // Special keys are recognised by the button's x:Name, not its caption, so changing
                // the text of 退格, 取消 or 确认 does not change what they send.
                if (btn.Name.Equals("btnBack"))
                {
                    key = "BACKSPACE";
                }
                else if (btn.Name.Equals("btnCancel"))
                {
                    key = "ESC";
                }
                else if (btn.Name.Equals("btnConfirm"))
                {
                    key = "ENTER";
                }
                else
                {
                    // Every other button sends its Content as written, for example "500", "00" or
                    // ".", so one click can deliver several characters at once.
                    key = btn.Content.ToString();
                }

                // With no handler assigned, clicks are ignored.
                if (this.btnClickAction != null)
                {
                    this.btnClickAction(key);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 当键盘按钮被按下时触发的委托
        /// </summary>
        /// <param name="key"></param>
        public delegate void btnClickHandle(string key);

        /// <summary>
        /// Public delegate field set by the host; assigning replaces any earlier handler, while +=
        /// adds another.
        /// </summary>
        public btnClickHandle btnClickAction = null;
    }
}
