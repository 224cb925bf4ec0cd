/*
 * Bundles the model, PE and database OptParamRecord lists behind IParameterContainer and converts
 * the whole bundle to and from JSON in one call.
 */
using Newtonsoft.Json;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using System.Collections.Generic;


namespace RalraTia.Model
{
    public class ParameterContainer : IParameterContainer
    {
        /// <summary>
        /// Each list starts empty, so a new container serializes as three empty arrays.
        /// </summary>
        public List<OptParamRecord> ModelParameters { get; set; } = new List<OptParamRecord>();
        public List<OptParamRecord> PEParameters { get; set; } = new List<OptParamRecord>();
        public List<OptParamRecord> DatabaseParameters { get; set; } = new List<OptParamRecord>();
 
    }
    public static class ParameterContainerExtensions
    {
        public static string SerializeParameters(this ParameterContainer container)
        {

            return JsonConvert.SerializeObject(container);
        }

        /// <summary>
        /// Returns null instead of throwing when input cannot be parsed into this shape; the
        /// receiver is ignored.
        /// </summary>
        public static ParameterContainer DeserializeParameters(this ParameterContainer or, string input)
        {
            try
            {
                return JsonConvert.DeserializeObject<ParameterContainer>(input);
            }
            catch
            {
                return null;
            }
        }
    }
}
