/*
 * Base for view models bound in WPF: OnPropertyChanged raises PropertyChanged, and an empty name
 * tells bindings that every property changed.
 */
using System.ComponentModel;

namespace EVMETOR.Food.Tools.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
