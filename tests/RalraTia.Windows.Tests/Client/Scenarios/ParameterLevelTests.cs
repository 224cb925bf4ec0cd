/*
 * Checks how an optimizer parameter row behaves across default, project and scenario levels stored
 * in the emulator's OptParams table. The static constructor swaps ParameterCache's private table
 * for one on Azurite, and Editor stands in for the parameters view model, passing edits and
 * deletes to the cache and recording rows it is asked to remove. Each test uses a parameter name
 * made from a new GUID so runs sharing the table never meet, feeds level records to a row through
 * ProcessParameter, then edits and deletes through the row and reads the table back by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Scenarios
{
    /// <summary>
    /// Optimiser parameters kept at default, project and scenario level (Azurite, OptParams table): a row shows the
    /// most specific level, edits are stored at the level being edited, and deleting a level falls back to the next.
    /// </summary>
    public class ParameterLevelTests
    {
        private static readonly OptParamTable Table = new OptParamTable("UseDevelopmentStorage=true");

        /// <summary>
        /// The swap happens once, before any test, and must precede the first cache call.
        /// </summary>
        static ParameterLevelTests() =>
            // The cache reaches the table through the signed-in user's endpoint; here it reaches Azurite.
            typeof(ParameterCache).GetField("parameterTable", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Table);

        /// <summary>What ParametersViewModel hands its rows: the level edited, its ids, and the cache calls.</summary>
        private sealed class Editor : IParametersViewModel
        {
            public OptParameterLevel LoadLevel { get; init; }
            public string ScenarioID { get; init; } = Guid.NewGuid().ToString();
            public string ProjectID { get; init; } = Guid.NewGuid().ToString();
            public List<OptParamRow> Removed { get; } = new();
            /// <summary>
            /// Rows are only recorded here, so a test can see whether the row asked to be removed
            /// from the view.
            /// </summary>
            public void DeleteRow(OptParamRow row) => Removed.Add(row);
            public void UpsertRecord(OptParamRecord param) => ParameterCache.UpsertRecord(param);
            public void DeleteParameter(OptParamRecord param) => ParameterCache.DeleteParameter(param);
        }

        private static OptParamRecord Record(string name, OptParameterLevel level, string owner, string value) =>
            new OptParamRecord { Name = name, Level = level, ScenarioOrProject = owner, Value = value, ParamType = "Model" };

        [Fact]
        public void ScenarioLevelWinsIsEditedInPlaceAndFallsBackToProjectWhenDeleted()
        {
            var editor = new Editor { LoadLevel = OptParameterLevel.Scenario };
            var name = "p" + Guid.NewGuid().ToString("N");
            ParameterCache.UpsertRecord(Record(name, OptParameterLevel.Default, null, "1"));
            ParameterCache.UpsertRecord(Record(name, OptParameterLevel.Project, editor.ProjectID, "2"));
            // Values 1, 2 and 3 at default, project and scenario level make it clear which level
            // the row shows.
            ParameterCache.UpsertRecord(Record(name, OptParameterLevel.Scenario, editor.ScenarioID, "3"));

            var row = new OptParamRow(editor);
            foreach (var p in ParameterCache.GetParameters().Where(p => p.Name == name))
                row.ProcessParameter(p);
            // All three records reach the row, and it keeps the most specific, the scenario value,
            // which may be deleted.
            Assert.Equal(("3", OptParameterLevel.Scenario, true), (row.Value, row.Level, row.AllowDelete));

            row.Value = "4";
            // Scenario records are keyed by level, name and scenario id.
            var key = $"Scenario_{name}_{editor.ScenarioID}";
            Assert.Equal("4", Table.GetRecord(key).Value);

            row.CMDDeleteParameter.Execute(null);
            Assert.Null(Table.GetRecord(key));
            // Deleting the scenario record makes the row fall back to the project value 2, which
            // cannot be deleted here, and the row stays in the view.
            Assert.Equal(("2", OptParameterLevel.Project, false), (row.Value, row.Level, row.AllowDelete));
            Assert.Empty(editor.Removed);
        }

        [Theory]
        [InlineData(OptParameterLevel.Default)]
        [InlineData(OptParameterLevel.Project)]
        public void AValueEditedAtAHigherLevelIsStoredThereAndTheRowGoesWithItsLastLevel(OptParameterLevel level)
        {
            var editor = new Editor { LoadLevel = level };
            var name = "p" + Guid.NewGuid().ToString("N");
            var row = new OptParamRow(editor);
            // The row starts from the default value only, while the editor works at the given
            // level.
            row.ProcessParameter(Record(name, OptParameterLevel.Default, null, "1"));

            row.Value = "5";
            // The edit is stored under that level's key: Default_name, or Project_name_projectId.
            var key = level == OptParameterLevel.Default ? $"Default_{name}" : $"Project_{name}_{editor.ProjectID}";
            Assert.Equal("5", Table.GetRecord(key).Value);
            Assert.Equal(level, row.Level);

            row.CMDDeleteParameter.Execute(null);
            Assert.Null(Table.GetRecord(key));
            // Deleting the default record leaves nothing to show, so the row asks to be removed;
            // deleting the project record lets the row fall back to the default, so it stays.
            Assert.Equal(level == OptParameterLevel.Default ? new[] { row } : Array.Empty<OptParamRow>(), editor.Removed);
        }
    }
}
