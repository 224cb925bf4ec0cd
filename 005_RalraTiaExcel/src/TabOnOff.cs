/*
 * Plain data holder pairing a sheet with visibility, sort order, a named range and a dirty flag.
 */
namespace RalraTia.Excel
{
    public class TabOnOff
    {
        public bool Visible { get; set; }
        public string Sheet { get; set; }
        public int SortOrder{ get; set; }
        public string NamedRange { get; set; }
        public bool IsDirty { get; set; }
    }
}
