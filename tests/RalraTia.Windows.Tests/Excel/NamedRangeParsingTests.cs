/*
 * Each test builds a fresh workbook through Open, runs the exporter against it, and checks either
 * the message it throws, the file it writes or the tabs it reads.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using RalraTia.Excel;
using Xunit;

namespace RalraTia.Windows.Tests.Excel
{
    /// <summary>The rules the named-range export rests on: where an invalid cell is reported, which ranges are not exported, how TabsOnOff is read.</summary>
    public class NamedRangeParsingTests
    {
        private static XlsxExporter Open(System.Action<XLWorkbook> fill)
        {
            var folder = TestWorkbook.NewFolder();
            // Output goes to the workbook's own folder; the workbook is .xlsm, so the *.csv check
            // below sees only export output.
            return new XlsxExporter { OutputDirectory = folder, XlsFileName = TestWorkbook.Save(folder, fill) };
        }

        [Theory]
        [InlineData("AA10", 0, 2, "Row(10) Column(AC)")]
        public void AnInvalidCellIsReportedAtItsSheetAddress(string start, int row, int column, string address)
        {
            // A 3×3 grid of text such as "v12" for row 1, column 2; one cell is then replaced by
            // an error.
            var rows = Enumerable.Range(0, 3).Select(r => Enumerable.Range(0, 3).Select(c => (object)$"v{r}{c}").ToArray()).ToArray();
            // Case AA10 with row 0 and column 2: AA moved two columns gives AC at row 10, so
            // column letters past Z must carry correctly.
            rows[row][column] = XLError.NameNotRecognized;
            var exporter = Open(wb => TestWorkbook.AddRange(wb, "Data", start, rows));

            var ex = Assert.Throws<InvalidDataException>(() => exporter.ExportNamedRange("Data"));

            Assert.Equal($"Tab \"Data\" {address} contains an invalid data type or formula.", ex.Message);
        }

        [Theory]
        [InlineData("Empty")]
        [InlineData("Missing")]
        public void ExportNamedRangeSkipsHeaderOnlyAndMissingRanges(string name)
        {
            var exporter = Open(wb =>
            {
                TestWorkbook.AddRange(wb, "Lanes", "A1", new object[] { "Origin" }, new object[] { "NYC" });
                TestWorkbook.AddRange(wb, "Empty", "A1", new object[] { "Origin" });
            });

            // Empty has only a header row and Missing has no defined name; both are expected to
            // return null and write no file.
            var path = exporter.ExportNamedRange(name);

            Assert.Null(path);
            Assert.Empty(Directory.GetFiles(exporter.OutputDirectory, "*.csv"));
        }

        [Fact]
        public void TabsOnOffTakesTheOtherFieldNamesAndSkipsRowsItCannotRead()
        {
            // The header uses "Sheet" and "Sort_Order", "YES" in capitals is expected to read as
            // true, and the Costs row's text sort order "later" is expected to drop that row.
            var exporter = Open(wb => TestWorkbook.TabsOnOff(wb,
                new object[] { "Sheet", "Visible", "Sort_Order", "NamedRange" },
                new object[] { "Lanes", "YES", 2d, "Lanes" },
                new object[] { "Costs", "Yes", "later", "Costs" },
                new object[] { "Plants", "No", 1d, "Plants" }));

            exporter.RefreshTabsOnOff();

            // Assert.Collection checks order, so the tabs are expected in workbook row order,
            // Lanes then Plants, not by sort order.
            Assert.Collection(exporter.VisibleTabs,
                t => Assert.Equal(("Lanes", true, 2, "Lanes"), (t.Sheet, t.Visible, t.SortOrder, t.NamedRange)),
                t => Assert.Equal(("Plants", false, 1, "Plants"), (t.Sheet, t.Visible, t.SortOrder, t.NamedRange)));
        }
    }
}
