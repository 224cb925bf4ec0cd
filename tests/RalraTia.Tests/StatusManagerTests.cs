using System;
using RalraTia.Model;
using RalraTia.Model.Entities.Application;
using Xunit;

namespace RalraTia.Tests
{
    public class StatusManagerTests
    {
        [Fact]
        public void UpdateStatusUpsertsThisProcessesStatusRow()
        {
            var manager = new StatusManager(Storage.ConnectionString) { ProcessName = "tests", UserID = "user@example.com" };
            manager.EnableHeartBeat = false;

            manager.UpdateStatus("Open");
            manager.UpdateStatus("Closed");

            var row = new StatusTable(Storage.ConnectionString).GetRecord(manager.ProcessID.ToString());
            Assert.Equal(("Closed", "tests", "user@example.com", Environment.MachineName), (row.Message, row.ProcessName, row.UserID, row.HostName));
            // The process id is kept between runs, so a second manager writes the same row.
            Assert.Equal(manager.ProcessID, new StatusManager { EnableHeartBeat = false }.ProcessID);
        }

        [Fact]
        public void UpdateStatusRefusesAnUnconfiguredManager()
        {
            var manager = new StatusManager { EnableHeartBeat = false };
            var ex = Assert.Throws<Exception>(() => manager.UpdateStatus("Open"));
            Assert.StartsWith("StatusManager has not been configured", ex.Message);
        }
    }
}
