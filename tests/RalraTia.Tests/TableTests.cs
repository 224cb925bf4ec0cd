/*
 * Runs the table wrappers and entity property converters against the emulator. Covered:
 * ScenarioTable add, upsert, query and delete; OptParamRecord row keys stored through
 * OptParamTable; the enum and dictionary converters round-tripping through a plain property
 * dictionary; StatusTable configuration; and AlertTable moving its inner table to a new endpoint.
 * Tests that write rows delete them again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Azure.Core;
using Microsoft.Azure.Cosmos.Table;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Entities.Application;
using RalraTia.Model.Enums;
using Xunit;

namespace RalraTia.Tests
{
    public class TableTests
    {
        [Fact]
        public void ScenarioTableAddsUpsertsQueriesAndDeletes()
        {
            var table = new ScenarioTable(Storage.ConnectionString);
            var project = Guid.NewGuid();
            var rec = new ScenarioRecord { ScenarioID = Guid.NewGuid(), ProjectID = project, Name = "Base" };

            // Add is insert-only: the second Add of the same key returns false rather than
            // throwing, so changes go through Upsert.
            Assert.True(table.Add(rec));
            Assert.False(table.Add(rec));
            rec.Name = "Renamed";
            rec.ValidationStatus = StatusType.Completed;
            rec.AlertSeverity = AlertLevel.Warning;
            Assert.True(table.Upsert(rec));

            // The project id is a fresh Guid, so only this record can match and Assert.Single
            // holds.
            var found = Assert.Single(table.Query(x => x.ProjectID == project));
            // The row key is the scenario id as a string.
            Assert.Equal(rec.ScenarioID.ToString(), found.RowKey);
            Assert.Equal("Renamed", found.Name);
            Assert.Equal(StatusType.Completed, found.ValidationStatus);
            Assert.Equal(AlertLevel.Warning, found.AlertSeverity);

            Assert.True(table.Delete(found));
            // GetRecord gives null for a row that is gone rather than throwing.
            Assert.Null(table.GetRecord(rec.RowKey));
        }

        [Theory]
        [InlineData(OptParameterLevel.Default, "", "Default_{0}")]
        [InlineData(OptParameterLevel.Scenario, "s1", "Scenario_{0}_s1")]
        public void OptParamRowKeyNamesLevelNameAndOwnerAndSurvivesTheTable(OptParameterLevel level, string owner, string key)
        {
            // The row key is set from whichever of the three is assigned last, in any order.
            var name = Storage.UniqueName("MaxIter");
            // With level Scenario, owner "s1" and name "MaxIter" plus 12 hex characters, the key
            // is "Scenario_MaxIter…_s1". With level Default and an empty owner, the owner is
            // dropped: "Default_MaxIter…".
            var rec = new OptParamRecord { ScenarioOrProject = owner, Level = level, Name = name, Value = "5", ParamType = "Model" };
            Assert.Equal(string.Format(key, name), rec.RowKey);

            var table = new OptParamTable(Storage.ConnectionString);
            Assert.True(table.Upsert(rec));
            var back = table.GetRecord(rec.RowKey);
            // Level comes back as the same enum value after the trip through the table.
            Assert.Equal((level, rec.RowKey, "5"), (back.Level, back.RowKey, back.Value));
            Assert.True(table.Delete(back));
        }

        [Fact]
        public void EnumConverterWritesMarkedEnumsByNameAndReadsThemBack()
        {
            var props = new Dictionary<string, EntityProperty>();
            // Serialize adds into the dictionary it is given, so both records' marked enums end up
            // in one dictionary keyed by property name.
            EntityEnumPropertyConverter.Serialize(new PerformanceRecord { Stage = StatusStage.LaneGen }, props);
            EntityEnumPropertyConverter.Serialize(new OptParamRecord { Level = OptParameterLevel.Project, Name = "n" }, props);
            // Marked enums are stored by name as strings, not as numbers.
            Assert.Equal(("LaneGen", "Project"), (props["Stage"].StringValue, props["Level"].StringValue));

            var perf = new PerformanceRecord();
            var param = new OptParamRecord { Name = "n" };
            EntityEnumPropertyConverter.Deserialize(perf, props);
            // Setting Level from "Project" rebuilds the row key with the Name "n" already set,
            // giving "Project_n".
            EntityEnumPropertyConverter.Deserialize(param, props);
            Assert.Equal(StatusStage.LaneGen, perf.Stage);
            Assert.Equal("Project_n", param.RowKey);
        }

        /// <summary>
        /// Exists only to carry the attribute, by which the dictionary converter picks the
        /// properties it handles.
        /// </summary>
        class Tagged
        {
            [EntityDictionaryConverter]
            public Dictionary<string, int> Counts { get; set; }
        }

        [Fact]
        public void DictionaryConverterWritesMarkedDictionariesAndReadsThemBack()
        {
            var props = new Dictionary<string, EntityProperty>();
            EntityDictionaryPropertyConverter.Serialize(new Tagged { Counts = new() { ["NYC"] = 2, ["LA"] = 5 } }, props);

            var back = new Tagged();
            EntityDictionaryPropertyConverter.Deserialize(back, props);
            // Assert.Equal compares the dictionaries by content, so both entries must survive the
            // round trip.
            Assert.Equal(new Dictionary<string, int> { ["NYC"] = 2, ["LA"] = 5 }, back.Counts);
        }

        [Fact]
        public void StatusTableBuiltFromAConnectionStringIsConfigured()
        {
            Assert.True(new StatusTable(Storage.ConnectionString).IsConfigured);
        }

        [Fact]
        public void AlertTableBuiltWithACredentialMovesToANewEndpoint()
        {
            // The token never expires, so the credential is never asked for a new one.
            var credential = DelegatedTokenCredential.Create((_, _) => new AccessToken("t", DateTimeOffset.MaxValue));
            var table = new AlertTable(new Uri("http://127.0.0.1:10002/devstoreaccount1"), credential);

            // Setting URIEndPoint on the wrapper must reach the private baseTable's uriEndPoint,
            // which the reflection below reads.
            table.URIEndPoint = new Uri("http://127.0.0.1:10002/otheraccount");

            var baseTable = typeof(AlertTable).GetField("baseTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(table);
            Assert.Equal(table.URIEndPoint, baseTable.GetType().GetField("uriEndPoint", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(baseTable));
        }
    }
}
