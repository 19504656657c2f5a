/*
 * Holds the process-wide settings in the one instance kept by Singleton<AppConfig>. Plain
 * properties carry values set by other code: the address, the settings file path, the reader
 * settings, the operator and the permissions. DeafaltPassword and UseOldPwd go back to the
 * executable's appSettings on every access instead of caching a value. LoadReader turns the saved
 * reader type into one of the driver instances that AppInitialization registered. When it cannot,
 * it returns null and puts the reason in errMsg.
 */
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace EVMETOR.Food.Tools
{
    /// <summary>
    /// 系统配置集合
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 硬件服务器地址
        /// </summary>
        public string WebAddress { get; set; }

        /// <summary>
        /// SQlite数据库链接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public string ConfigFile { get; set; }

        /// <summary>
        /// 读卡器设置
        /// </summary>
        public CardReaderSettingViewModel CardReaderSetting { get; set; }

        /// <summary>
        /// 当前操作员
        /// </summary>
        public string CurrentOperator { get; set; }

        /// <summary>
        /// 默认密码
        /// </summary>
        public string DeafaltPassword
        {
            get
            {
                // The configuration is opened fresh on each access, so the next get sees a value
                // the setter saved.
                Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                //如果存在key为DeafaltPassword的元素
                var hasKey = config.AppSettings.Settings.AllKeys.Any(x => x.Trim().Equals("DeafaltPassword"));
                if (hasKey)
                {
                    return config.AppSettings.Settings["DeafaltPassword"].Value;
                }
                // A missing key gives an empty string, not null.
                return "";
            }
            set
            {
                Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                //如果存在key为DeafaltPassword的元素
                var hasKey = config.AppSettings.Settings.AllKeys.Any(x => x.Trim().Equals("DeafaltPassword"));
                // Updates the existing entry or adds a new one, then writes only changed sections
                // back to the .config file, which needs write access to the executable's folder.
                if (hasKey)
                    config.AppSettings.Settings["DeafaltPassword"].Value = value;
                else
                    config.AppSettings.Settings.Add("DeafaltPassword", value);
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        /// <summary>
        /// 当前操作员的权限菜单
        /// </summary>
        public IList<MenuModel> Permissions { get; set; }

        /// <summary>
        /// 从读写器型号获取具体的硬件实现
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public ICardReader LoadReader(ref string errMsg)
        {
            // Uses the table built by AppInitialization, which must already be set or Count
            // throws.
            var dic = Core.Singleton<IDictionary<string, ICardReader>>.Instance;
            if (dic.Count == 0)
            {
                errMsg = "没有受支持的读卡器硬件设备";
                return null;
            }
            if (CardReaderSetting == null)
            {
                errMsg = "还没有设置读卡器参数,请先到工具设置中进行相关设置!";
                return null;
            }
            // "NONE" in either the type or the port marks an unset choice; both values must be
            // non-null.
            if (CardReaderSetting.SettingType.Equals("NONE") || CardReaderSetting.SettingPort.Equals("NONE"))
            {
                errMsg = "还没有设置读卡器参数,请先到工具设置中进行相关设置!";
                return null;
            }
            // A type whose files were missing at startup was never registered, so it lands here,
            // as the message's mention of missing files says.
            if (!dic.ContainsKey(CardReaderSetting.SettingType))
            {
                errMsg = "受支持的硬件列表中找不到当前设置的读卡器型号,或相关文件丢失,请在工具设置中设置其它型号读卡器!";
                return null;
            }
            // Returns the shared instance from the table, so every caller gets the same reader
            // object and its connection state.
            var reader = dic[CardReaderSetting.SettingType];
            return reader;
        }

        /// <summary>
        /// 是否继续使用旧密码
        /// </summary>
        public string UseOldPwd
        {
            get
            {
                // Reads the "useold" key the same way DeafaltPassword does, giving an empty string
                // when it is absent.
                Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                //如果存在key为useold的元素
                var hasKey = config.AppSettings.Settings.AllKeys.Any(x => x.Trim().Equals("useold"));
                if (hasKey)
                {
                    return config.AppSettings.Settings["useold"].Value;
                }
                return "";
            }
            set
            {
            }
        }
    }
}
