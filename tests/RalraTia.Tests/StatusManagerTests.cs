/*
 * Exercises StatusManager against the table emulator reached through Storage.ConnectionString:
 * status writes, the check for an unconfigured manager, the process id kept in isolated storage,
 * and the heartbeat timer. Every manager made here has EnableHeartBeat set false. The
 * failing-update test does so only after it has checked the timer.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Timers;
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
            // Turned off before any update so the test leaves no heartbeat timer running.
            manager.EnableHeartBeat = false;

            // Both updates land on one row keyed by the process id, so the second overwrites the
            // first and the read-back sees "Closed".
            manager.UpdateStatus("Open");
            manager.UpdateStatus("Closed");

            // The status row's key is the process id as a string.
            var row = new StatusTable(Storage.ConnectionString).GetRecord(manager.ProcessID.ToString());
            Assert.Equal(("Closed", "tests", "user@example.com", Environment.MachineName), (row.Message, row.ProcessName, row.UserID, row.HostName));
            // The process id is kept between runs, so a second manager writes the same row.
            Assert.Equal(manager.ProcessID, new StatusManager { EnableHeartBeat = false }.ProcessID);
        }

        [Fact]
        public void UpdateStatusRefusesAnUnconfiguredManager()
        {
            // No connection string, ProcessName or UserID is given. Assert.Throws needs the exact
            // type Exception, so a subclass would fail the test.
            var manager = new StatusManager { EnableHeartBeat = false };
            var ex = Assert.Throws<Exception>(() => manager.UpdateStatus("Open"));
            Assert.StartsWith("StatusManager has not been configured", ex.Message);
        }

        [Fact]
        public void AnUnreadableStoredProcessIdIsReplaced()
        {
            // Same scope the manager reads from (user and assembly); FileMode.Create truncates any
            // id stored earlier.
            var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            using (var writer = new StreamWriter(store.OpenFile("ProcessID.txt", FileMode.Create)))
                writer.Write("not a guid");

            // Making the manager reads ProcessID.txt; an id that does not parse must be replaced.
            var manager = new StatusManager { EnableHeartBeat = false };

            using var reader = new StreamReader(store.OpenFile("ProcessID.txt", FileMode.Open));
            // The file must hold exactly the new id, with no extra text such as a trailing
            // newline.
            Assert.Equal(manager.ProcessID.ToString(), reader.ReadToEnd());
        }

        [Fact]
        public void AFailedUpdateKeepsTheHeartBeatRunning()
        {
            // Nothing listens on port 1, so the write fails.
            var manager = new StatusManager("DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;TableEndpoint=http://127.0.0.1:1/devstoreaccount1;");

            // ThrowsAny accepts subclasses, since the failing write surfaces through the storage
            // client's own exception type.
            Assert.ThrowsAny<Exception>(() => manager.UpdateStatus("Open"));

            // The private timer is read by reflection; this manager never set EnableHeartBeat, so
            // its timer runs by default.
            var timer = (Timer)typeof(StatusManager).GetField("_hbTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            Assert.True(timer.Enabled);
            // Stops the timer so it does not keep firing at the unreachable endpoint after the
            // test.
            manager.EnableHeartBeat = false;
        }
    }
}
