using RalraTia.Client.WPF.ViewModels;
using System;

namespace RalraTia.Client.WPF.Models
{
	/// <summary>
	/// Represents a node in the report project tree, including selection state, enabled state,
	/// and relationship to its parent collection. Supports tri-state selection when enabled.
	/// </summary>
	public class ReportProjectTreeItem : ViewModelBase
	{
		/// <summary>
		/// Initializes a new <see cref="ReportProjectTreeItem"/>
		/// </summary>
		public ReportProjectTreeItem()
		{

		}

		/// <summary>
		/// Initializes a new <see cref="ReportProjectTreeItem"/> with a specified parent collection.
		/// </summary>
		/// <param name="parent">The parent collection containing sibling tree items.</param>
		public ReportProjectTreeItem(SmartCollection<ReportProjectTreeItem> parent)
		{
			_parentCollection = parent;
		}

		SmartCollection<ReportProjectTreeItem> _parentCollection;
		string _Name = string.Empty;
		/// <summary>
		/// Gets or sets the name of this item.
		/// </summary>
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (value != _Name)
				{
					_Name = value;
					this.OnPropertyChanged(b => b.Name);
				}
			}
		}

		bool _Allow3State = false;
		/// <summary>
		/// Gets or sets whether this item supports tri-state selection (Checked, Unchecked, Indeterminate).
		/// </summary>
		public bool Allow3State
		{
			get
			{
				return _Allow3State;
			}
			set
			{
				if (value != _Allow3State)
				{
					_Allow3State = value;
					this.OnPropertyChanged(b => b.Allow3State);
				}
			}
		}

		bool? _selected;
		/// <summary>
		/// Gets or sets the selected state for this item. If <see langword="null"/> the item is indeterminate (when <see cref="Allow3State"/> is enabled).
		/// Changing this value propagates state to child items.
		/// </summary>
		public bool? Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				if (_selected != value)
				{
					_selected = value;

					foreach (var child in this.Children)
					{
						if (_selected != null)
						{
							child.Selected = _selected;
							child.Enabled = false;
							if (_selected == true)
							{
								DeselectOtherProjects();
							}
						}
						else
						{
							child.Enabled = true;
						}
					}

					this.OnPropertyChanged(b => b.Selected);

				}
			}
		}

		private void DeselectOtherProjects()
		{
			if (_parentCollection != null)
			{
				foreach (var project in _parentCollection)
				{
					if ((project.ID) != this.ID)
					{
						if (project.Selected == true)
						{
							project.Selected = false;
						}
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets whether this item is enabled for interaction in the UI.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _Enabled;
			}
			set
			{
				if (value != _Enabled)
				{
					_Enabled = value;
					this.OnPropertyChanged(b => b.Enabled);
				}
			}
		}

		/// <summary>
		/// Gets or sets the collection of child tree items.
		/// </summary>
		public SmartCollection<ReportProjectTreeItem> Children { get; set; } = new SmartCollection<ReportProjectTreeItem>();
		bool _Enabled = true;

		/// <summary>
		/// Gets or sets the unique identifier for this item.
		/// </summary>
		public Guid ID { get; set; }
		/// <summary>
		/// Gets or sets a human-readable description for this item .
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Gets or sets the type label representing the item
		/// </summary>
		public string ItemType { get; set; }
	}
}
