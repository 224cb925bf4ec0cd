/*
 * Checks that the optimizer view model fills its input and output lists from file records in the
 * local storage emulator, and that a failed load leaves it usable. The first test seeds records
 * for four tasks, injects the table and scenario id into private fields by reflection, then calls
 * the private loader once per task with that task's result type and target list. The second test
 * calls the private LoadData with the default table, which cannot be queried here, and checks that
 * the busy flag is cleared and that the input list still reports changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model.Entities.Account;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Results
{
    /// <summary>
    /// The optimizer window (Azurite, Files table): the scenario's file records of the OptIn and OptOut tasks become
    /// its input and output tables, each row pointing at the text file unzipped for it.
    /// </summary>
    public class OptimizerTablesTests
    {
        [Fact]
        public void FileRecordsOfEachTaskFillTheirTable()
        {
            var table = new FileStatusTable("UseDevelopmentStorage=true");
            // A fresh scenario id keeps these records apart from those of other runs in the same
            // emulator table.
            var scenario = Guid.NewGuid().ToString();
            var updated = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            // Only task, name and count vary between records; the name gives both DBObject and the
            // file name, so "demand" becomes "demand.txt".
            FileStatusRecord Record(string task, string name, int? count) => new FileStatusRecord
            {
                ScenarioID = scenario, Directory = task, FileName = name + ".txt", DBObject = name, RelatedTask = task, RecordCount = count,
                Description = name + " table", Fields = "a|b", FieldTypes = "int|text", Delimiter = "|", LastUpdated = updated,
            };
            table.Upsert(Record("OptIn", "demand", 12));
            // A null record count is expected to show as 0 in the row.
            table.Upsert(Record("OptIn", "plants", null));
            table.Upsert(Record("OptOut", "flows", 40));
            // The Report task is requested by neither load call, so its record must appear in
            // neither list.
            table.Upsert(Record("Report", "summary", 1));

            var vm = new OptimizerViewModel();
            var fields = typeof(OptimizerViewModel).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            // Replaces the table set by the constructor, so the loader reads the emulator table
            // seeded above.
            fields.Single(f => f.Name == "fileStatusTable").SetValue(vm, table);
            fields.Single(f => f.Name == "_ScenarioId").SetValue(vm, scenario);
            var load = typeof(OptimizerViewModel).GetMethod("LoadFromCloudTable", BindingFlags.NonPublic | BindingFlags.Instance);
            // The arguments are the task to filter on, the result type for each row, and the list
            // to fill.
            load.Invoke(vm, new object[] { "OptIn", OptResultTypes.In, vm.OptInData });
            load.Invoke(vm, new object[] { "OptOut", OptResultTypes.Out, vm.OptOutData });

            // The rows are sorted by name so the assertion does not depend on the order the query
            // returns them in.
            Assert.Equal(new[] { ("demand", 12), ("plants", 0) }, vm.OptInData.Select(r => (r.TableName, r.RecordCount)).OrderBy(r => r.TableName));
            var flows = vm.OptOutData.Single();
            // LastRead is the record's UTC LastUpdated converted to local time.
            Assert.Equal(("flows table", "a|b", "int|text", "|", (DateTime?)updated.ToLocalTime()), (flows.Description, flows.FieldHeader, flows.FieldTypes, flows.Delimiter, flows.LastRead));
            Assert.Equal(Path.Combine("Data", scenario, "OptIn", "demand.txt"), vm.OptInData.Single(r => r.TableName == "demand").FilePath);
            Assert.Equal(Path.Combine("Data", scenario, "OptOut", "flows.txt"), flows.FilePath);
            // The CSV copy uses a relative path with the task folder before the scenario id, the
            // reverse of FilePath, and a .csv extension in place of .txt.
            Assert.Equal(Path.Combine(@".\..\Opt\OptOut", scenario, "flows.csv"), flows.CSVFilePath);
        }

        [Fact]
        public async Task FailedTableQueryLeavesTheWindowIdle()
        {
            // Signed out, the Files table cannot be queried.
            var vm = new OptimizerViewModel();
            typeof(OptimizerViewModel).GetField("_ScenarioId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, Guid.NewGuid().ToString());
            var load = typeof(OptimizerViewModel).GetMethod("LoadData", BindingFlags.NonPublic | BindingFlags.Instance);

            // ThrowsAnyAsync accepts an exception of any type derived from Exception.
            await Assert.ThrowsAnyAsync<Exception>(() => (Task)load.Invoke(vm, null));

            Assert.False(vm.IsBusy);
            int changes = 0;
            vm.OptInData.CollectionChanged += (s, e) => changes++;
            vm.OptInData.Add(new OptResult(vm));
            // A single notification after a single Add shows that the failed load did not leave
            // the list silent.
            Assert.Equal(1, changes);
        }
    }
}
