/*
 * What an OptParamRow needs from the view model that lists it: the level being edited, the ids of
 * that level, and the calls that store or remove its parameter. ParametersViewModel implements it.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;

namespace RalraTia.Client.WPF.ViewModels
{
    public interface IParametersViewModel
    {
        OptParameterLevel LoadLevel { get; }
        string ScenarioID { get; }
        string ProjectID { get; }

        void DeleteRow(OptParamRow row);
        void UpsertRecord(OptParamRecord param);
        void DeleteParameter(OptParamRecord param);
    }
}
