/*
 * Exports named ranges of a built workbook to pipe-separated CSV through XlsxExporter. The
 * workbook's TabsOnOff lists Lanes as visible, Costs as hidden, and Bad with a lowercase Visible
 * value chosen by a flag. It also holds ranges that start away from A1 and one that has only a
 * header. The tests cover a single export by name, the full export driven by TabsOnOff, and the
 * error raised for a cell holding an error value.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using RalraTia.Excel;
using Xunit;

namespace RalraTia.Windows.Tests.Excel
{
    public class NamedRangeExportTests
    {
        private static readonly object[] TabsHeader = { "SheetName", "Visible", "Sort Order", "NamedRange" };

        /// <summary>
        /// With badVisible false, Bad reads "no" and only Lanes is exported; with true, lowercase
        /// "yes" is expected to count as visible, which lets the export reach Bad's error cell.
        /// </summary>
        private static XlsxExporter Exporter(string folder, bool badVisible) => new XlsxExporter
        {
            OutputDirectory = Path.Combine(folder, "out"),
            XlsFileName = TestWorkbook.Save(folder, wb =>
            {
                TestWorkbook.TabsOnOff(wb, TabsHeader,
                    new object[] { "Lanes", "Yes", 1d, "Lanes" },
                    new object[] { "Costs", "No", 2d, "Costs" },
                    new object[] { "Bad", badVisible ? "yes" : "no", 3d, "Bad" });
                // Lanes starts at B2, so the export must follow the range rather than the sheet
                // origin; "Austin, TX" keeps its comma because the separator is a pipe, and null
                // becomes a blank cell.
                TestWorkbook.AddRange(wb, "Lanes", "B2",
                    new object[] { "Origin", "Dest", "Qty" },
                    new object[] { "NYC", "Austin, TX", 5d },
                    new object[] { "SF", null, 2.5 });
                TestWorkbook.AddRange(wb, "Costs", "A1", new object[] { "Lane", "Cost" }, new object[] { "1", 10d });
                // Bad starts at B3, so its error cell at the third row and second column of the
                // range sits at sheet cell C5.
                TestWorkbook.AddRange(wb, "Bad", "B3",
                    new object[] { "h1", "h2", "h3" },
                    new object[] { "a", "b", "c" },
                    new object[] { "d", XLError.IncompatibleValue, "f" });
                // Empty holds only a header and has no row in TabsOnOff.
                TestWorkbook.AddRange(wb, "Empty", "A1", new object[] { "OnlyHeader" });
            })
        };

        [Fact]
        public void ExportNamedRangeWritesTheRangeAsPipeSeparatedRows()
        {
            var exporter = Exporter(TestWorkbook.NewFolder(), false);

            // Names match as in Excel, ignoring case.
            var path = exporter.ExportNamedRange("lanes");

            Assert.Equal(Path.Combine(exporter.OutputDirectory, "Lanes.csv"), path);
            // The 5d written as a number comes out as "5", and the blank cell gives an empty field
            // between two pipes.
            Assert.Equal(new[] { "Origin|Dest|Qty", "NYC|Austin, TX|5", "SF||2.5" }, File.ReadAllLines(path));
        }

        [Fact]
        public void ExportAllNamedRangesWritesTheVisibleTabsOfTabsOnOff()
        {
            var exporter = Exporter(TestWorkbook.NewFolder(), false);

            exporter.ExportAllNamedRanges();

            // Costs and Bad are marked off, so neither is exported.
            Assert.Equal(new[] { "Lanes" }, exporter.NamedRanges);
            Assert.Equal(new[] { Path.Combine(exporter.OutputDirectory, "Lanes.csv") }, exporter.OutputFiles);
            // VisibleTabs holds every TabsOnOff row whatever its Visible value; ordering makes the
            // check independent of row order.
            Assert.Equal(new[] { "Bad", "Costs", "Lanes" }, exporter.VisibleTabs.Select(t => t.NamedRange).OrderBy(n => n));
            Assert.Equal(new[] { 1, 2, 3 }, exporter.VisibleTabs.Select(t => t.SortOrder).OrderBy(n => n));
        }

        [Fact]
        public void ExportAllNamedRangesStopsAtACellHoldingAnError()
        {
            var exporter = Exporter(TestWorkbook.NewFolder(), true);

            var ex = Assert.Throws<InvalidDataException>(() => exporter.ExportAllNamedRanges());

            // B3 moved down two rows and right one column gives Row(5) Column(C).
            Assert.Equal("Tab \"Bad\" Row(5) Column(C) contains an invalid data type or formula.", ex.Message);
        }
    }
}
