/*
 * Covers the report kinds found by MEF composition, the files a Report takes from a
 * FileCacheManager, the CSV merge into a target folder, SetNote, project renames saved to
 * ReportTable, and MSSqlReport loading CSV rows into a DataTable. View models whose constructors
 * need WPF or the registry are made with GetUninitializedObject, and private fields are set or
 * read by reflection. The rename and download tests also need the table emulator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RalraTia.Client.WPF;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.Reports;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model.Entities.Account;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Reports
{
    /// <summary>Report definitions: the kinds the catalog finds, the files a report takes, the CSV merge, notes, renames and the SQL Server row conversion.</summary>
    public class ReportTests
    {
        // ReportViewModel's constructor reads Application.Current, which does not run here; its
        // imports and rename run on an instance made without it.
        private static ReportViewModel ReportViewModelWithoutWpf() => (ReportViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ReportViewModel));

        // SettingsViewModel reads the Windows registry when made; the locator gets one made without
        // it, so its settings keep their defaults (the cache directory among them).
        internal static void SettingsWithoutRegistry()
        {
            // A private static field of the locator. The lock and the null check let test classes
            // running at the same time set it once and share one instance.
            var field = typeof(ViewModelLocator).GetField("_settingsViewModel", BindingFlags.NonPublic | BindingFlags.Static);
            lock (typeof(ViewModelLocator))
                if (field.GetValue(null) == null)
                    field.SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(SettingsViewModel)));
        }

        public ReportTests() => SettingsWithoutRegistry();

        /// <summary>
        /// The file path is cache/scenario id/file name. Null content makes the folder without
        /// writing the file.
        /// </summary>
        private static FileStatusDisplay CachedFile(string dir, Guid scenarioID, string fileName, string content, string sourceType = "Report", bool isZip = false)
        {
            var path = Path.Combine(dir, scenarioID.ToString(), fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (content != null) File.WriteAllText(path, content);
            return new FileStatusDisplay((FileCacheManager)null) { ScenarioID = scenarioID.ToString(), FileName = fileName, FilePath = path, SourceType = sourceType, IsZip = isZip };
        }

        [Fact]
        public void CatalogGathersBothReportKinds()
        {
            // The assembly's types less those built on WPF types, which do not load here.
            Type[] types;
            // ReflectionTypeLoadException.Types holds null for each type that failed to load, and
            // those are dropped.
            try { types = typeof(IReportImplementation).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var model = ReportViewModelWithoutWpf();
            // Fills ReportImplementations from the exports found among those types.
            AttributedModelServices.SatisfyImportsOnce(new CompositionContainer(new AggregateCatalog(new TypeCatalog(types))), model);

            // Exactly these two kinds are found, by Name.
            Assert.Equal(new[] { "CSV File", "Microsoft SQL Server" }, model.ReportImplementations.Select(t => t.Name).Order());
            Assert.Contains(model.ReportImplementations, t => t is CSVReport);
            Assert.Contains(model.ReportImplementations, t => t is MSSqlReport);
        }

        [Fact]
        public void CsvReportMergesTheChosenReportFilesOfItsScenariosIntoTheTargetFolder()
        {
            var cache = Directory.CreateTempSubdirectory("ralratia-rpt").FullName;
            var target = Path.Combine(cache, "out", "csv");
            Guid north = Guid.NewGuid(), south = Guid.NewGuid(), other = Guid.NewGuid();
            var manager = new FileCacheManager();
            // North and south each have a Lanes.csv. South's Costs.csv is empty. The other
            // scenario is not in the report, Input.csv is not of source type Report, Report.zip is
            // a zip, and Fleet.csv is not among ReportsToInclude.
            manager.Files.Add(CachedFile(cache, north, "Lanes.csv", "Origin,Dest\nNYC,Austin\n"));
            manager.Files.Add(CachedFile(cache, south, "Lanes.csv", "Origin,Dest\nLA,Reno\nSF,Napa\n"));
            manager.Files.Add(CachedFile(cache, north, "Costs.csv", "Lane,Cost\n1,10\n"));
            manager.Files.Add(CachedFile(cache, south, "Costs.csv", ""));
            manager.Files.Add(CachedFile(cache, other, "Lanes.csv", "Origin,Dest\nXX,YY\n"));
            manager.Files.Add(CachedFile(cache, north, "Input.csv", "A\n1\n", sourceType: "Input"));
            manager.Files.Add(CachedFile(cache, north, "Report.zip", "zip", isZip: true));
            manager.Files.Add(CachedFile(cache, south, "Fleet.csv", "Truck\n1\n"));
            var report = new Report { Name = "All lanes", MyFileCacheManager = manager, ReportsToInclude = { "Lanes.csv", "Costs.csv" } };
            report.Settings["Target Directory"] = target;
            report.ScenariosToProcess.Add(new Scenario { ScenarioID = north });
            report.ScenariosToProcess.Add(new Scenario { ScenarioID = south });

            report.LoadFilesToProcess();
            new CSVReport().WriteReports(report, null);

            // Only the two chosen names are written; Fleet.csv is left out.
            Assert.Equal(new[] { "Costs.csv", "Lanes.csv" }, Directory.GetFiles(target).Select(Path.GetFileName).Order());
            // The header is written once and rows follow north then south; the other scenario's
            // XX,YY row is not included.
            Assert.Equal("Origin,Dest\nNYC,Austin\nLA,Reno\nSF,Napa\n", File.ReadAllText(Path.Combine(target, "Lanes.csv")));
            // The empty south Costs.csv adds nothing after north's rows.
            Assert.Equal("Lane,Cost\n1,10\n", File.ReadAllText(Path.Combine(target, "Costs.csv")));
        }

        [Fact]
        public void ReportWithoutChosenFilesTakesEveryReportFileOfItsScenarios()
        {
            var cache = Directory.CreateTempSubdirectory("ralratia-rpt").FullName;
            var north = Guid.NewGuid();
            var report = new Report { MyFileCacheManager = new FileCacheManager() };
            report.MyFileCacheManager.Files.Add(CachedFile(cache, north, "Lanes.csv", "a\n"));
            report.MyFileCacheManager.Files.Add(CachedFile(cache, north, "Fleet.csv", "a\n"));
            report.ScenariosToProcess.Add(new Scenario { ScenarioID = north });

            report.LoadFilesToProcess();

            // With ReportsToInclude empty, every report file of the report's scenarios is taken.
            Assert.Equal(new[] { "Fleet.csv", "Lanes.csv" }, report.FilesToProcess.Select(t => t.FileName).Order());
        }

        [Theory]
        [InlineData(typeof(CSVReport), "Target Directory", @"C:\Reports")]
        [InlineData(typeof(MSSqlReport), "Connection String", "Data Source=db;Initial Catalog=Rpt")]
        public void NoteComesFromTheKindsOwnSetting(Type kind, string setting, string value)
        {
            var implementation = (IReportImplementation)Activator.CreateInstance(kind);
            var report = new Report { Note = "old" };
            report.Settings[setting] = value;

            // SetNote replaces the old note with the value of the kind's own setting.
            implementation.SetNote(report);
            Assert.Equal(value, report.Note);

            report.Settings.Clear();
            implementation.SetNote(report);
            // With no setting, the note becomes empty rather than keeping "old".
            Assert.Equal(string.Empty, report.Note);
        }

        [Fact]
        public async Task ProjectRenameRenamesAndSavesTheReportsTitledAfterIt()
        {
            // Every report kind's title follows the project, not only the CSV one's.
            const string type = "Microsoft SQL Server";
            var table = new ReportTable("UseDevelopmentStorage=true");
            var titled = new Report { ReportID = Guid.NewGuid(), Type = type, Name = type + " Export of Project Depot" };
            var custom = new Report { ReportID = Guid.NewGuid(), Type = type, Name = "Depot numbers" };
            var model = ReportViewModelWithoutWpf();
            // Injects the emulator table into the private field that the rename saves through.
            typeof(ReportViewModel).GetField("_rptTable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, table);
            model.Reports = new SmartCollection<Report> { titled, custom };
            var changed = new List<string>();
            titled.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Only the name in the form "<type> Export of Project <project>" follows the rename; a
            // custom name is left alone.
            model.RenameReports("Depot", "Hub");

            Assert.Equal(type + " Export of Project Hub", titled.Name);
            Assert.Equal("Depot numbers", custom.Name);
            Assert.Contains("Name", changed);
            // The stored row is polled up to 50 times at 100 ms (5 s), because the saved name may
            // appear after RenameReports returns.
            for (int i = 0; i < 50 && table.Query(t => t.ReportID == titled.ReportID).FirstOrDefault()?.Name != titled.Name; i++)
                await Task.Delay(100);
            Assert.Equal(titled.Name, table.Query(t => t.ReportID == titled.ReportID).Single().Name);
        }

        [Fact]
        public void SqlServerReportConvertsFileRowsToTheTableColumns()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("ralratia-sql").FullName, "Lanes.csv");
            // The header case differs from the table's columns, Cost is quoted, Extra has no
            // column, the lane " L1 " is padded, and South has no cost.
            File.WriteAllText(file, "SCENARIO_NAME,Cost,Extra,Lane\nNorth,\"12.5\",x,\" L1 \"\nSouth,,y,L2\n");
            var table = new DataTable();
            table.Columns.Add("scenario_name", typeof(string));
            table.Columns.Add("lane", typeof(string));
            table.Columns.Add("cost", typeof(double));
            table.Columns.Add("carrier", typeof(string));
            var report = new MSSqlReport();

            // Returns 2, one per data row. Columns are matched by name without regard to case, the
            // quotes are dropped and " L1 " is trimmed to "L1", the empty cost becomes 0, the
            // Extra column is ignored, and carrier, absent from the file, gets DBNull.
            Assert.Equal(2, report.LoadFileIntoDataTable(file, table));
            Assert.Equal(new object[] { "North", "L1", 12.5d, DBNull.Value }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "South", "L2", 0d, DBNull.Value }, table.Rows[1].ItemArray);
            // A file that does not exist loads no rows and returns 0.
            Assert.Equal(0, report.LoadFileIntoDataTable(file + ".missing", table));
        }

        [Fact]
        public void SqlServerReportReadsFileNumbersAlikeOnADecimalCommaMachine()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("ralratia-sql").FullName, "Costs.csv");
            File.WriteAllText(file, "Cost,Rate\n1234.5,0.25\n");
            var machine = CultureInfo.CurrentCulture;
            // In de-DE the comma is the decimal separator; the finally block restores the culture
            // even if loading throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var table = new DataTable();
            table.Columns.Add("cost", typeof(double));
            table.Columns.Add("rate", typeof(decimal));
            try { new MSSqlReport().LoadFileIntoDataTable(file, table); }
            finally { CultureInfo.CurrentCulture = machine; }

            // "1234.5" reads as 1234.5 and "0.25" as 0.25 whatever the current culture, for double
            // and decimal columns alike.
            Assert.Equal(new object[] { 1234.5d, 0.25m }, table.Rows[0].ItemArray);
        }

        [Fact]
        public async Task DownloadThatFailsFreesTheDownloadCommand()
        {
            // The download reaches the emulator through this connection string.
            RalraTia.Core.Config.Current.UserConnectionString = "UseDevelopmentStorage=true";
            var vm = (ReportProcesserViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ReportProcesserViewModel));
            vm.AvailableReports = new SmartCollection<string> { "Lanes.csv" };
            var target = typeof(SettingsViewModel).GetField("_ReportTargetDirectory", BindingFlags.NonPublic | BindingFlags.Instance);
            var before = target.GetValue(ViewModelLocator.SettingsViewModel);
            // The report folder is set to a path that does not exist; the finally block puts the
            // old value back.
            target.SetValue(ViewModelLocator.SettingsViewModel, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            try
            {
                // The download handler is private and returns a Task, so it is invoked by
                // reflection and awaited.
                var download = typeof(ReportProcesserViewModel).GetMethod("OnCMDDownloadReports", BindingFlags.NonPublic | BindingFlags.Instance);
                await Assert.ThrowsAsync<DirectoryNotFoundException>(() => (Task)download.Invoke(vm, null));
            }
            finally
            {
                target.SetValue(ViewModelLocator.SettingsViewModel, before);
            }

            // After the failed download IsBusy is false, so the command can run again.
            Assert.False(vm.IsBusy);
        }
    }
}
