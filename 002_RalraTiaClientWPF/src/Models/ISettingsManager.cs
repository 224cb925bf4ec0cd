/*
 * Contract for loading settings into a SettingsViewModel and saving them from it.
 */
using RalraTia.Client.WPF.ViewModels;
using System.Security;

namespace RalraTia.Client.WPF.Models
{
    public interface ISettingsManager
    {
        void LoadSettings(SettingsViewModel viewModel);
        void SaveSettings(SettingsViewModel viewModel);
    }
}
