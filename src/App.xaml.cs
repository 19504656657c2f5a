/*
 * Application entry point that guards startup before any window opens. A named mutex keyed on the
 * application name allows only one running instance, and the process also exits unless it runs as
 * administrator. It then fixes the thread culture, hooks logging of unhandled exceptions and picks
 * the first window. If the app settings lack a WebAddress it opens Config.xaml. Otherwise it
 * stores the address in a new AppConfig singleton, runs AppInitialization and opens Login.xaml.
 * The mutex is held for the whole run and released in OnExit.
 */
using EVMETOR.Core;
using EVMETOR.Core.Utils;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Configuration;

namespace EVMETOR.Food.Tools
{
    public partial class App : Application
    {

        /// <summary>
        /// Static so the handle stays referenced for the whole run; a collected mutex would no
        /// longer stop a second instance.
        /// </summary>
        private static Mutex mutex;  //辅助工具进程

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createNew;
            // With initiallyOwned true this process owns the mutex when createNew comes back true;
            // false means another process already created it.
            mutex = new Mutex(true, AppDomain.CurrentDomain.SetupInformation.ApplicationName, out createNew);
            if (!createNew)
            {
                System.Windows.MessageBox.Show("程序已启动，不能重复运行!");
                mutex.Close();
                // Environment.Exit ends the process at once, without returning to WPF startup.
                Environment.Exit(0);
            }
            else if (!IsAdministrator())
            {
                System.Windows.MessageBox.Show("当前运行程序的用户身份为非管理员用户,请用管理员身份登录并运行程序!");
                Environment.Exit(0);
            }
            else
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                Thread.CurrentThread.CurrentCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                // Only the UI thread's culture changes, and short dates there read as
                // year-month-day joined by dashes.
                Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
                // This handler only logs and cannot keep the process alive once IsTerminating is
                // true.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                //读取本地配置文件获取WebService的地址,如果地址为空则打开配置窗口
                //否则显示登陆窗口
                var appconfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // The address comes from the executable's .config appSettings, and a missing key
                // or a blank value both count as unconfigured.
                var setWsAddress = appconfig.AppSettings.Settings["WebAddress"];
                if (setWsAddress == null || string.IsNullOrWhiteSpace(setWsAddress.Value))
                {
                    this.StartupUri = new Uri("Config.xaml", UriKind.Relative);
                }
                else
                {
                    // AppConfig is created only on this branch, so the Config.xaml path leaves the
                    // singleton unset here.
                    Singleton<AppConfig>.Instance = new AppConfig
                    {
                        WebAddress = setWsAddress.Value,
                    };
                    //初始化全局信息
                    var appini = new AppInitialization();
                    // Must follow the assignment above, because initialization reads WebAddress
                    // and sets ConfigFile on this instance.
                    appini.Initialize();
                  
                    // StartupUri is set before base.OnStartup, which replaces the MainWindow.xaml
                    // named in App.xaml.
                    this.StartupUri = new Uri("Login.xaml", UriKind.Relative);
                }
                base.OnStartup(e);
            }
            
        }

        /// <summary>
        /// 判断是否以管理员身份运行
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (mutex != null)
            {
                // ReleaseMutex works only on the owning thread, which here is the startup thread
                // that created the mutex.
                mutex.ReleaseMutex();
            }
            base.OnExit(e);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                if (e.IsTerminating)
                {
                    Logger.Fatal(ex);
                }
                else
                {
                    Logger.Error(ex);
                }
            }
        }
    }
}
