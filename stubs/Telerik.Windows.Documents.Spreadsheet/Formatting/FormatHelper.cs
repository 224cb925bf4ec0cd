// Stand-in for the spreadsheet package's FormatHelper: holds the culture helper that the model
// uses to parse typed text and to render defined names' values (the current culture until set).
using System.Globalization;
using Telerik.Windows.Documents.Spreadsheet.Utilities;

namespace Telerik.Windows.Documents.Spreadsheet.Formatting
{
    public static class FormatHelper
    {
        public static SpreadsheetCultureHelper CultureHelper { get; set; } = new SpreadsheetCultureHelper(CultureInfo.CurrentCulture);
    }
}
