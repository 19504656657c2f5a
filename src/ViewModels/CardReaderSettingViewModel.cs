/*
 * Holds the card reader choice as it is saved to XML and offers the option lists a settings view
 * can bind to. From this class only SettingBaud, SettingPort and SettingType are serialized, under
 * the CardReaderSetting root; the option lists and the derived Port are XmlIgnore. The constructor
 * fills the lists and defaults to no reader, no port and 9600 baud.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EVMETOR.Food.Tools.ViewModels
{
    [System.Serializable]
    [XmlRootAttribute(ElementName = "CardReaderSetting")]
    public class CardReaderSettingViewModel : BaseViewModel
    {
        [XmlIgnore]
        public IList<object> CardReaderTypes { get; set; }
        [XmlIgnore]
        public IList<object> Ports { get; set; }
        [XmlIgnore]
        public IList<object> CommunicationBauds { get; set; }

        public int SettingBaud { get; set; }
        public string SettingPort { get; set; }

        /// <summary>
        /// Port parses SettingPort: empty text gives 0, values above 10 give 0, and others pass
        /// through. For example "2" (COM3) gives 2, "-1" (NONE) gives -1 and "100" (USB) gives 0;
        /// non-numeric text makes Convert.ToInt16 throw.
        /// </summary>
        [XmlIgnore]
        public short Port
        {
            get
            {
                if (!string.IsNullOrEmpty(this.SettingPort))
                    return Convert.ToInt16(this.SettingPort) > 10 ? (short)0 : Convert.ToInt16(this.SettingPort);
                else
                    return 0;
            }
        }
        public string SettingType { get; set; }

        public CardReaderSettingViewModel()
        {
            // Key is the text shown, Value is the string kept in SettingType.
            this.CardReaderTypes = new List<object>(){
                new{Key="NONE",Value="NONE"},
                new{Key="明华RFM1[非接触式]",Value="MF_RF35LT"},
                new{Key="明华澳汉SLE4442[接触式]",Value="SLE4442"},
                new{Key="明华澳汉SLE4428[接触式]",Value="SLE4428"},
                new{Key="龙飞",Value="LongFeiCardReader"},
                new{Key="德卡",Value="DCCardReader"},
            };

            // Values are zero-based COM indexes kept as text in SettingPort, with -1 for none and
            // 100 for USB.
            this.Ports = new List<object>(){
                new{Key="NONE",Value=-1},
                new{Key="COM1",Value=0},
                new{Key="COM2",Value=1},
                new{Key="COM3",Value=2},
                new{Key="COM4",Value=3},
                new{Key="USB",Value=100}
            };

            this.CommunicationBauds = new List<object>{
                new { Key = "9600", Value = 9600 },
                new { Key = "19200", Value = 19200 },
                new { Key = "38400", Value = 38400 },
                new { Key = "115200", Value = 115200 }
            };

            // These defaults match the NONE and 9600 entries of the lists above.
            this.SettingBaud = 9600;
            this.SettingPort = "-1";
            this.SettingType = "NONE";
        }
    }
}
