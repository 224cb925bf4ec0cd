/*
 * Collects alert statistics per stage from whichever AlertManager is attached. On each AlertSent
 * event it keeps the highest AlertLevel seen for the stage, increments a total count and marks
 * stages reported as having potential issues. The query methods read these static tables, and
 * Reset clears them. All of this state is static and shared across the process.
 */
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalraTia.Model
{
    public static class StageStatusTracker
    {
        private static AlertManager _AlertManager;

        /// <summary>
        /// Swapping managers unsubscribes from the old one before subscribing to the new one, so a
        /// replaced manager's events stop counting. Totals gathered so far are kept until Reset.
        /// </summary>
        public static AlertManager AlertManager
        {
            get
            {
                return _AlertManager;
            }
            set
            {
                if (_AlertManager != value)
                {
                    if (_AlertManager != null)
                    {
                        _AlertManager.AlertSent -= AlertManager_AlertSent;
                    }
 

                    _AlertManager = value;



                    if (_AlertManager != null)
                    {
                        _AlertManager.AlertSent += AlertManager_AlertSent;
                    }
                }
            }
        }

        /// <summary>
        /// A higher level replaces a lower one by the enum's numeric order, never the other way
        /// round. AlertCount grows on every event, and a potential-issue flag, once set to true,
        /// stays true until Reset.
        /// </summary>
        public static void AlertManager_AlertSent(object sender, AlertRecord e)
        {

            if (levels.ContainsKey(e.Stage))
            {
                if (levels[e.Stage] < e.Level)
                {
                    levels[e.Stage] = e.Level;
                }
            }
            else
            {
                levels[e.Stage] = e.Level;
            }

            AlertCount++;

            if (e.HasPotentialIssue)
            {
                potentialIssues[e.Stage] = true;
            }

        }

        /// <summary>
        /// Keyed by stage; a stage is present only after at least one alert for it.
        /// </summary>
        static Dictionary<StatusStage,AlertLevel> levels = new Dictionary<StatusStage,AlertLevel>();
        static Dictionary<StatusStage, bool> potentialIssues = new Dictionary<StatusStage, bool>();

        public static int AlertCount { get; private set; } = 0;

        public static void Reset()
        {
            levels.Clear();
            potentialIssues.Clear();
            AlertCount = 0;
        }

        /// <summary>
        /// A stage whose highest recorded level is AlertLevel.None reports no alerts, even though
        /// its events still count in AlertCount.
        /// </summary>
        public static Boolean HasAlerts(StatusStage stage)
        {
            if (levels.ContainsKey(stage))
            {
                return (levels[stage] != AlertLevel.None);
            }
            return false;
        }

        public static Boolean HasPotentialIssues(StatusStage stage)
        {
            if (potentialIssues.ContainsKey(stage))
            {
                return potentialIssues[stage];
            }
            return false;
        }

        public static Boolean HasAnyAlerts
        {
            get
            {
                return (AlertCount > 0);
            }
        }

        public static AlertLevel GetMaxLevel(StatusStage stage)
        {
            if (levels.ContainsKey(stage))
                return levels[stage];
            else return AlertLevel.None;
        }

        /// <summary>
        /// Takes the highest level across all stages by enum order, or None when nothing has been
        /// recorded since the last Reset.
        /// </summary>
        public static AlertLevel GetMaxLevelForAllStages()
        {
            if (levels.Count == 0)
                return AlertLevel.None;
            else
                return levels.Select(t => t.Value).Max();
        }
    }
}
