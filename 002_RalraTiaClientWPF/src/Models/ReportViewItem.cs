using System;

namespace RalraTia.Client.WPF.Models
{
	/// <summary>
	/// Represents an item in the report viewer, describing a file or folder along with
	/// display metadata such as icon and type.
	/// </summary>
	public class ReportViewItem
	{
		/// <summary>
		/// Gets or sets the absolute or relative path to the file or folder that this item represents.
		/// </summary>
		public string FilePath { get; set; }
		/// <summary>
		/// Gets or sets the display name of the item, typically file or folder name without path.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Gets or sets the type of this report view item (folder, file, or application).
		/// </summary>
		public ReportViewItemType Type { get; set; }
		/// <summary>
		/// Gets or sets the relative path to an icon resource used to visually represent this item.
		/// </summary>
		public string IconPath { get; set; }
	}
}
