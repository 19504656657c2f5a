/*
 * Carries the login and database connection fields of the configuration view, plus the product
 * choices; its properties raise no change notification.
 */
using System.Collections.ObjectModel;

namespace EVMETOR.Food.Tools.ViewModels
{
    public class ConfigViewModel : BaseViewModel
    {
        public string WebAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SystemVersion { get; set; }
        /// <summary>
        /// 数据库地址
        /// </summary>
        public string DbAddress { get; set; }
        /// <summary>
        /// 数据库端口
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 数据库名
        /// </summary>
        public string DbName { get; set; }
        /// <summary>
        /// 产品
        /// </summary>
        public ObservableCollection<object> Products
        {
            get;
            set;
        }

        public ConfigViewModel()
        {
            // Each product is an anonymous Key/Value pair, with Key the code and Value the display
            // name.
            this.Products = new ObservableCollection<object>(){
                new{ Key="isshsk9",Value="汇食客9"},
            };
        }
    }
}
