/*
 * Checks the operator against the member service. On success the operator and the operator's
 * menus go into AppConfig, the main window opens and this one closes; any other answer is shown.
 */
using EVMETOR.Core;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.ViewModels;
using System.Windows;

namespace EVMETOR.Food.Tools
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : Window
    {
        public LoginModel ViewModel
        {
            get { return DataContext as LoginModel; }
            set { DataContext = value; }
        }

        public Login()
        {
            InitializeComponent();
            ViewModel = new LoginModel();
            txtUserName.Focus();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = txtPassword.Password;
            IUserService userService = new UserService();
            string result = userService.ValidateUserLogin(ViewModel);
            if (result != "成功")
            {
                this.Error(result);
                return;
            }
            AppConfig config = Singleton<AppConfig>.Instance;
            config.CurrentOperator = ViewModel.UserName;
            config.Permissions = userService.GetUserPermissions(ViewModel.UserName);
            new MainWindow().Show();
            Close();
        }
    }
}
