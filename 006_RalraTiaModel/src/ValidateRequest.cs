/*
 * Carries a key and scenario pair, compares two requests by those two values, and reports the
 * version of the assembly containing this class.
 */
using System;
using System.Reflection;

namespace RalraTia.Model
{
    public class ValidateRequest
    {
        public string Key { get; set; }
        public string Scenario { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ValidateRequest objDef = obj as ValidateRequest;
            if (objDef == null)
            {
                return false;
            }
            // Strings are compared with ordinal, case-sensitive equality, and two null values
            // count as equal.
            return (Key == objDef.Key && Scenario == objDef.Scenario);
        }

        public string MessageVersion
        {
            get
            {
                // GetExecutingAssembly returns the assembly that holds this class, so the value
                // changes only when that assembly's version changes.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        } //track the message version to ensure structure matches
    }
}
