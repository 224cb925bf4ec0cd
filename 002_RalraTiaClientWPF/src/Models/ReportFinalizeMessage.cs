using System;

namespace RalraTia.Client.WPF.Models
{
	/// <summary>
	/// Progress payload for report finalization.
	/// Intended for <see cref="System.IProgress{T}"/> usage to report status text and optional percent complete.
	/// </summary>
	public class ReportFinalizeMessage
	{
		/// <summary>
		/// Human-readable status describing the current finalization phase (e.g., "Consolidating Reports").
		/// </summary>
		public string Message { get; set; }
		/// <summary>
		/// Optional progress percentage in the range 0–100. Leave null when progress is indeterminate.
		/// </summary>
		public double? Progress { get; set; }
	}
}
