/*
 * Checks two paths through AppConfig. LoadReader returns a reader from the registered-reader
 * singleton only when settings exist and name a registered type, and it reports each missing step
 * in errMsg. A CardReaderSettingViewModel serialized to XML and nested under a Configuration root
 * deserializes back with its type, port and baud. Each LoadReader step replaces the registry
 * singleton first.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using EVMETOR.Core;
using EVMETOR.Core.Utils;
using EVMETOR.Food.Tools.CardReader;
using EVMETOR.Food.Tools.ViewModels;
using Xunit;

namespace EVMETOR.Food.Tools.Tests
{
    public class AppConfigTests
    {
        [Fact]
        public void LoadReader_refuses_until_a_registered_reader_is_set_then_gives_it()
        {
            var reader = new CardReader_SLE4442();
            var config = new AppConfig();
            string errMsg = "";

            Singleton<IDictionary<string, ICardReader>>.Instance = new Dictionary<string, ICardReader>();
            // With no readers registered, LoadReader returns null with the no-supported-hardware
            // message, even though no settings are set either.
            Assert.Null(config.LoadReader(ref errMsg));
            Assert.Equal("没有受支持的读卡器硬件设备", errMsg);

            Singleton<IDictionary<string, ICardReader>>.Instance = new Dictionary<string, ICardReader> { { reader.TypeName, reader } };
            Assert.Null(config.LoadReader(ref errMsg));
            Assert.StartsWith("还没有设置读卡器参数", errMsg);

            // A default settings object counts as unset, just like the null one before it.
            config.CardReaderSetting = new CardReaderSettingViewModel();
            Assert.Null(config.LoadReader(ref errMsg));
            Assert.StartsWith("还没有设置读卡器参数", errMsg);

            // Here the type is set but absent from the registry, which holds only the SLE4442
            // reader, so the not-found message comes back whatever the port is.
            config.CardReaderSetting.SettingType = "SLE4428";
            config.CardReaderSetting.SettingPort = "100";
            Assert.Null(config.LoadReader(ref errMsg));
            Assert.StartsWith("受支持的硬件列表中找不到", errMsg);

            config.CardReaderSetting.SettingType = "SLE4442";
            // The lookup matches SettingType against the key, which is reader.TypeName, and
            // returns the registered instance itself rather than a copy.
            Assert.Same(reader, config.LoadReader(ref errMsg));
        }

        [Fact]
        public void Reader_settings_saved_as_CardReaderSetting_does_load_back_as_AppInitialization_loads_them()
        {
            var setting = new CardReaderSettingViewModel { SettingType = "MF_RF35LT", SettingPort = "2", SettingBaud = 115200 };
            // FirstNode of the serialized document is the CardReaderSetting element, and it is
            // wrapped in a Configuration root to form the file.
            var element = XDocument.Parse(SerializationHelper.SerializeObjectToXml(setting)).Document.FirstNode;
            var file = new XDocument(new XElement("Configuration", element));

            var loaded = SerializationHelper.DeserializeObjectFromXml<CardReaderSettingViewModel>(
                file.Document.Element("Configuration").Element("CardReaderSetting").ToString());
            Assert.Equal("MF_RF35LT", loaded.SettingType);
            // SettingPort "2" comes back through Port as the integer 2.
            Assert.Equal(2, loaded.Port);
            Assert.Equal(115200, loaded.SettingBaud);
        }
    }
}
