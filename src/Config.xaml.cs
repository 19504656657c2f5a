/*
 * Asks for the member service address when the executable's appSettings have none. Saving writes
 * WebAddress into those appSettings and ends the program, whose next start reads it.
 */
using EVMETOR.Food.Tools.ViewModels;
using System.Configuration;
using System.Windows;

namespace EVMETOR.Food.Tools
{
    /// <summary>
    /// Config.xaml 的交互逻辑
    /// </summary>
    public partial class Config : Window
    {
        public ConfigViewModel ViewModel
        {
            get { return DataContext as ConfigViewModel; }
            set { DataContext = value; }
        }

        public Config()
        {
            InitializeComponent();
            ViewModel = new ConfigViewModel();
            txtWebAddress.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing a missing key does nothing, so this adds the address or replaces it.
            config.AppSettings.Settings.Remove("WebAddress");
            config.AppSettings.Settings.Add("WebAddress", ViewModel.WebAddress);
            config.Save(ConfigurationSaveMode.Modified);
            this.Information("保存成功,程序下次启动时使用此地址!");
            Application.Current.Shutdown();
        }
    }
}
