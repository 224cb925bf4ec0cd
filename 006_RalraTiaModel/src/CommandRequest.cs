/*
 * Carries a command for a worker host as JSON: Serialize writes every public property including
 * MessageVersion, and Deserialize builds a new request from text.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace RalraTia.Model
{
    public class CommandRequest
    {
        public string ProcessName { get; set; }
        public string Host { get; set; }
        public string TargetHost { get; set; }
        public string Command { get; set; }
        public string Parameters { get; set; }
        public string UserID { get; set; }
        public string ScenarioID { get; set; }
        public string MessageVersion
        {
            get
            {
                // Read-only and computed from this assembly's version, so it is written to JSON
                // but never set when reading; a received request reports the receiver's version.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }

    public static class CommandRequestExtensions
    {
        public static string Serialize( this CommandRequest command )
        {
            return JsonConvert.SerializeObject(command);
        }

        public static CommandRequest Deserialize( this CommandRequest cr, string input)
        {
            // Ignores the instance it is called on and returns a new object.
            return JsonConvert.DeserializeObject<CommandRequest>( input );
        }

    }
}
