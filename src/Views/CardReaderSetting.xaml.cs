/*
 * Edits the card reader settings on a copy of AppConfig.CardReaderSetting and, on OK, writes them
 * both to the XML config file and back into AppConfig. The copy is made by serializing to XML and
 * deserializing again, so the window never binds the live object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVMETOR.Core.Utils;
using EVMETOR.Food.Tools.ViewModels;
using System.Xml.Linq;
using EVMETOR.Core;
using EVMETOR.Food.Tools.Business;

namespace EVMETOR.Food.Tools.Views
{
    /// <summary>
    /// CardReaderSetting.xaml 的交互逻辑
    /// </summary>
    public partial class CardReaderSetting : Window
    {
        /// <summary>
        /// ViewModel is a typed view of DataContext, so the XAML bindings and this code share one
        /// object.
        /// </summary>
        public CardReaderSettingViewModel ViewModel
        {
            get { return DataContext as CardReaderSettingViewModel; }
            set { DataContext = value; }
        }
        public CardReaderSetting()
        {
            InitializeComponent();
            var temp = Singleton<AppConfig>.Instance.CardReaderSetting;
            // A missing setting is replaced by a default view model so that the window can still
            // open.
            if (temp == null)
            {
                temp = new CardReaderSettingViewModel();
            }
            //编辑副本,取消时当前设置不变
            ViewModel = SerializationHelper.DeserializeObjectFromXml<CardReaderSettingViewModel>(SerializationHelper.SerializeObjectToXml(temp));
        }

        /// <summary>
        /// 确定按钮处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            String str = SerializationHelper.SerializeObjectToXml(ViewModel);
            var temp = XDocument.Parse(str);
            var doc = XDocument.Load(Singleton<AppConfig>.Instance.ConfigFile);
            // The serialized view model's root element takes the place of the existing
            // CardReaderSetting element under Configuration, or is appended when that element is
            // absent; the rest of the file is kept.
            var setting = doc.Element("Configuration").Element("CardReaderSetting");
            if (setting == null)
            {
                doc.Element("Configuration").Add(temp.Document.FirstNode);
            }
            else
            {
                setting.ReplaceWith(temp.Document.FirstNode);
            }
            doc.Save(Singleton<AppConfig>.Instance.ConfigFile);
            // AppConfig gets a fresh object deserialized from the saved XML, so it does not share
            // the instance bound to this window.
            Singleton<AppConfig>.Instance.CardReaderSetting = SerializationHelper.DeserializeObjectFromXml<CardReaderSettingViewModel>(temp.Document.FirstNode.ToString());
            this.Information("保存成功!");
            Close();
        }

        /// <summary>
        /// 取消按钮处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only Cancel sets DialogResult to false; OK closes without setting it.
            DialogResult = false;
            Close();
        }
    }
}
