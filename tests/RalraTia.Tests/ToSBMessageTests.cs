/*
 * Checks how each message type builds its Service Bus message with ToSBMessage. ContentType is the
 * type's name, CorrelationId is the argument passed, and application properties carry the values
 * that subscriptions filter and route on. AssertMessage checks only the properties it is given, so
 * extra properties do not fail a test.
 */
using System;
using System.Collections.Generic;
using Azure.Messaging.ServiceBus;
using Newtonsoft.Json;
using RalraTia.Core.Azure;
using RalraTia.Model;
using RalraTia.Model.Enums;
using Xunit;

namespace RalraTia.Tests
{
    public class ToSBMessageTests
    {
        /// <summary>Checks the message kind, correlation and the given application properties (others may be present).</summary>
        static void AssertMessage(ServiceBusMessage m, string contentType, params (string key, object value)[] props)
        {
            Assert.Equal(contentType, m.ContentType);
            Assert.Equal("user-1", m.CorrelationId);
            // The indexer throws when a key is absent, so a missing property fails the test just
            // as a wrong value does.
            foreach (var (key, value) in props)
                Assert.Equal(value, m.ApplicationProperties[key]);
        }

        [Fact]
        public void EachMessageKindCarriesItsTypeCorrelationAndRoutingProperties()
        {
            // Property keys are lower-case here, while TargetHost and ProcessName keep their
            // casing.
            AssertMessage(new FileChangedMessage { ScenarioID = "s1", Subject = "DBIn" }.ToSBMessage("user-1"),
                "FileChangedMessage", ("scenario", "s1"), ("subject", "DBIn"));
            AssertMessage(new StatusUpdateMessage { ScenarioID = "s1", StatusSource = StatusTargets.Worker }.ToSBMessage("user-1"),
                "StatusUpdateMessage", ("scenario", "s1"), ("statussource", "Worker"));
            // Booleans and enums are sent as strings: true as "True", Start as "Start".
            AssertMessage(new WorkerRequestScenario { Host = "h1", Action = WorkerActionType.Start, Routed = true }.ToSBMessage("user-1"),
                "WorkerRequestScenario", ("routed", "True"), ("host", "h1"), ("action", "Start"));
            // "routed" is sent even when false, as "False".
            AssertMessage(new WorkerRequestDistributionPrep { Action = WorkerActionType.Stop }.ToSBMessage("user-1"),
                "WorkerRequestDistributionPrep", ("routed", "False"), ("action", "Stop"));
            // The client's filter is sys.CorrelationId = user AND statussource != 'Core': without statussource a detail never arrives.
            AssertMessage(new OptStatusDetail { Host = "h2", StatusSource = StatusTargets.Opt }.ToSBMessage("user-1"), "OptStatusDetail", ("host", "h2"), ("statussource", "Opt"));
            // Host is not set, so the host property is the sending machine's name.
            AssertMessage(new OptStatusDetailGroup { StatusSource = StatusTargets.Opt }.ToSBMessage("user-1"),
                "OptStatusDetailGroup", ("host", Environment.MachineName), ("statussource", "Opt"));
            // For CommandRequest, host is the sender's machine and TargetHost is sent separately.
            AssertMessage(new CommandRequest { TargetHost = "h3", ProcessName = "p" }.ToSBMessage("user-1"),
                "CommandRequest", ("host", Environment.MachineName), ("TargetHost", "h3"), ("ProcessName", "p"));
        }

        [Fact]
        public void OptimizerRequestNamesTargetAndProcessOnlyWhenSetAndCarriesItsParameters()
        {
            var request = new OptimizerRequest { ScenarioID = "s1", ModelParameters = new List<OptParamTransport> { new OptParamTransport { Name = "MaxIter", Value = "5" } } };
            var bare = request.ToSBMessage("user-1");
            AssertMessage(bare, "OptimizerRequest", ("scenario", "s1"));
            // When not set, TargetHost and ProcessName are left out rather than sent empty.
            Assert.False(bare.ApplicationProperties.ContainsKey("TargetHost") || bare.ApplicationProperties.ContainsKey("ProcessName"));
            // The body is the request as JSON, so its parameter list reads back intact.
            Assert.Equal("5", JsonConvert.DeserializeObject<OptimizerRequest>(bare.Body.ToString()).ModelParameters[0].Value);

            request.TargetHost = "h1";
            request.ProcessName = "p";
            AssertMessage(request.ToSBMessage("user-1"), "OptimizerRequest", ("TargetHost", "h1"), ("ProcessName", "p"));
        }
    }
}
