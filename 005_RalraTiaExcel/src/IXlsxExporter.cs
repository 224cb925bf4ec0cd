using System.Collections.Generic;

namespace RalraTia.Excel
{
    public interface IXlsxExporter
    {
        string OutputDirectory { get; set; }
        string XlsFileName { get; set; }
        List<string> NamedRanges { get; set; }
        List<string> OutputFiles { get; set; }
        List<TabOnOff> VisibleTabs { get; set; }
        bool HasChanges { get; }

        /// <summary>
        /// Native XLSX file for writing to the file.
        /// Hmm - Won't work due to the way the DataExport takes data from the original sheet
        /// </summary>
        void SaveChanges();
        void RefreshTabsOnOff();

        /// <summary>
        /// Export all visible tabs from TabsOn/OffSettings
        /// </summary>
        void ExportAllNamedRanges();
        /// <summary>
        /// Export a single tab
        /// </summary>
        /// <param name="namedRange"></param>
        /// <returns></returns>
        string ExportNamedRange(string namedRange);
        void ResetDirtyTab(string sheetName);
    }
}
