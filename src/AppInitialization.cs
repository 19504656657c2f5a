/*
 * Builds the app's global state at startup in a fixed order. First it logs the web address already
 * held by the AppConfig singleton. Next it binds the local XML settings file and loads any saved
 * card reader settings. Last it discovers card reader drivers. Each step stores its result in a
 * Singleton slot that AppConfig.LoadReader and the windows read later. Initialize must run after
 * Singleton<AppConfig>.Instance is assigned, because the first two steps dereference it.
 */
using EVMETOR.Core;
using EVMETOR.Core.Utils;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace EVMETOR.Food.Tools
{
    public class AppInitialization:IInitialization
    {
        public void Initialize()
        {
            InitServer();
            LoadLocalSetting();
            LoadHardwareDevice();
        }

        private void LoadHardwareDevice()
        {
            var typefinder = new AppDomainTypeFinder();
            // Every reader type the finder returns is created once through its parameterless
            // constructor; a type without one makes CreateInstance throw and stops startup.
            var readers = typefinder.FindClassesOfType<ICardReader>(true);
            Dictionary<string, ICardReader> dic = new Dictionary<string, ICardReader>();
            foreach (var reader in readers)
            {
                var r = Activator.CreateInstance(reader) as ICardReader;
                // DllName is a comma-separated list of file names relative to the app folder, and
                // fs keeps only those missing on disk, e.g. "a.dll,b.dll" with only a.dll present
                // leaves one path, for b.dll.
                List<string> fs = r.DllName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, x)).Where(x => !File.Exists(x)).ToList();
                if (fs.Count > 0)
                {
                    // Aggregate needs a non-empty list, which the Count check guarantees; the
                    // missing paths end up one per line in the warning.
                    string fstr = fs.Aggregate((s1, s2) => { return s1 + "\r\n" + s2; });
                    MessageBox.Show(string.Format("警告:由于以下\r\n{0}\r\n文件丢失,导致型号:{1}的硬件设备不能正常运行,部分功能将导致操作失败!",fstr, r.TypeName), "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // Only readers whose files are all present are registered, keyed by TypeName; a
                // later reader with the same TypeName is dropped, so the first one found wins.
                if (r != null && !dic.ContainsKey(r.TypeName) && fs.Count == 0)
                {
                    dic.Add(r.TypeName, r);
                }
            }
            // The table is stored even when empty; LoadReader then reports that no reader is
            // supported.
            Singleton<IDictionary<string, ICardReader>>.Instance = dic;
        }
        private void LoadLocalSetting()
        {
            // The settings file sits beside the executable and is named after the application with
            // an .xml extension, e.g. Tools.exe gives Tools.xml in the base folder.
            string cfg = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.SetupInformation.ApplicationName) + ".xml");
            Singleton<AppConfig>.Instance.ConfigFile = cfg;
            // A missing file is created with an empty Configuration root, and CardReaderSetting
            // then stays null.
            if (!File.Exists(cfg))
            {
                var d = new XDocument();
                d.Document.Add(new XElement(XName.Get("Configuration", "")));
                d.Save(cfg);
            }
            else
            {
                var d = XDocument.Load(cfg);
                XElement el = d.Document.Element("Configuration").Element("CardReaderSetting");
                // Without a CardReaderSetting element the setting stays null, which LoadReader
                // reports as not yet configured.
                if (el != null)
                {
                    CardReaderSettingViewModel m = SerializationHelper.DeserializeObjectFromXml<CardReaderSettingViewModel>(el.ToString());
                    Singleton<AppConfig>.Instance.CardReaderSetting = m;
                }
            }
        }
        private void InitServer()
        {
            Logger.Info(string.Format("【辅助工具 0001】InitServer，WebAddress：{0}", Singleton<AppConfig>.Instance.WebAddress));
        }
    }
}
