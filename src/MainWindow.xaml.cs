/*
 * Shows the operator's menus from AppConfig.Permissions, in their Order, one button for each menu
 * whose Url names a window of this program that can be made without arguments. A button opens its
 * window as a dialog owned by this one.
 */
using EVMETOR.Core;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVMETOR.Food.Tools
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var permissions = Singleton<AppConfig>.Instance.Permissions ?? new MenuModel[0];
            foreach (var menu in permissions.OrderBy(m => m.Order))
            {
                // A Url holds the keys CheckPermission compares, several joined by '|' and matched
                // without regard to case; a window's key is its full type name.
                Type windowType = menu.Url.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(url => GetType().Assembly.GetType(url, false, true))
                    .FirstOrDefault(t => t != null && typeof(Window).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
                if (windowType == null)
                    continue;
                var button = new Button { Content = menu.Name, Width = 140, Height = 60, Margin = new Thickness(5) };
                button.Click += (s, e) =>
                {
                    var window = (Window)Activator.CreateInstance(windowType);
                    window.Owner = this;
                    window.ShowDialog();
                };
                pnlMenus.Children.Add(button);
            }
        }
    }
}
