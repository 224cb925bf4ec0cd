/*
 * Tests AlertManager against the alert table reached through Storage.ConnectionString. Each test
 * sets up a manager through its properties, sends alerts, and then either reads the stored rows
 * back with Stored or listens on AlertSent. The tests cover the fields a stored alert carries,
 * deleting by scenario or by run, and SilentMode, which keeps alerts out of the table while still
 * raising the event. The last test checks that StageStatusTracker.Reset clears potential issues,
 * and it puts the static StageStatusTracker.AlertManager back to null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using Xunit;

namespace RalraTia.Tests
{
    public class AlertManagerTests
    {
        /// <summary>
        /// Reads the whole AlertItem partition and filters it in memory with match. Callers pass
        /// their own scenario or run ID, so rows from other tests in the same partition drop out.
        /// </summary>
        static List<AlertRecord> Stored(Func<AlertRecord, bool> match) =>
            new AlertTable(Storage.ConnectionString).Query(x => x.PartitionKey == "RalraTia.Model.AlertItem").Where(match).ToList();

        [Fact]
        public void SendAlertStoresOneRecordAndDeleteAlertsRemovesTheScenarios()
        {
            var scenario = Guid.NewGuid();
            var manager = new AlertManager { TableConnection = Storage.ConnectionString, ScenarioID = scenario.ToString(), Stage = StatusStage.Validation };

            manager.SendAlert(AlertLevel.Error, "Upload failed", "details");

            var alert = Assert.Single(Stored(a => a.ScenarioID == scenario.ToString()));
            // Sender is expected to be the machine that sent the alert, which is why the expected
            // value is Environment.MachineName rather than a fixed string.
            Assert.Equal((AlertLevel.Error, StatusStage.Validation, "Upload failed", "details", Environment.MachineName),
                (alert.Level, alert.Stage, alert.Message, alert.Details, alert.Sender));
            // The row key is the alert's own ID as text, so each alert gets its own row.
            Assert.Equal(alert.AlertID.ToString(), alert.RowKey);

            // With only a Guid, DeleteAlerts works by scenario. The next test passes
            // deleteByScenario: false to delete by run.
            manager.DeleteAlerts(scenario);
            Assert.Empty(Stored(a => a.ScenarioID == scenario.ToString()));
        }

        [Fact]
        public void DeleteAlertsByRunKeepsOtherRuns()
        {
            Guid run = Guid.NewGuid(), other = Guid.NewGuid();
            var manager = new AlertManager { TableConnection = Storage.ConnectionString, RunID = run.ToString() };
            manager.SendAlert(AlertLevel.Warning, "a", null);
            // Switching RunID between the two sends puts the alerts in different runs, so the
            // delete can be checked for leaving the other run alone.
            manager.RunID = other.ToString();
            manager.SendAlert(AlertLevel.Warning, "b", null);

            manager.DeleteAlerts(run, deleteByScenario: false);

            Assert.Empty(Stored(a => a.RunID == run.ToString()));
            Assert.Single(Stored(a => a.RunID == other.ToString()));
        }

        [Fact]
        public void SendAlertOnChangeSendsOneAlertPerChangeAndSilentModeOnlyRaisesTheEvent()
        {
            var scenario = Guid.NewGuid().ToString();
            var manager = new AlertManager { TableConnection = Storage.ConnectionString, SendAlertOnChange = true, SilentMode = true };
            var heard = new List<AlertRecord>();
            manager.AlertSent += (s, a) => heard.Add(a);

            // Only the first assignment changes the scenario, so it raises one alert and the
            // repeated value raises none. Together with the explicit SendAlert, that gives the two
            // events asserted below, the second being the Information alert.
            manager.ScenarioID = scenario;
            manager.ScenarioID = scenario;
            manager.SendAlert(AlertLevel.Information, "m", "d");

            Assert.Equal(2, heard.Count);
            Assert.Equal(AlertLevel.Information, heard[1].Level);
            Assert.True(manager.SendAlertOnChange);
            // SilentMode means the alerts reach AlertSent handlers but are never written to the
            // table.
            Assert.Empty(Stored(a => a.ScenarioID == scenario));
        }

        [Fact]
        public void StageStatusTrackerResetForgetsPotentialIssues()
        {
            var manager = new AlertManager { SilentMode = true, Stage = StatusStage.Validation };
            // The tracker's AlertManager is static and shared by every test, so it is cleared at
            // the end.
            StageStatusTracker.AlertManager = manager;
            // Marks a potential issue for the manager's Validation stage; this is the state Reset
            // must forget.
            manager.SendAlert(AlertLevel.Warning, "m", "d", potentialIssue: true);

            StageStatusTracker.Reset();

            Assert.False(StageStatusTracker.HasPotentialIssues(StatusStage.Validation));
            StageStatusTracker.AlertManager = null;
        }
    }
}
