using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RalraTia.Client.WPF;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Results
{
    /// <summary>
    /// The detail window: a downloaded data file is read into rows keyed by its field names, which come from the
    /// file's first line or, for optimizer tables, from the field list of the file's record. A row short of the
    /// field names fails the load.
    /// </summary>
    public class DetailRowsTests
    {
        private static DetailViewModel Detail(string headerOverride)
        {
            // What the ScenarioId setter does besides looking up the name in the main window's project list.
            var vm = new DetailViewModel { ScenarioName = "North", FieldHeaderOverride = headerOverride };
            typeof(DetailViewModel).GetField("_rowLoader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, new MyDataRowLoader(Guid.NewGuid().ToString()));
            return vm;
        }

        [Theory]
        [InlineData(null, "order_id,ship to\n1,\"Dock, north\"\n2,South\n")]
        [InlineData("\"order_id\"|ship_to", "1,\"Dock, north\"\n2,South\n")]
        public async Task RowsComeUnderTheirFieldNames(string headerOverride, string text)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "demand.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            var vm = Detail(headerOverride);

            await vm.LoadFromLocal(file);

            Assert.Equal(new[] { ("1", "Dock, north"), ("2", "South") }, vm.Data.Select(r => ((string)r["Order Id"], (string)r["Ship To"])));
            Assert.Equal(("North - demand", false), (vm.Title, vm.IsBusy));
        }

        [Fact]
        public async Task MissingFileFailsTheLoad()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            var vm = Detail(null);
            var ex = await Assert.ThrowsAsync<Exception>(() => vm.LoadFromLocal(file));
            Assert.Equal("Local file " + file + " was not found.", ex.Message);
            Assert.False(vm.IsBusy);
        }

        private static string ShortRowFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, "order_id,ship_to\n1,North\n2\n");
            return file;
        }

        [Fact]
        public async Task ShortRowFailsTheLoad()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => Detail(null).LoadFromLocal(ShortRowFile()));
            Assert.StartsWith("Error on 2 ", ex.Message);
        }

        [Fact]
        public void ShortRowFailsTheLoadIntoACollection()
        {
            var target = new SmartCollection<MyDataRow>();
            var resets = 0;
            target.CollectionChanged += (s, e) => resets++;

            Assert.Throws<Exception>(() => new MyDataRowLoader(Guid.NewGuid().ToString()).ProcessLocalFile(ShortRowFile(), target));
            Assert.Equal(1, resets);
        }
    }
}
