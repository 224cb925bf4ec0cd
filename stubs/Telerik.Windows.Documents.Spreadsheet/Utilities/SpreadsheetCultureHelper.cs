// Stand-in for the spreadsheet package's SpreadsheetCultureHelper: the culture that cell text is
// read and written in.
using System.Globalization;

namespace Telerik.Windows.Documents.Spreadsheet.Utilities
{
    public class SpreadsheetCultureHelper
    {
        public SpreadsheetCultureHelper(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; }
    }
}
