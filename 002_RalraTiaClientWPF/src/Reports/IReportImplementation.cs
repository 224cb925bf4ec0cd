/*
 * The report types that EditReportViewModel offers and ReportViewModel runs. Every class that
 * implements it is exported to MEF, so ReportViewModel's [ImportMany] finds CSVReport and MSSqlReport.
 */
using Meziantou.WpfFontAwesome;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Reports
{
    [InheritedExport(typeof(IReportImplementation))]
    public interface IReportImplementation
    {
        string Name { get; }
        string Description { get; }
        FontAwesomeRegularIcon Icon { get; }
        string HelpURL { get; }
        UserControl SetupUI { get; }
        Models.Report AssignedReport { get; set; }

        void SetNote(Models.Report report);
        void FinalizeSetup();
        void ProcessReport(Models.Report report, string ScenarioID);
        void UpdateTableauFile(Models.Report report);
    }
}
