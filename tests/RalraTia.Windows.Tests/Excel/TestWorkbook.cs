/*
 * Helpers that make temp folders and ClosedXML workbooks holding named ranges. Save runs a fill
 * callback on a new workbook and writes it as scenario.xlsm. AddRange puts rows on a new sheet
 * named like the range, and TabsOnOff is AddRange at A1 on a sheet of that name.
 */
using System;
using System.IO;
using ClosedXML.Excel;

namespace RalraTia.Windows.Tests.Excel
{
    /// <summary>Builds workbooks with named ranges, the way a scenario workbook holds its data.</summary>
    internal static class TestWorkbook
    {
        public static string NewFolder() => Directory.CreateTempSubdirectory("ralratia-excel").FullName;

        /// <summary>Writes rows on a new sheet of that name from the start cell and names them.</summary>
        public static void AddRange(XLWorkbook workbook, string name, string start, params object[][] rows)
        {
            var sheet = workbook.Worksheets.Add(name);
            var first = sheet.Cell(start);
            // Error values and doubles keep their type, null becomes a blank cell, and anything
            // else is written as text, so an int would arrive as text.
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    first.CellBelow(r).CellRight(c).Value = rows[r][c] switch
                    {
                        XLError e => e,
                        double d => d,
                        null => Blank.Value,
                        var o => o.ToString()
                    };
            // The name spans rows.Length rows by rows[0].Length columns from the start cell, so at
            // least one row is needed; B2 with three rows of three gives B2:D4.
            workbook.DefinedNames.Add(name, sheet.Range(first, first.CellBelow(rows.Length - 1).CellRight(rows[0].Length - 1)));
        }

        public static string Save(string folder, Action<XLWorkbook> fill)
        {
            // The file name is fixed, so callers pass a fresh folder for each workbook.
            var path = Path.Combine(folder, "scenario.xlsm");
            using (var workbook = new XLWorkbook())
            {
                fill(workbook);
                workbook.SaveAs(path);
            }
            return path;
        }

        public static void TabsOnOff(XLWorkbook workbook, params object[][] rows) =>
            AddRange(workbook, "TabsOnOff", "A1", rows);
    }
}
