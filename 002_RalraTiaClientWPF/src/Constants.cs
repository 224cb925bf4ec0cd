/*
 * Shared string keys and format patterns for the client: tags for parse results, memory figures,
 * objective and statistic types, a callback objective identifier, and display formats for dates,
 * times and numbers.
 */
namespace RalraTia.Client.WPF
{
    public class Constants
    {
        public const string PARSE_LP = "PARSELP";
        public const string PARSE_ME = "PARSEME";
        public const string PARSE_DISPLAY = "DISPLAY";
        public const string PARSE_LOGFILE = "LOGFILE";
        public const string PARSE_STATUS = "STATUS";

        public const string MEM_CURRENT = "CURRENT";
        public const string MEM_TOTAL = "Total";
        public const string MEM_AVAILABLE = "Available";

        public const string STATUS_OVERRIDE_OPTIMAL = "OKSolution";

        public const string OBJ_TYPE_LP = "LP";
        public const string OBJ_TYPE_ME = "ME";
        public const string OBJ_TYPE_BEST_BOUND = "BB";

        public const string STAT_TYPE_NODE = "Node";
        public const string STAT_TYPE_NODE_DEPTH = "NodeDepth";
        public const string STAT_TYPE_OBJECTIVE = "Objective";
        /// <summary>
        /// Same value as OBJ_TYPE_BEST_BOUND, so a plain string comparison cannot tell the two
        /// apart.
        /// </summary>
        public const string STAT_TYPE_BEST_BOUND = "BB";

        public const string CALLBACK_OBJECTIVE_IDENTIFIER = "LPOBJX";

        public const string FORMAT_DATE_TIME = "dd-MMM-yyyy HH:mm:ss";
        public const string FORMAT_TIME = "HH:mm:ss";
        public const string FORMAT_MINUTES = "00:mm:ss";
        /// <summary>
        /// Grouped with two decimals in the current culture; for example 1234.5 gives 1,234.50
        /// under en-US.
        /// </summary>
        public const string FORMAT_DECIMAL = "#,##0.00";
        public const string FORMAT_DOUBLE = "#,##0.00";
        public const string FORMAT_LONG = "#,##0";

    }
}
