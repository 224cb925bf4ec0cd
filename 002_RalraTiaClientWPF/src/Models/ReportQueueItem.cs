namespace RalraTia.Client.WPF.Models
{
	/// <summary>
	/// Represents a single queued report request consisting of the report to render
	/// and an optional scenario identifier that scopes the report.
	/// </summary>
	public class ReportQueueItem
	{
		/// <summary>
		/// Gets or sets the report (type, category, detail options, etc.) to be processed.
		/// </summary>
		public Report Report { get; set; }
		/// <summary>
		/// Gets or sets the scenario identifier associated with this report. Used to group results under a specific scenario.
		/// </summary>
		public string ScenarioID { get; set; }
	}
}
