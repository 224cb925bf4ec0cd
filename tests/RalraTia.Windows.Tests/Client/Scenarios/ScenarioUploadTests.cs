/*
 * Builds a small macro-enabled workbook with a TabsOnOff table and two data ranges, then runs the
 * scenario's Excel processing against local development storage and checks what lands in the
 * scenario's blob container. TabsOnOff marks Lanes visible and Costs hidden, so only Lanes is
 * expected as an input range and as DBIn/Lanes.csv. The workbook itself is expected under the
 * scenario ID with the .xlsm extension. The test sets Config.Current first, so it shares that
 * state with anything else that reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using RalraTia.Client.WPF.Models;
using RalraTia.Core;
using RalraTia.Core.Azure;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Scenarios
{
    /// <summary>A scenario's upload (Azurite): the visible named ranges of the workbook go to DBIn as CSV, the workbook beside them.</summary>
    public class ScenarioUploadTests
    {
        private static string Workbook()
        {
            // Each call makes a fresh temp folder, so repeated runs never meet an older file.
            var path = Path.Combine(Directory.CreateTempSubdirectory("ralratia-scn").FullName, "North.xlsm");
            using var wb = new XLWorkbook();
            // One sheet per range, named like the range, with rows written from A1; doubles stay
            // numbers and everything else becomes text.
            void Range(string name, params object[][] rows)
            {
                var sheet = wb.Worksheets.Add(name);
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        sheet.Cell(r + 1, c + 1).Value = rows[r][c] is double d ? d : rows[r][c].ToString();
                // The name covers rows.Length rows by rows[0].Length columns, so the first row
                // sets the width; Lanes with 2 rows of 3 gives A1:C2.
                wb.DefinedNames.Add(name, sheet.Range(1, 1, rows.Length, rows[0].Length));
            }
            Range("TabsOnOff", new object[] { "SheetName", "Visible", "Sort Order", "NamedRange" },
                new object[] { "Lanes", "Yes", 1d, "Lanes" }, new object[] { "Costs", "No", 2d, "Costs" });
            Range("Lanes", new object[] { "Origin", "Dest", "Qty" }, new object[] { "NYC", "Austin", 5d });
            Range("Costs", new object[] { "Lane", "Cost" }, new object[] { "1", 10d });
            wb.SaveAs(path);
            return path;
        }

        [Fact]
        public async Task UploadSendsTheVisibleNamedRangesAndTheWorkbook()
        {
            // UseDevelopmentStorage=true points storage at the local emulator, and a new UserID is
            // used on each run.
            Config.Current.UserConnectionString = "UseDevelopmentStorage=true";
            Config.Current.TokenCredential = null;
            Config.Current.UserID = Guid.NewGuid().ToString();
            var scenario = new Scenario { Name = "North", ExcelFile = Workbook() };
            // The container is named by the scenario ID, which is the container the assertions
            // expect the processor to write to.
            var cloud = new BlobStorage(Config.Current) { ContainerName = scenario.ScenarioID.ToString() };
            // A one-byte CSV is placed in DBIn first; the exact file list asserted below means
            // processing is expected to remove it.
            cloud.UploadStream("DBIn/Old.csv", new MemoryStream(new byte[] { 49 }), true);

            var processor = new ExcelProcessor(scenario);
            await processor.ProcessExcel();

            Assert.Equal(new[] { "Lanes" }, processor.InputRanges.Select(t => t.NamedRange));
            // Both sides are ordered, so the order of the blob listing does not matter.
            Assert.Equal(new[] { "DBIn/Lanes.csv", scenario.ScenarioID + ".xlsm" }.Order(), cloud.GetFileNames().Order());
            using var csv = cloud.GetFile("DBIn/Lanes.csv");
            // Carriage returns are removed and the text is trimmed so line-ending style and a
            // trailing newline do not matter; the 5d written as a number is expected back as "5".
            Assert.Equal("Origin|Dest|Qty\nNYC|Austin|5", csv.ReadToEnd().Replace("\r", "").Trim());
        }
    }
}
