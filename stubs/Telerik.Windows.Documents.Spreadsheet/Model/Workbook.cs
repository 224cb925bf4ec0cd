// Stand-in for the spreadsheet package's Workbook and worksheet collection, over a ClosedXML
// workbook.
using System;
using ClosedXML.Excel;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook : IDisposable
    {
        public Workbook() : this(new XLWorkbook())
        {
        }

        internal Workbook(XLWorkbook inner)
        {
            Inner = inner;
            Worksheets = new WorksheetCollection(inner);
            Names = new DefinedNameCollection(inner);
        }

        internal XLWorkbook Inner { get; }

        public WorksheetCollection Worksheets { get; }

        /// <summary>The workbook-scope defined names.</summary>
        public DefinedNameCollection Names { get; }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class WorksheetCollection
    {
        private readonly XLWorkbook _workbook;

        internal WorksheetCollection(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>Adds a sheet named SheetN, N the first number not taken.</summary>
        public Worksheet Add()
        {
            int n = _workbook.Worksheets.Count + 1;
            while (_workbook.Worksheets.Contains("Sheet" + n))
                n++;
            return new Worksheet(_workbook.Worksheets.Add("Sheet" + n));
        }
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet inner)
        {
            Cells = new Cells(inner);
        }

        public Cells Cells { get; }
    }

    public class Cells
    {
        private readonly IXLWorksheet _sheet;

        internal Cells(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>The cell at a zero-based row and column.</summary>
        public CellSelection this[int rowIndex, int columnIndex] => new CellSelection(_sheet.Cell(rowIndex + 1, columnIndex + 1));
    }
}
