/*
 * Fills and shows a MessageBoxView: the owner, caption and position are set first, then Show puts
 * the message, its image and the buttons in the view, shows it as a dialog and returns the button
 * clicked (None when the box is closed without one).
 */
using System.Windows;
using EVMETOR.Food.Tools.ViewModels;

namespace EVMETOR.Food.Tools.MsgBox
{
    public class MessageBoxViewModel : BaseViewModel
    {
        private MessageBoxResult _defaultButton = MessageBoxResult.OK;

        internal MessageBoxView View { get; set; }

        internal MessageBoxResult Result { get; set; }

        public Window Owner { get; set; }

        public string Caption { get; set; }

        public MessageBoxPosition Position { get; set; }

        public string Message { get; private set; }

        public string ImageText { get; private set; }

        public void SetDefaultButton(MessageBoxResult button)
        {
            _defaultButton = button;
        }

        public MessageBoxResult Show(string message, MessageBoxImage image, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            Message = message;
            ImageText = "ℹ✖⚠?"[(int)image].ToString();
            OnPropertyChanged("");
            // A window that has not been shown yet cannot own the box, which then centres on the
            // screen.
            View.Owner = Owner != null && Owner.IsLoaded ? Owner : null;
            View.WindowStartupLocation = Position == MessageBoxPosition.CenterOwner && View.Owner != null
                ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            View.SetButtons(buttons, _defaultButton);
            Result = MessageBoxResult.None;
            View.ShowDialog();
            return Result;
        }
    }

    public enum MessageBoxPosition
    {
        CenterOwner,
        CenterScreen
    }

    public enum MessageBoxImage
    {
        Information,
        Error,
        Warning,
        Question
    }
}
