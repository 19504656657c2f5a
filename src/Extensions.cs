/*
 * Extension methods used by the windows: a permission test, a validation check over a panel's
 * children, and four message box helpers. CheckPermission reads the current operator and the
 * permission list from the AppConfig singleton, so both must be set before it is called. Each
 * message helper builds a fresh MessageBoxView and takes its view model from the "ViewModel"
 * resource. It then sets the owner, caption, position and default button, shows the box and
 * returns the button that was clicked.
 */
using EVMETOR.Core;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.MsgBox;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVMETOR.Food.Tools
{
    public static class Extensions
    {
        public static bool CheckPermission(this FrameworkElement element)
        {
            // Operator "0000" passes every check; CurrentOperator must be non-null or Equals
            // throws.
            if (Singleton<AppConfig>.Instance.CurrentOperator.Equals("0000"))
                return true;
            string url = string.Empty ;
            // Windows and user controls are identified by their full type name, any other element
            // by its host window's type name plus its own Name, e.g.
            // "EVMETOR.Food.Tools.DebugView:btnRead".
            if (element is Window || element is UserControl)
            {
                url = element.GetType().FullName;
            }
            else
            {
                // The element must already be hosted in a window, because that window's type name
                // forms the key.
                Window w = Window.GetWindow(element);
                url = string.Format("{0}:{1}", w.GetType().FullName, element.Name);
            }
            IList<MenuModel> permissions = Singleton<AppConfig>.Instance.Permissions;
            // With no list loaded, everyone except operator "0000" is refused.
            if (permissions == null)
                return false;
            // A menu's Url may hold several keys separated by '|', and one case-insensitive match
            // in any menu grants access, e.g. "A|B:btnX" matches "b:btnx".
            var suc = permissions.Any(p =>
            {
                List<string> urls = p.Url.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return urls.Any(x => x.Equals(url, StringComparison.CurrentCultureIgnoreCase));
            });
            return suc;
            
        }

        /// <summary>
        /// 检测面板中各子元素的校验是否通过
        /// </summary>
        public static bool CheckSummaryValidation(this Panel element)
        {
            // Only direct children are checked; elements inside nested panels are not looked at.
            foreach (var item in element.Children)
            {
                var errors = Validation.GetErrors(item as UIElement);
                // Returns false at the first child that has any validation error.
                if (errors.Count >0 )
                {
                    return false;
                }
            }
            return true;
        }

        public static MessageBoxResult Information(this Window window, string message, string caption = null)
        {
            var view = new MessageBoxView();
            var vm = (MessageBoxViewModel) view.FindResource("ViewModel");
            // A null caption falls back to the till's default title.
            caption = caption ?? "云帆收银";
            vm.Owner = window;
            vm.Caption = caption;
            vm.Position = MessageBoxPosition.CenterOwner;
            vm.SetDefaultButton(MessageBoxResult.OK);
            return vm.Show(message, MsgBox.MessageBoxImage.Information);
        }

        public static MessageBoxResult Error(this Window window, string message, string caption = null)
        {
            var view = new MessageBoxView();
            var vm = (MessageBoxViewModel)view.FindResource("ViewModel");
            caption = caption ?? "云帆收银";
            vm.Owner = window;
            vm.Caption = caption;
            // Errors centre on the screen, while the other helpers centre on their owner.
            vm.Position = MessageBoxPosition.CenterScreen;
            vm.SetDefaultButton(MessageBoxResult.OK);
            return vm.Show(message, MsgBox.MessageBoxImage.Error);
        }

        public static MessageBoxResult Warning(this Window window, string message, string caption = null)
        {
            var view = new MessageBoxView();
            caption = caption ?? "云帆收银";
            var vm = (MessageBoxViewModel)view.FindResource("ViewModel");
            vm.Owner = window;
            vm.Caption = caption;
            vm.Position = MessageBoxPosition.CenterOwner;
            vm.SetDefaultButton(MessageBoxResult.OK);
            return vm.Show(message, MsgBox.MessageBoxImage.Warning);
        }

        public static MessageBoxResult Confirm(this Window window, string message, MessageBoxButton buttons,
                                               MessageBoxResult defaultButton = MessageBoxResult.Yes,
                                               string caption = null)
        {
            var view = new MessageBoxView();
            var vm = (MessageBoxViewModel)view.FindResource("ViewModel");
            caption = caption ?? "云帆收银";
            vm.Owner = window;
            vm.Caption = caption;
            vm.Position = MessageBoxPosition.CenterOwner;
            // The caller picks which button is the default, Yes unless one is given, and buttons
            // decides which choices appear.
            vm.SetDefaultButton(defaultButton);
            return vm.Show(message, MsgBox.MessageBoxImage.Question, buttons);
        }
    }
}
