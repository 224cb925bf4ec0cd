// Stand-in for the spreadsheet package's IWorkbookFormatProvider: reads and writes a workbook.
using System;
using System.IO;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders
{
    public interface IWorkbookFormatProvider
    {
        Workbook Import(Stream input, TimeSpan? timeout);
        void Export(Workbook workbook, Stream output, TimeSpan? timeout);
    }
}
