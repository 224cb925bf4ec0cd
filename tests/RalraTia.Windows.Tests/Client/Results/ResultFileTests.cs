/*
 * Checks that the validation and lane generation windows read worker result files from a
 * scenario's blob container in Azurite into their lists. Upload creates a container named by a new
 * GUID, which also serves as the scenario id, and Open points a view model's private scenario
 * field and blob storage at it, standing in for the setter. Each test then calls ProcessInput per
 * blob name and checks the lists, or calls the private LoadData on a detail view model built
 * without its constructor. Failures must leave each window idle and either report on the status
 * bar or show a message in Status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF;
using RalraTia.Core;
using RalraTia.Model.Entities.Account;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Results
{
    /// <summary>
    /// The validation and lane generation windows (Azurite): the result files a worker leaves in the scenario's container
    /// are read into the window's lists, one row per line after the header.
    /// </summary>
    public class ResultFileTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test in the class touches
        /// Config.Current.
        /// </summary>
        static ResultFileTests() => Config.Current.UserConnectionString = "UseDevelopmentStorage=true";

        /// <summary>
        /// Every call creates a fresh container, so tests never see each other's blobs; the GUID
        /// form is a valid container name.
        /// </summary>
        private static string Upload(params (string Name, string Text)[] files)
        {
            var scenario = Guid.NewGuid().ToString();
            var container = new BlobContainerClient(Config.Current.UserConnectionString, scenario);
            container.CreateIfNotExists();
            foreach (var (name, text) in files)
                container.UploadBlob(name, BinaryData.FromString(text));
            return scenario;
        }

        /// <summary>Status bar messages set while the returned list is kept.</summary>
        private static List<string> StatusMessages()
        {
            var messages = new List<string>();
            // The handler is never removed, so a list keeps collecting for the rest of the run;
            // the lock guards it because the event may fire off the test's thread.
            StatusBarManager.Current.PropertyChanged += (s, e) => { if (e.PropertyName == "StatusMessage") lock (messages) messages.Add(StatusBarManager.Current.StatusMessage); };
            return messages;
        }

        /// <summary>What the ScenarioID setter does besides the title, which needs the main window's project list.</summary>
        private static void Open(object viewModel, string scenarioField, string scenario)
        {
            var type = viewModel.GetType();
            type.GetField(scenarioField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, scenario);
            var storage = (RalraTia.Core.Azure.BlobStorage)type.GetField("blobStorage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
            // Points the view model's own blob storage at the scenario's container, which is what
            // the loads read from.
            storage.ContainerName = scenario;
        }

        [Fact]
        public async Task ValidationFilesFillTheirLevels()
        {
            // Nine pipe-separated fields; a validation line must supply all of them.
            const string header = "id|table_name|description|total_elements|mappable|mi_map|mp_map|stage_int|stage\n";
            var scenario = Upload(
                ("ValOut/validation1.csv", header + "1|lanes|Lane without cost|12|true|mi|mp|2|Lanes\n2|plants|Plant closed|3|false|||1|Plants\n"),
                ("ValOut/validation2.csv", header + "3|rates|Rate is zero|7|false|||3|Rates\n"),
                ("ValOut/other.csv", header + "9|x|y|1|false|||1|z\n"));
            var vm = new ValidationViewModel();
            Open(vm, "_ScenarioID", scenario);

            // validation3.csv was not uploaded and other.csv does not match a level name, so
            // neither adds rows.
            foreach (var file in new[] { "ValOut/validation1.csv", "ValOut/validation2.csv", "ValOut/validation3.csv", "ValOut/other.csv" })
                await vm.ProcessInput(file);

            // validation1 rows land in Critical and validation2 rows in Warning; the empty mi_map
            // of the second row reads as an empty string.
            Assert.Equal(new[] { ("lanes", "Lane without cost", 12, true, "mi", "Lanes", "Critical"), ("plants", "Plant closed", 3, false, "", "Plants", "Critical") },
                vm.Critical.Select(r => (r.TableName, r.Description, r.TotalElements, r.Mappable, r.MiMapChoiceKey, r.ValidationStage, r.ValLevel)));
            Assert.Equal(Path("Warning", scenario, "rates"), vm.Warning.Single().FilePath);
            Assert.Empty(vm.Information);
            Assert.False(vm.IsBusy);
            // After loading, the busy message is back to "Please wait...".
            Assert.Equal("Please wait...", vm.BusyMessage);
        }

        /// <summary>
        /// This helper hides System.IO.Path inside the class, so calls to the library type must be
        /// fully qualified.
        /// </summary>
        private static string Path(string level, string scenario, string table) => System.IO.Path.Combine(".\\..\\Validations", level, scenario, table + ".csv");

        [Fact]
        public void ValidationLineShortOfItsFieldsFails()
        {
            // Three fields where nine are expected fail the parse with a FormatException.
            Assert.Throws<FormatException>(() => new ValidationResult(null).ParseFromFile("5|plants|Plant closed"));
        }

        [Fact]
        public async Task LaneGenerationFilesFillTheirLists()
        {
            const string header = "id|table_name|description|total_elements\n";
            var scenario = Upload(
                ("LaneGenOut/lanegen1.csv", header + "1|direct|Direct lanes|40\n"),
                ("LaneGenOut/lanegen3.csv", header + "2|result|Resulting lanes|90\n3|extra|Extra lanes|5\n"));
            var vm = new LaneGenViewModel();
            Open(vm, "_scenario", scenario);

            // lanegen2.csv is absent, so LaneDictionary stays empty; lanegen1 fills DirectLanes
            // and lanegen3 fills ResultingLanes in file order.
            foreach (var file in new[] { "LaneGenOut/lanegen1.csv", "LaneGenOut/lanegen2.csv", "LaneGenOut/lanegen3.csv" })
                await vm.ProcessInput(file);

            Assert.Equal((1, "direct", "Direct lanes", 40), vm.DirectLanes.Select(r => (r.ID, r.TableName, r.Description, r.TotalElements)).Single());
            Assert.Empty(vm.LaneDictionary);
            Assert.Equal(new[] { "result", "extra" }, vm.ResultingLanes.Select(r => r.TableName));
            // A resulting lane's FilePath is the relative LaneGen folder, then the scenario id,
            // then the table name with .csv.
            Assert.Equal(System.IO.Path.Combine(@".\..\LaneGen", scenario, "extra.csv"), vm.ResultingLanes[1].FilePath);
            Assert.False(vm.IsBusy);
        }

        [Fact]
        public async Task UnreadValidationFileIsReported()
        {
            var vm = new ValidationViewModel();
            // Only other.csv exists, so validation1.csv cannot be read.
            Open(vm, "_ScenarioID", Upload(("ValOut/other.csv", "id\n")));
            var messages = StatusMessages();

            // Awaited without Assert.Throws: the missing file is reported on the status bar rather
            // than thrown.
            await vm.ProcessInput("ValOut/validation1.csv");

            lock (messages) Assert.Contains("Failed to load ValOut/validation1.csv", messages);
        }

        [Fact]
        public async Task LaneGenerationLineThatFailsLeavesTheListIdle()
        {
            var vm = new LaneGenViewModel();
            // The id "x" is not a number, so parsing the row fails.
            Open(vm, "_scenario", Upload(("LaneGenOut/lanegen1.csv", "id|table_name|description|total_elements\nx|direct|Direct lanes|40\n")));

            // Unlike the validation window, this failure propagates to the caller, yet the window
            // must still end idle and keep notifying.
            await Assert.ThrowsAsync<FormatException>(() => vm.ProcessInput("LaneGenOut/lanegen1.csv"));

            Assert.False(vm.IsBusy);
            int changes = 0;
            vm.DirectLanes.CollectionChanged += (s, e) => changes++;
            vm.DirectLanes.Add(new LaneGenResult(vm));
            Assert.Equal(1, changes);
        }

        /// <summary>
        /// A detail window made without its constructor, which looks the scenario name up in the main window's project
        /// list; its load is started here instead.
        /// </summary>
        private static T Detail<T>(string scenario, string resultProperty, object result)
        {
            // GetUninitializedObject skips constructors and field initializers, so every member
            // the load reads has to be set below.
            var vm = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(T).GetField("storage", Private).SetValue(vm, new RalraTia.Core.Azure.BlobStorage(Config.Current) { ContainerName = scenario });
            typeof(T).GetProperty(resultProperty, Private).SetValue(vm, result);
            // Fields and Data would otherwise be null when the load starts filling them.
            typeof(T).GetProperty("Fields").SetValue(vm, new Dictionary<int, string>());
            typeof(T).GetProperty("Data").SetValue(vm, new SmartCollection<MyDataRow>());
            return vm;
        }

        /// <summary>
        /// Invokes the private LoadData and returns its task so the caller can await it.
        /// </summary>
        private static Task Load(object vm) => (Task)vm.GetType().GetMethod("LoadData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);

        [Fact]
        public async Task LaneGenerationDetailThatFailsShowsWhyAndGoesIdle()
        {
            // The second line has one value under two field names, a short row.
            var scenario = Upload(("LaneGenOut/Detail/direct.csv", "origin|dest\nNYC\n"));
            var list = new LaneGenViewModel();
            Open(list, "_scenario", scenario);
            var vm = Detail<LaneGenDetailViewModel>(scenario, "laneGenResult", new LaneGenResult(list) { TableName = "direct" });

            // Awaited without Assert.Throws: the load catches the failure and shows it in Status.
            await Load(vm);

            Assert.False(vm.IsBusy);
            Assert.StartsWith("Loading details failed", vm.Status);
        }

        [Fact]
        public async Task ValidationDetailThatFailsShowsWhyAndGoesIdle()
        {
            // The row has three values for two fields, so this load also fails.
            var scenario = Upload(("ValOut/Detail/lanes.csv", "origin|dest\nNYC|Austin|extra\n"));
            var table = new FileStatusTable("UseDevelopmentStorage=true");
            // The record ties DBObject "lanes" to the uploaded blob's directory and file name, and
            // the table holding it is given to the detail window below.
            table.Upsert(new FileStatusRecord { ScenarioID = scenario, DBObject = "lanes", Directory = "ValOut/Detail", FileName = "lanes.csv", LastUpdated = DateTime.UtcNow });
            var vm = Detail<ValidationDetailViewModel>(scenario, "valResult", new ValidationResult(null) { TableName = "lanes" });
            typeof(ValidationDetailViewModel).GetField("fileTable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, table);
            typeof(ValidationDetailViewModel).GetField("scenarioID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, scenario);

            await Load(vm);

            Assert.False(vm.IsBusy);
            Assert.StartsWith("Loading details failed", vm.Status);
        }
    }
}
