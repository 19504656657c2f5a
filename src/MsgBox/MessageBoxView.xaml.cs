/*
 * The dialog behind the Extensions message helpers. Its MessageBoxViewModel resource fills it and
 * shows it; each button closes it with its own result.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVMETOR.Food.Tools.MsgBox
{
    public partial class MessageBoxView : Window
    {
        /// <summary>
        /// The view model comes from the window's resource named ViewModel, which
        /// InitializeComponent creates first; handing it this window lets its Show fill and display
        /// it.
        /// </summary>
        public MessageBoxView()
        {
            InitializeComponent();
            ((MessageBoxViewModel)FindResource("ViewModel")).View = this;
        }

        /// <summary>
        /// 显示所需的按钮并设置默认按钮
        /// </summary>
        internal void SetButtons(MessageBoxButton buttons, MessageBoxResult defaultButton)
        {
            // YesNo and YesNoCancel show Yes and No together; e.g. OKCancel shows OK and Cancel
            // and hides Yes and No.
            btnOK.Visibility = buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            btnYes.Visibility = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            btnNo.Visibility = btnYes.Visibility;
            btnCancel.Visibility = buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            foreach (Button btn in new[] { btnOK, btnYes, btnNo, btnCancel })
            {
                // Only the button whose result equals defaultButton answers Enter, even when that
                // button is hidden.
                btn.IsDefault = ResultOf(btn) == defaultButton;
            }
        }

        private MessageBoxResult ResultOf(Button btn)
        {
            // Any button that is not OK, Yes or No maps to Cancel.
            return btn == btnOK ? MessageBoxResult.OK : btn == btnYes ? MessageBoxResult.Yes : btn == btnNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
        }

        /// <summary>
        /// The result is stored before closing, so Show, waiting on ShowDialog, returns it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((MessageBoxViewModel)FindResource("ViewModel")).Result = ResultOf((Button)sender);
            Close();
        }
    }
}
