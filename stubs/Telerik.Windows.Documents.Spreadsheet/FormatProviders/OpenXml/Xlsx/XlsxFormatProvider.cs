// Stand-in for the spreadsheet package's XlsxFormatProvider: reads and writes .xlsx/.xlsm with
// ClosedXML; the work fails with a TimeoutException when it outlasts the timeout given.
using System;
using System.IO;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    public class XlsxFormatProvider : IWorkbookFormatProvider
    {
        public Workbook Import(Stream input, TimeSpan? timeout)
        {
            return Run(() => new Workbook(new XLWorkbook(input)), timeout);
        }

        public void Export(Workbook workbook, Stream output, TimeSpan? timeout)
        {
            Run(() => { workbook.Inner.SaveAs(output); return 0; }, timeout);
        }

        private static T Run<T>(Func<T> work, TimeSpan? timeout)
        {
            var task = Task.Run(work);
            if (timeout.HasValue && Task.WhenAny(task, Task.Delay(timeout.Value)).Result != task)
                throw new TimeoutException($"The workbook was not done in {timeout.Value}.");
            return task.GetAwaiter().GetResult();
        }
    }
}
