// Stand-in for the spreadsheet streaming package's cell formatting types: SpreadCellFormat,
// SpreadBorder, SpreadBorderStyle, SpreadThemableColor and SpreadDocumentFormat.
namespace Telerik.Documents.SpreadsheetStreaming
{
    public enum SpreadDocumentFormat
    {
        Xlsx
    }

    public enum SpreadBorderStyle
    {
        Thin
    }

    public class SpreadThemableColor
    {
        private SpreadThemableColor(byte red, byte green, byte blue)
        {
            Rgb = $"FF{red:X2}{green:X2}{blue:X2}";
        }

        /// <summary>ARGB hex as the xlsx styles part writes it.</summary>
        internal string Rgb { get; }

        public static SpreadThemableColor FromRgb(byte red, byte green, byte blue)
        {
            return new SpreadThemableColor(red, green, blue);
        }
    }

    public class SpreadBorder
    {
        public SpreadBorder(SpreadBorderStyle style, SpreadThemableColor color)
        {
            Style = style;
            Color = color;
        }

        public SpreadBorderStyle Style { get; }
        public SpreadThemableColor Color { get; }
    }

    public class SpreadCellFormat
    {
        public SpreadBorder BottomBorder { get; set; }
        public bool IsBold { get; set; }
    }
}
