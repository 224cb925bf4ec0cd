// Stand-in for the spreadsheet package's DefinedName and the workbook's collection of them.
// Value is the evaluated array text of the name's range:
// {"a","b";"1.5","#VALUE!"} - rows split by ';', columns by ',', each value as its cell shows it
// in FormatHelper's culture, in double quotes (inner quotes doubled).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Formatting;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class DefinedName
    {
        private readonly IXLDefinedName _name;

        internal DefinedName(IXLDefinedName name)
        {
            _name = name;
        }

        public string Name => _name.Name;

        /// <summary>The formula the name stands for, e.g. =Sheet1!$A$1:$C$4.</summary>
        public string RefersTo => "=" + _name.RefersTo;

        public string Value
        {
            get
            {
                var range = _name.Ranges.FirstOrDefault();
                if (range == null)
                    return "#REF!";
                var culture = FormatHelper.CultureHelper.CultureInfo;
                var rows = range.Rows().Select(r => string.Join(",", r.Cells().Select(c => "\"" + c.GetFormattedString(culture).Replace("\"", "\"\"") + "\"")));
                return "{" + string.Join(";", rows) + "}";
            }
        }
    }

    public class DefinedNameCollection : IEnumerable<DefinedName>
    {
        private readonly XLWorkbook _workbook;

        internal DefinedNameCollection(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>The name, matched without regard to case; null when there is none.</summary>
        public DefinedName this[string name] => this.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<DefinedName> GetEnumerator()
        {
            return _workbook.DefinedNames.Select(n => new DefinedName(n)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
