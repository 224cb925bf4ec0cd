/*
 * Holds the fixed set of service status strings and, once per type, gathers every public static
 * string field's value into a private list by reflection. IsValid, ToList, Where and Select all
 * read that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalraTia.Model.Constants
{
    public static class ServiceStatus
    {
        public const string New = "New";
        public const string Initializing = "Initializing";
        public const string Ready = "Ready";
        public const string Running = "Running";
        public const string Completed = "Completed";
        public const string StopRequested = "Stop Requested";
        public const string ErrorStopped = "Error Stopped";

        /// <summary>
        /// Only string fields declared on this class are collected, so a new public const string
        /// joins the list without further changes; this private field is skipped.
        /// </summary>
        private static readonly List<string> _Statuses = typeof(ServiceStatus)
                       .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                       .Where(f => f.FieldType == typeof(string))
                       .Select(f => (string)f.GetValue(null))
                       .ToList();

        /// <summary>
        /// The check is an exact, case-sensitive match: "Stop Requested" passes, while
        /// "StopRequested" or null returns false.
        /// </summary>
        public static bool IsValid(string value)
        {
            return _Statuses.Any(x => x == value);
        }

        /// <summary>
        /// Returns a new list, so callers cannot change the shared one.
        /// </summary>
        public static List<string> ToList() => _Statuses.ToList();
        public static IEnumerable<string> Where(Func<string, bool> predicate) => _Statuses.Where(predicate);
        public static IEnumerable<T> Select<T>(Func<string, T> selector) => _Statuses.Select(selector);
    }
}
