/*
 * Tests the messaging layer. ServiceBusMessenger.ProcessMessage must route each message built by
 * ToSBMessage to its own event on Moderator.Current. ServiceBusManager.Close must close its
 * senders, QueueStorage must raise MessageReceived for a queued message, and OptimizerManager must
 * build an optimizer request from the OptParam table. Dispatch turns a sent message into a
 * received one with ServiceBusModelFactory, so routing is tested without a broker.
 * Moderator.Current is shared, so each handler filters on its own ID and is removed in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using Azure.Storage.Queues;
using Newtonsoft.Json;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using Xunit;

namespace RalraTia.Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// Copies the body, content type, correlation ID and application properties into a received
        /// message, since those are all ProcessMessage gets to route on.
        /// </summary>
        static ServiceBusReceivedMessage Received(ServiceBusMessage sent) =>
            ServiceBusModelFactory.ServiceBusReceivedMessage(body: sent.Body, contentType: sent.ContentType,
                correlationId: sent.CorrelationId, properties: sent.ApplicationProperties);

        /// <summary>Dispatches what ToSBMessage made and returns what the Moderator event carried for this scenario.</summary>
        static T Dispatch<T>(ServiceBusMessage sent, Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Func<T, string> scenarioOf, string scenario)
        {
            var seen = new List<T>();
            // Only events for this call's ID are kept, so traffic from other tests on the shared
            // Moderator does not count.
            EventHandler<T> handler = (s, m) => { if (scenarioOf(m) == scenario) seen.Add(m); };
            subscribe(handler);
            // The messenger is built from an empty Config, so routing needs no connection
            // settings. The finally block removes the handler even when processing throws.
            try { new ServiceBusMessenger(new Config()).ProcessMessage(Received(sent)); }
            finally { unsubscribe(handler); }
            // Exactly one event must arrive for the ID; none or a duplicate fails the test.
            return Assert.Single(seen);
        }

        [Fact]
        public void EachReceivedMessageKindReachesItsModeratorEvent()
        {
            var m = Moderator.Current;
            string id = Guid.NewGuid().ToString();

            var status = Dispatch<StatusUpdateMessage>(new StatusUpdateMessage { ScenarioID = id, Stage = StatusStage.LaneGen, Status = StatusType.Completed, Message = "done" }.ToSBMessage("u"),
                h => m.StatusUpdateMessage += h, h => m.StatusUpdateMessage -= h, x => x.ScenarioID, id);
            Assert.Equal((StatusStage.LaneGen, StatusType.Completed, "done"), (status.Stage, status.Status, status.Message));

            var detail = Dispatch<OptStatusDetail>(new OptStatusDetail { ScenarioID = id, UpdateType = OptStatusDetailType.Objective, ObjectiveType = "LP", Value = 4.5 }.ToSBMessage("u"),
                h => m.OptStatusDetailMessage += h, h => m.OptStatusDetailMessage -= h, x => x.ScenarioID, id);
            Assert.Equal((OptStatusDetailType.Objective, "LP", 4.5), (detail.UpdateType, detail.ObjectiveType, detail.Value));

            // Messages = { ... } adds to an existing collection rather than assigning one, so
            // OptStatusDetailGroup must create Messages itself or this line throws a
            // NullReferenceException.
            var group = Dispatch<OptStatusDetailGroup>(new OptStatusDetailGroup { ScenarioID = id, Sequence = 3, Messages = { new OptStatusDetail { Message = "m1" } } }.ToSBMessage("u"),
                h => m.OptStatusDetailGroupMessage += h, h => m.OptStatusDetailGroupMessage -= h, x => x.ScenarioID, id);
            Assert.Equal((3, "m1"), (group.Sequence, group.Messages.Single().Message));

            var command = Dispatch<CommandRequest>(new CommandRequest { ScenarioID = id, Command = "Stop", TargetHost = "h1", ProcessName = "p" }.ToSBMessage("u"),
                h => m.CommandRequest += h, h => m.CommandRequest -= h, x => x.ScenarioID, id);
            Assert.Equal(("Stop", "h1"), (command.Command, command.TargetHost));

            var opt = Dispatch<OptimizerRequest>(new OptimizerRequest { ScenarioID = id, ModelParameters = { new OptParamTransport { Name = "a", Value = "1" } } }.ToSBMessage("u"),
                h => m.OptimizerRequest += h, h => m.OptimizerRequest -= h, x => x.ScenarioID, id);
            Assert.Equal("a=1", string.Join(",", opt.ModelParameters.Select(p => p.Name + "=" + p.Value)));

            var file = Dispatch<FileChangedMessage>(new FileChangedMessage { ScenarioID = id, Subject = "s", Files = { "f.csv" } }.ToSBMessage("u"),
                h => m.FileChangedMessage += h, h => m.FileChangedMessage -= h, x => x.ScenarioID, id);
            Assert.Equal("f.csv", Assert.Single(file.Files));

            var scenario = Dispatch<WorkerRequestScenario>(new WorkerRequestScenario { ScenarioID = id, StartStage = WorkerScenarioStartStage.OptRequest }.ToSBMessage("u"),
                h => m.WorkerRequestScenario += h, h => m.WorkerRequestScenario -= h, x => x.ScenarioID, id);
            Assert.Equal(WorkerScenarioStartStage.OptRequest, scenario.StartStage);

            // The distribution-prep request is matched on RunID rather than ScenarioID.
            var prep = Dispatch<WorkerRequestDistributionPrep>(new WorkerRequestDistributionPrep { RunID = id, StartStage = WorkerDistributionPrepStartStage.FileExport }.ToSBMessage("u"),
                h => m.WorkerRequestDistributionPrep += h, h => m.WorkerRequestDistributionPrep -= h, x => x.RunID, id);
            Assert.Equal(WorkerDistributionPrepStartStage.FileExport, prep.StartStage);

            // A content type that none of the typed events above take. Its body is the ID, which
            // lets the filter below find it through Body.ToString().
            var other = new ServiceBusMessage(id) { ContentType = "Heartbeat" };
            var raw = Dispatch<object>(other, h => m.ServiceBusMessage += h, h => m.ServiceBusMessage -= h, x => (x as ServiceBusReceivedMessage)?.Body.ToString(), id);
            // Unrecognized messages reach the ServiceBusMessage event as the raw
            // ServiceBusReceivedMessage.
            Assert.Equal("Heartbeat", ((ServiceBusReceivedMessage)raw).ContentType);
        }

        [Fact]
        public async Task CloseClosesTheHeartbeatSenderAndTheConnection()
        {
            var manager = new ServiceBusManager(new Config { SBConnectionString = "Endpoint=sb://localhost/;SharedAccessKeyName=k;SharedAccessKey=v" }, null, Topics.Status);
            // The sender and client are captured before Close so that the assertions check the
            // same objects Close acted on.
            var heartbeat = manager.HeartbeatSender;
            var client = manager.Client;

            await manager.Close();

            Assert.True(heartbeat.IsClosed);
            Assert.True(client.IsClosed);
        }

        [Fact]
        public async Task QueueStorageRaisesMessageReceivedForAQueuedMessage()
        {
            string name = Storage.UniqueName("status-");
            // QueueConnString is set through the initializer, because the Config passed in has no
            // connection settings.
            var queue = new QueueStorage<StatusUpdateMessage>(new Config(), name) { QueueConnString = Storage.ConnectionString };
            var received = new TaskCompletionSource<StatusUpdateMessage>();
            queue.MessageReceived += (s, m) => received.TrySetResult(m);
            // Started and not awaited, so the test can go on and send while the listener runs.
            _ = queue.StartListening();

            var client = new QueueClient(Storage.ConnectionString, name);
            await client.CreateIfNotExistsAsync();
            // The message body is plain JSON from JsonConvert, which the listener must turn back
            // into a StatusUpdateMessage.
            await client.SendMessageAsync(JsonConvert.SerializeObject(new StatusUpdateMessage { ScenarioID = "s1", Status = StatusType.Error }));

            // WaitAsync limits the wait to 20 seconds and throws a TimeoutException instead of
            // letting the test hang.
            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(("s1", StatusType.Error), (message.ScenarioID, message.Status));
        }

        [Fact]
        public async Task OptimizerRequestTakesDefaultsThenTheScenariosOwnParameters()
        {
            // Every parameter name starts with name, so the assertions can pick out this test's
            // rows from anything else in the table.
            string scenario = Guid.NewGuid().ToString(), name = Storage.UniqueName("p");
            var table = new OptParamTable(Storage.ConnectionString);
            // Worked case: a has a default of 1 and a value of 2 for this scenario, and 2 is
            // expected. For b, the scenario row belongs to another scenario and the project row is
            // keyed by this scenario's ID, yet the default x with its quote flag is expected. c is
            // a Database parameter and appears in neither list checked below.
            var records = new[]
            {
                new OptParamRecord { Level = OptParameterLevel.Default, Name = name + "a", Value = "1", ParamType = "Model" },
                new OptParamRecord { Level = OptParameterLevel.Default, Name = name + "b", Value = "x", ParamType = "PE", QuoteParameter = true },
                new OptParamRecord { Level = OptParameterLevel.Default, Name = name + "c", Value = "db", ParamType = "Database" },
                new OptParamRecord { Level = OptParameterLevel.Scenario, ScenarioOrProject = scenario, Name = name + "a", Value = "2", ParamType = "Model" },
                new OptParamRecord { Level = OptParameterLevel.Scenario, ScenarioOrProject = Guid.NewGuid().ToString(), Name = name + "b", Value = "other", ParamType = "PE" },
                new OptParamRecord { Level = OptParameterLevel.Project, ScenarioOrProject = scenario, Name = name + "b", Value = "project", ParamType = "PE" },
            };
            foreach (var r in records) Assert.True(table.Upsert(r));
            try
            {
                var manager = new OptimizerManager(new Config { UserConnectionString = Storage.ConnectionString, UserID = "user1" }) { Scenario = scenario };
                await manager.LoadParameters();

                Assert.True(manager.ParametersLoaded);
                var request = manager.Request;
                Assert.Equal((scenario, "user1"), (request.ScenarioID, request.UserID));
                // Single fails if c also landed among the model parameters, so this assertion also
                // shows that Database rows are left out.
                Assert.Equal("2", Assert.Single(request.ModelParameters, p => p.Name.StartsWith(name)).Value);
                var pe = Assert.Single(request.PEParameters, p => p.Name.StartsWith(name));
                Assert.Equal(("x", true), (pe.Value, pe.QuoteParameter));

                manager.Scenario = Guid.NewGuid().ToString();
                // Changing Scenario marks the parameters as not loaded, so they must be loaded
                // again for the new scenario.
                Assert.False(manager.ParametersLoaded);
            }
            finally
            {
                // Deleted in finally, so the rows are removed even when an assertion fails.
                foreach (var r in records) table.Delete(r);
            }
        }
    }
}
