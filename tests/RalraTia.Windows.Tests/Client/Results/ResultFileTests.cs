using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Results
{
    /// <summary>
    /// The validation and lane generation windows (Azurite): the result files a worker leaves in the scenario's container
    /// are read into the window's lists, one row per line after the header.
    /// </summary>
    public class ResultFileTests
    {
        static ResultFileTests() => Config.Current.UserConnectionString = "UseDevelopmentStorage=true";

        private static string Upload(params (string Name, string Text)[] files)
        {
            var scenario = Guid.NewGuid().ToString();
            var container = new BlobContainerClient(Config.Current.UserConnectionString, scenario);
            container.CreateIfNotExists();
            foreach (var (name, text) in files)
                container.UploadBlob(name, BinaryData.FromString(text));
            return scenario;
        }

        /// <summary>What the ScenarioID setter does besides the title, which needs the main window's project list.</summary>
        private static void Open(object viewModel, string scenarioField, string scenario)
        {
            var type = viewModel.GetType();
            type.GetField(scenarioField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, scenario);
            var storage = (RalraTia.Core.Azure.BlobStorage)type.GetField("blobStorage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
            storage.ContainerName = scenario;
        }

        [Fact]
        public async Task ValidationFilesFillTheirLevels()
        {
            const string header = "id|table_name|description|total_elements|mappable|mi_map|mp_map|stage_int|stage\n";
            var scenario = Upload(
                ("ValOut/validation1.csv", header + "1|lanes|Lane without cost|12|true|mi|mp|2|Lanes\n2|plants|Plant closed|3|false|||1|Plants\n"),
                ("ValOut/validation2.csv", header + "3|rates|Rate is zero|7|false|||3|Rates\n"),
                ("ValOut/other.csv", header + "9|x|y|1|false|||1|z\n"));
            var vm = new ValidationViewModel();
            Open(vm, "_ScenarioID", scenario);

            foreach (var file in new[] { "ValOut/validation1.csv", "ValOut/validation2.csv", "ValOut/validation3.csv", "ValOut/other.csv" })
                await vm.ProcessInput(file);

            Assert.Equal(new[] { ("lanes", "Lane without cost", 12, true, "mi", "Lanes", "Critical"), ("plants", "Plant closed", 3, false, "", "Plants", "Critical") },
                vm.Critical.Select(r => (r.TableName, r.Description, r.TotalElements, r.Mappable, r.MiMapChoiceKey, r.ValidationStage, r.ValLevel)));
            Assert.Equal(Path("Warning", scenario, "rates"), vm.Warning.Single().FilePath);
            Assert.Empty(vm.Information);
            Assert.False(vm.IsBusy);
            Assert.Equal("Please wait...", vm.BusyMessage);
        }

        private static string Path(string level, string scenario, string table) => System.IO.Path.Combine(".\\..\\Validations", level, scenario, table + ".csv");

        [Fact]
        public void ValidationLineKeepsWhatItHas()
        {
            var result = new ValidationResult(null);
            result.ParseFromFile("5|plants|Plant closed");
            Assert.Equal((5, "plants", 0, false, (string)null), (result.ID, result.TableName, result.TotalElements, result.Mappable, result.ValidationStage));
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

            foreach (var file in new[] { "LaneGenOut/lanegen1.csv", "LaneGenOut/lanegen2.csv", "LaneGenOut/lanegen3.csv" })
                await vm.ProcessInput(file);

            Assert.Equal((1, "direct", "Direct lanes", 40), vm.DirectLanes.Select(r => (r.ID, r.TableName, r.Description, r.TotalElements)).Single());
            Assert.Empty(vm.LaneDictionary);
            Assert.Equal(new[] { "result", "extra" }, vm.ResultingLanes.Select(r => r.TableName));
            Assert.Equal(System.IO.Path.Combine(@".\..\LaneGen", scenario, "extra.csv"), vm.ResultingLanes[1].FilePath);
            Assert.False(vm.IsBusy);
        }
    }
}
