/*
 * Drives the license step of setup. ValidateLicense copies the user ID from the shared settings
 * view model, loads that user's cloud settings, and then sets a flag and a message that the wizard
 * binds to. Settings exposes the same settings instance for binding.
 */
using RalraTia.Core;
using System;
using System.Threading.Tasks;

namespace RalraTia.Client.WPF.ViewModels;

public class SetupWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Taken from the locator when this view model is constructed, so the wizard shares the
    /// app-wide settings.
    /// </summary>
    SettingsViewModel settings = ViewModelLocator.SettingsViewModel;

    public SetupWizardViewModel()
    {

    }

    public async Task ValidateLicense()
    {
        UserID = settings.UserID;
        // Cloud settings are loaded before LicenseValid and UserName are read below.
        await settings.LoadUserCloudSettings();
        // 36 characters is the length of a hyphenated GUID. Any other length clears the message
        // and leaves UserIDIsGood as it was.
        if (UserID.Length == 36)
        {
            if (settings.LicenseValid)
            {
                UserIDIsGood = true;
                LicenseMessage = "License activated, Welcome " + settings.UserName + "!";
            }
            else
            {
                UserIDIsGood = false;
                LicenseMessage = "A License is not found for your user ID, please contact Contoso Analytics.";
            }
        }
        else
            LicenseMessage = "";
    }



    #region Variables
    private string _UserID = string.Empty;
    public string UserID
    {
        get => _UserID;
        set
        {
            // The comparison uses the value before lowercasing. Assigning "ABC" while "abc" is
            // stored therefore stores "abc" again and raises the notification anyway.
            if (value != _UserID)
            {
                _UserID = value.ToLower();
                this.OnPropertyChanged(b => b.UserID);
            }
        }
    }

    private string _LicenseMessage = string.Empty;
    public string LicenseMessage
    {
        get => _LicenseMessage;
        set
        {
            if (value != _LicenseMessage)
            {
                _LicenseMessage = value;
                this.OnPropertyChanged(b => b.LicenseMessage);
            }
        }
    }

    private bool _UserIDIsGood = false;
    public bool UserIDIsGood
    {
        get => _UserIDIsGood;
        set
        {
            if (value != _UserIDIsGood)
            {
                _UserIDIsGood = value;
                this.OnPropertyChanged(b => b.UserIDIsGood);
            }
        }
    }

    #endregion

    public SettingsViewModel Settings => settings;

}
