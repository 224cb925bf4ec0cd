/*
 * Base for the view models: it raises PropertyChanged by name, detects design mode, and reads app
 * settings with a fallback.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RalraTia.Client.WPF.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [Display(AutoGenerateField = false)]
        public bool IsInDesignMode
        {
            // True whenever the running Application is not this program's App type, including when
            // there is no Application at all.
            get { return !(System.Windows.Application.Current is App); }
            set { }
        }

        public string GetSetting(string settingName, string defaultValue)
        {
            try
            {
                // A missing key returns null, so ToString throws and the default is returned
                // instead.
                return System.Configuration.ConfigurationManager.AppSettings[settingName].ToString();
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
