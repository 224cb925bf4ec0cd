/*
 * A data carrier for one status update: run, user and scenario IDs, host, source, type, stage,
 * status, message, progress, send and receive times, file name, subject, a final flag and alert
 * summary fields.
 */
using RalraTia.Model.Enums;
using System;

namespace RalraTia.Model
{
    public class StatusUpdateMessage
    {
        public String RunID { get; set; }
        public String Host { get; set; }
        public StatusTargets StatusSource { get; set; }
        public StatusMessageType StatusMessageType { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Nullable so a message can leave progress unset, as HasAlerts, AlertSeverity and
        /// AlertCount can also be left unset.
        /// </summary>
        public Double? PercentComplete { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime RecievedOn { get; set; }
        public StatusType Status { get; set; }
        public StatusStage Stage { get; set; }
        public string FileName { get; set; }
        public String Subject { get; set; }

        public String ScenarioID { get; set; }

        public String UserID { get; set; }

        public Boolean IsFInal { get; set; }

        public Boolean PotentialIssues { get; set; }

        public Boolean? HasAlerts { get; set; }

        public AlertLevel? AlertSeverity { get; set; }

        public int? AlertCount { get; set; }

    }

}
