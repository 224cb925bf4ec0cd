// Stand-in for the spreadsheet streaming package's exporters: SpreadExporter, the workbook,
// worksheet, row and cell exporters and ICellExporter. Rows are written to the worksheet part
// as they come (Open XML SDK's OpenXmlWriter); the styles and workbook parts are written when
// the workbook exporter is disposed. The package needs a readable, seekable stream: for any
// other (File.OpenWrite gives a write-only one) it is built in memory and copied out at the end.
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Telerik.Documents.SpreadsheetStreaming
{
    public static class SpreadExporter
    {
        public static WorkbookExporter CreateWorkbookExporter(SpreadDocumentFormat format, Stream stream)
        {
            return new WorkbookExporter(stream);
        }
    }

    public class WorkbookExporter : IDisposable
    {
        private readonly Stream _output;
        private readonly Stream _package;
        private readonly SpreadsheetDocument _document;
        private readonly Sheets _sheets = new Sheets();
        // Cell styles by (bold, bottom border style, bottom border colour, number format id); 0 is the default.
        internal readonly List<(bool Bold, string BorderStyle, string BorderRgb, uint NumberFormatId)> Styles = new() { (false, null, null, 0) };

        internal WorkbookExporter(Stream stream)
        {
            _output = stream;
            _package = stream.CanRead && stream.CanSeek ? stream : new MemoryStream();
            _document = SpreadsheetDocument.Create(_package, SpreadsheetDocumentType.Workbook);
            _document.AddWorkbookPart();
        }

        public WorksheetExporter CreateWorksheetExporter(string name)
        {
            var part = _document.WorkbookPart.AddNewPart<WorksheetPart>();
            _sheets.Append(new Sheet { Name = name, SheetId = (uint)_sheets.ChildElements.Count + 1, Id = _document.WorkbookPart.GetIdOfPart(part) });
            return new WorksheetExporter(this, part);
        }

        internal uint StyleIndex((bool, string, string, uint) style)
        {
            int index = Styles.IndexOf(style);
            if (index < 0)
            {
                Styles.Add(style);
                index = Styles.Count - 1;
            }
            return (uint)index;
        }

        public void Dispose()
        {
            var fonts = new Fonts(new Font(), new Font(new Bold()));
            var fills = new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
            var borders = new Borders(new Border());
            var formats = new CellFormats();
            foreach (var style in Styles)
            {
                uint borderId = 0;
                if (style.BorderStyle != null)
                {
                    borderId = (uint)borders.ChildElements.Count;
                    borders.Append(new Border(new LeftBorder(), new RightBorder(), new TopBorder(),
                        new BottomBorder(new Color { Rgb = style.BorderRgb }) { Style = new BorderStyleValues(style.BorderStyle) }, new DiagonalBorder()));
                }
                formats.Append(new CellFormat
                {
                    FontId = style.Bold ? 1u : 0u, FillId = 0, BorderId = borderId, NumberFormatId = style.NumberFormatId,
                    ApplyFont = style.Bold, ApplyBorder = borderId != 0, ApplyNumberFormat = style.NumberFormatId != 0
                });
            }
            var stylesPart = _document.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            stylesPart.Stylesheet = new Stylesheet(fonts, fills, borders, formats);
            _document.WorkbookPart.Workbook = new Workbook(_sheets);
            _document.Dispose();
            if (_package != _output)
            {
                _package.Position = 0;
                _package.CopyTo(_output);
            }
        }
    }

    public class WorksheetExporter : IDisposable
    {
        private readonly WorkbookExporter _workbook;
        private readonly OpenXmlWriter _writer;
        private uint _rowCount;

        internal WorksheetExporter(WorkbookExporter workbook, WorksheetPart part)
        {
            _workbook = workbook;
            _writer = OpenXmlWriter.Create(part);
            _writer.WriteStartElement(new Worksheet());
            _writer.WriteStartElement(new SheetData());
        }

        public RowExporter CreateRowExporter()
        {
            return new RowExporter(_workbook, _writer, ++_rowCount);
        }

        public void Dispose()
        {
            _writer.WriteEndElement();
            _writer.WriteEndElement();
            _writer.Close();
        }
    }

    public class RowExporter : IDisposable
    {
        private readonly WorkbookExporter _workbook;
        private readonly OpenXmlWriter _writer;
        private readonly uint _rowNumber;
        private int _cellCount;

        internal RowExporter(WorkbookExporter workbook, OpenXmlWriter writer, uint rowNumber)
        {
            _workbook = workbook;
            _writer = writer;
            _rowNumber = rowNumber;
            _writer.WriteStartElement(new Row { RowIndex = rowNumber });
        }

        public ICellExporter CreateCellExporter()
        {
            int column = ++_cellCount;
            string letters = "";
            for (; column > 0; column = (column - 1) / 26)
                letters = (char)('A' + (column - 1) % 26) + letters;
            return new CellExporter(_workbook, _writer, letters + _rowNumber);
        }

        public void Dispose()
        {
            _writer.WriteEndElement();
        }
    }

    public interface ICellExporter : IDisposable
    {
        void SetFormat(SpreadCellFormat format);
        void SetValue(string value);
        void SetValue(double value);
        void SetValue(DateTime value);
    }

    /// <summary>Writes its cell when disposed, with the last format and value set.</summary>
    internal class CellExporter : ICellExporter
    {
        private readonly WorkbookExporter _workbook;
        private readonly OpenXmlWriter _writer;
        private readonly Cell _cell;
        private SpreadCellFormat _format;
        private uint _numberFormatId;

        internal CellExporter(WorkbookExporter workbook, OpenXmlWriter writer, string reference)
        {
            _workbook = workbook;
            _writer = writer;
            _cell = new Cell { CellReference = reference };
        }

        public void SetFormat(SpreadCellFormat format)
        {
            _format = format;
        }

        public void SetValue(string value)
        {
            _cell.RemoveAllChildren();
            _cell.DataType = CellValues.InlineString;
            _cell.Append(new InlineString(new Text(value ?? "") { Space = SpaceProcessingModeValues.Preserve }));
            _numberFormatId = 0;
        }

        public void SetValue(double value)
        {
            _cell.RemoveAllChildren();
            _cell.DataType = null;
            _cell.Append(new CellValue(value));
            _numberFormatId = 0;
        }

        /// <summary>Written as its serial number, shown as a date (m/d/yyyy, with h:mm when it has a time).</summary>
        public void SetValue(DateTime value)
        {
            SetValue(value.ToOADate());
            _numberFormatId = value.TimeOfDay == TimeSpan.Zero ? 14u : 22u;
        }

        public void Dispose()
        {
            _cell.StyleIndex = _workbook.StyleIndex((_format?.IsBold == true, _format?.BottomBorder?.Style.ToString().ToLowerInvariant(), _format?.BottomBorder?.Color.Rgb, _numberFormatId));
            if (_cell.StyleIndex == 0)
                _cell.StyleIndex = null;
            _writer.WriteElement(_cell);
        }
    }
}
