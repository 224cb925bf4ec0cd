/*
 * Carries one log entry's level, source, message, exception type, stack and details, with
 * MessageVersion computed from this assembly's version rather than stored.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace RalraTia.Model
{
    public class LogItem
    {
        private Guid _logID;

        public Guid LogID
        {
            get { return _logID; }
            set
            {
                // Assigns only on change; unlike AlertManager's setters, no further action
                // follows.
                if (_logID != value)
                {   _logID = value;
                }
            }
        }

        public string Level { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public string Stack { get; set; }

        public string ExceptionType { get; set; }

        public string Details { get; set; }

        public string MessageVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }


    }
}
