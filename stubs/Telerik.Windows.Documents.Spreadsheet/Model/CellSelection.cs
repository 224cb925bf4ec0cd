// Stand-in for the spreadsheet package's CellSelection (one cell here) and CellValueFormat.
using System;
using System.Globalization;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Formatting;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class CellSelection
    {
        private readonly IXLCell _cell;

        internal CellSelection(IXLCell cell)
        {
            _cell = cell;
        }

        /// <summary>
        /// Sets the text as if typed into the cell: empty leaves it blank, a text ("@") cell keeps
        /// it as text, otherwise it is read as a number or a date (in FormatHelper's culture)
        /// where it is one.
        /// </summary>
        public void SetValue(string value)
        {
            var culture = FormatHelper.CultureHelper.CultureInfo;
            if (string.IsNullOrEmpty(value))
                _cell.SetValue(Blank.Value);
            else if (_cell.Style.NumberFormat.Format == "@")
                _cell.SetValue(value);
            else if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, culture, out double number))
                _cell.SetValue(number);
            else if (DateTime.TryParse(value, culture, DateTimeStyles.None, out DateTime date))
                _cell.SetValue(date);
            else
                _cell.SetValue(value);
        }

        public void SetValue(double value)
        {
            _cell.SetValue(value);
        }

        public void SetValue(DateTime value)
        {
            _cell.SetValue(value);
        }

        public void SetFormat(CellValueFormat format)
        {
            _cell.Style.NumberFormat.Format = format.FormatString;
        }
    }

    public class CellValueFormat
    {
        public CellValueFormat(string formatString)
        {
            FormatString = formatString;
        }

        public string FormatString { get; }
    }
}
