/*
 * Announces that a user's files changed for a scenario. Files starts as an empty list, and
 * MessageVersion comes from this assembly's version and has no setter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalraTia.Model
{
    public class FileChangedMessage
    {
        public string UserID { get; set; }
        public string Subject { get; set; }
        public string ScenarioID { get; set; }
        public List<string> Files { get; set; } = new List<string>();
        public string MessageVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
