using RalraTia.Model.Entities.Account;
using System.Collections.Generic;

namespace RalraTia.Model
{
    /// <summary>
    /// We use this interface to allow dynamically created parameters for the model.
    /// </summary>
    public interface IParameterContainer
    {
        List<OptParamRecord> ModelParameters { get; set; }
        List<OptParamRecord> PEParameters { get; set; }
        List<OptParamRecord> DatabaseParameters { get; set; }
    }
}
