/*
 * An empty view model with only a parameterless constructor.
 */
namespace RalraTia.Client.WPF.ViewModels
{
    public class SettingForProjScenario: ViewModelBase
    {
        public SettingForProjScenario()
        {

        }
    }
}
