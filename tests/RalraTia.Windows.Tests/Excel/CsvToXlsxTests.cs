/*
 * Converts a small comma-separated file to xlsx, with column types taken from PostgreSQL type
 * names, and reads the result back with ClosedXML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using RalraTia.Excel;
using Xunit;

namespace RalraTia.Windows.Tests.Excel
{
    public class CsvToXlsxTests
    {
        private static string WriteCsv(string folder)
        {
            var csv = Path.Combine(folder, "lanes.csv");
            // "007" tests that leading zeros survive; the second data row leaves Trucks and Ship
            // Date empty.
            File.WriteAllText(csv, "Lane,Code,Trucks,Cost,Ship Date\nNYC-LA,007,12,1234.5,2024-03-05\nSF-Austin,010,,7.25,\n");
            return csv;
        }

        // CSVToXlsxStream does the same through the streaming writer, but its catch names
        // System.Windows.MessageBox, so it can't run where WPF is absent.
        [Fact]
        public async Task CSVToXlsxWritesTheHeaderAndTypedColumns()
        {
            var conversion = new XlsxConversion();
            // The types match the five CSV columns by position: text keeps "007" with the "@" text
            // format, integer and numeric become numbers, and the timestamp becomes a date.
            conversion.CreateDataTypeFromPostgres(new List<string> { "text", "character varying", "integer", "numeric(10,2)", "timestamp without time zone" });

            var xlsx = await conversion.CSVToXlsx(WriteCsv(TestWorkbook.NewFolder()));

            using var workbook = new XLWorkbook(xlsx);
            var sheet = workbook.Worksheet(1);
            Assert.Equal(new[] { "Lane", "Code", "Trucks", "Cost", "Ship Date" }, sheet.Row(1).CellsUsed().Select(c => c.GetText()));
            Assert.Equal("007", sheet.Cell("B2").GetText());
            Assert.Equal("@", sheet.Cell("B2").Style.NumberFormat.Format);
            Assert.Equal(12, sheet.Cell("C2").GetDouble());
            Assert.Equal(1234.5, sheet.Cell("D2").GetDouble());
            Assert.Equal(new DateTime(2024, 3, 5), sheet.Cell("E2").GetDateTime());
            // Cost is still read on the row whose Trucks and Ship Date are empty.
            Assert.Equal(7.25, sheet.Cell("D3").GetDouble());
            // Three used rows, a header plus two data rows, so the trailing newline adds no row.
            Assert.Equal(3, sheet.LastRowUsed().RowNumber());
        }
    }
}
