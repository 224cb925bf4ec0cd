/*
 * Wraps a stored report record as a bindable view model and converts it back for saving. The
 * constructor turns the record's JSON strings into dictionaries and a list and shifts CreatedOn to
 * local time, while ToReportItem serializes them again and shifts the time back to UTC. The edit
 * command persists changes through a report table, the view command opens ReportViewPath, and the
 * refresh command hands this instance to ReportViewModel.ProcessReport. PrepareToProcessReport
 * must fill ScenariosToProcess before FilesToProcess, because files are picked by the scenarios
 * already chosen.
 */
using Azure.Core;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.Models
{
	public class Report : ViewModelBase
	{
		#region Constructors

		public Report()
		{
		}

		/// <summary>
		/// Instantiate with a ReportRecord
		/// </summary>
		/// <param name="report"></param>
		public Report(Model.Entities.Account.ReportRecord report)
		{
			ReportID = report.ReportID;
			Name = report.Name;
			Description = report.Description;
			Type = report.Type;
            Note = report.Note;
			ReportViewPath = report.ReportViewPath;
			if (report.CreatedOn != null)
			{
				CreatedOn = ((DateTime)report.CreatedOn).ToLocalTime();
			}
			// The record keeps these three collections as JSON strings, so the deserialized values
			// replace the empty defaults set by the property initializers; ToReportItem writes
			// them back in the same form.
			Settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(report.Settings);
			ProjectsOrScenariosToInclude = JsonConvert.DeserializeObject<Dictionary<Guid, string>>(report.ProjectsOrScenariosToInclude);
            ReportsToInclude = JsonConvert.DeserializeObject<List<string>>(report.ReportsToInclude);
			IncludeAllReports = report.IncludeAllReports;
			// The icon is derived from the extension of ReportViewPath, so it must be set after
			// that property.
			GetReportIcon(ReportViewPath);
		}

        #endregion Constructors

        #region Properties

        private Microsoft.Extensions.Logging.ILogger? _logger;
		public Microsoft.Extensions.Logging.ILogger Logger
		{
			get
			{
				if (_logger is null)
				{
					// Created on first read under the category "Report"; assigning through the
					// setter replaces it.
					_logger = MyLoggerFactory.CreateLogger("Report");
				}
				return _logger;
			}
			set
			{
				_logger = value;
			}
		}

		/// <summary>
		/// Chooses the icon from the lowercased file extension, so "Q1.PBIX" gives ".pbix" and
		/// matches the first case, while a null, empty or unlisted path gets the default book
		/// image.
		/// </summary>
		public void GetReportIcon(string? repName)
		{
			if (string.IsNullOrEmpty(repName))
			{
				IconSource = "/Images/Default_Book.png";
			}
			else
			{
				switch (Path.GetExtension(repName).ToLower())
				{
					case ".pbix":
						IconSource = "/Images/PowerBI.png"; break;
					case ".twb":
					case ".twbs":
						IconSource = "/Images/Tableau.png"; break;
					default:
						IconSource = "/Images/Default_Book.png"; break;
				}
			}
		}

		private bool _IsBusy;

		public bool IsBusy
		{
			get { return _IsBusy; }
			set
			{
				// Change notification is raised only when the value actually differs.
				if (value != _IsBusy)
				{
					_IsBusy = value;
					this.OnPropertyChanged(b => b.IsBusy);
				}
			}
		}

		private string? _BusyMessage = string.Empty;

		public string? BusyMessage
		{
			get { return _BusyMessage; }
			set
			{
				if (value != _BusyMessage)
				{
					_BusyMessage = value;
					this.OnPropertyChanged(b => b.BusyMessage);
				}
			}
		}

		public Guid ReportID { get; set; }
		public string? Name { get; set; }
        public string? Note { get; set; }
		public string? Description { get; set; }
		/// <summary>
		/// Set only through GetReportIcon, so it changes when the constructor or the edit command
		/// calls that method.
		/// </summary>
		public string? IconSource { get; private set; }
		public string? Type { get; set; }
		public DateTime? CreatedOn { get; set; }
        public Dictionary<string, string?> Settings { get; set; } = new();
		public Dictionary<Guid, string?> ProjectsOrScenariosToInclude { get; set; } = new();
        public List<string?> ReportsToInclude { get; set; } = new();

        /// <summary>
        /// Both lists are rebuilt by LoadScenariosToProcess and LoadFilesToProcess and are not
        /// persisted by ToReportItem.
        /// </summary>
        public List<Scenario?> ScenariosToProcess { get; private set; } = new();
        public List<FileStatusDisplay?> FilesToProcess { get; private set; } = new();

        public bool IncludeAllReports { get; set; }

		private FileCacheManager? _myFileCacheManager;

		internal FileCacheManager MyFileCacheManager
		{
			get
			{
				if (_myFileCacheManager is null)
				{
					// Falls back to the shared FileCacheManager.Current on first use unless
					// another manager was assigned.
					_myFileCacheManager = FileCacheManager.Current;
				}
				return _myFileCacheManager;
			}
			set { _myFileCacheManager = value; }
		}

		/// <summary>
		/// Read once when the object is created, so a later change to the settings' cache directory
		/// does not reach an existing Report.
		/// </summary>
		private string? _cacheBaseDir = ViewModelLocator.SettingsViewModel.CacheDirectory;

		public string? CacheBaseDirectory
		{
			get { return _cacheBaseDir; }
			internal set
			{
				if (_cacheBaseDir != value)
				{
					_cacheBaseDir = value;
				}
			}
		}

		private string? reportViewPath { get; set; }

		public string? ReportViewPath { get; set; }

        #endregion Properties

        #region Commands

        private RelayCommand? _CMDEditReport;

		public RelayCommand CMDEditReport
		{
			get
			{
				return _CMDEditReport ?? (_CMDEditReport = new RelayCommand(OnCMDEditReport));
			}
		}

		private void OnCMDEditReport()
		{
			// The dialog receives this instance and is shown modally, owned by the main window.
			EditReportView reportv = new EditReportView(this)
			{
				Owner = Application.Current.MainWindow
			};
			reportv.ShowDialog();

			if (reportv is not null && reportv.DialogResult == true)
			{
				// Uses the table endpoint with the token credential when one is configured, and
				// otherwise the connection string.
				var _contextReport = Config.Current.TokenCredential is TokenCredential credential
					? new Model.Entities.Account.ReportTable(Config.Current.UserTableEndpoint, credential)
					: new Model.Entities.Account.ReportTable(Config.Current.UserConnectionString);
				_contextReport.Upsert(this.ToReportItem());
				GetReportIcon(ReportViewPath);
				// An empty property name tells bindings that every property changed, which also
				// refreshes IconSource after GetReportIcon.
				OnPropertyChanged(string.Empty);
				// The path may have been cleared or set in the dialog, so the view command re-runs
				// AllowCMDViewReport.
				_CMDViewReport?.NotifyCanExecuteChanged();
			}
		}

		private RelayCommand? _CMDViewReport;

		public RelayCommand CMDViewReport
		{
			get
			{
				return _CMDViewReport ?? (_CMDViewReport = new RelayCommand(OnCMDViewReport, AllowCMDViewReport));
			}
		}

		private void OnCMDViewReport()
		{
			if (ReportViewPath is not null)
			{
				// Shell execution lets the operating system open the path with its associated
				// handler rather than treating it as an executable.
				var p = new Process
				{
					StartInfo = new ProcessStartInfo(ReportViewPath)
					{
						UseShellExecute = true
					}
				};

				p.Start();
			}
		}

        public void Renamer(string? newname)
        {
            Name = newname;
            this.OnPropertyChanged(b => b.Name);
        }

        public bool AllowCMDViewReport()
		{
			return !string.IsNullOrEmpty(ReportViewPath);
		}

		private AsyncRelayCommand? _CMDRefreshReport;

		public AsyncRelayCommand CMDRefreshReport
		{
			get
			{
				return _CMDRefreshReport ?? (_CMDRefreshReport = new AsyncRelayCommand(OnCMDRefreshReport));
			}
		}

		/// <summary>
		/// Errors are logged and not rethrown, so a failed refresh does not leave the async command
		/// faulted.
		/// </summary>
		private async Task OnCMDRefreshReport()
		{
			try
			{
				Logger.LogDebug($"Refresh Report Data: Process Report - Awaiting Execution");
				await ViewModelLocator.ReportViewModel.ProcessReport(this, null);
				Logger.LogDebug($"Refresh Report Data: Process Report - Complete");
			}
			catch (Exception e)
			{
				Logger.LogError(e, $"Report: Refresh Report Error");
			}
		}

		/// <summary>
		/// An empty id counts as included; otherwise the id string must equal a ScenarioID's string
		/// form among ScenariosToProcess.
		/// </summary>
		public bool IsScenarioIncluded(string scenarioID)
		{
			if (string.IsNullOrEmpty(scenarioID)) return true;
			return ScenariosToProcess.Any(t => t.ScenarioID.ToString() == scenarioID);
		}

		/// <summary>
		/// Order matters: LoadFilesToProcess iterates ScenariosToProcess, so files would come from
		/// the previous scenario list if loaded first.
		/// </summary>
		public void PrepareToProcessReport()
		{
			LoadScenariosToProcess();
			LoadFilesToProcess();
		}
        #endregion Commands

        #region Methods

        /// <summary>
        /// Note this should be called within the context of the project tree already
        /// </summary>
        internal void LoadScenariosToProcess()
		{
			ScenariosToProcess.Clear();
			// Entries marked "Project" expand to every scenario of the matching loaded project;
			// ids with no loaded project are skipped, and Contains prevents duplicates across
			// projects.
			foreach (var item in ProjectsOrScenariosToInclude.Where(t => t.Value == "Project"))
			{
				var proj = ViewModelLocator.MainViewModel.Projects.Where(t => t.ProjectID == item.Key).FirstOrDefault();
				if (proj is null)
				{
					continue;
				}
				foreach (var scenario in proj.Scenarios)
				{
					if (!ScenariosToProcess.Contains(scenario))
					{
						ScenariosToProcess.Add(scenario);
					}
				}
			}

            // Entries marked "Scenario" are looked up across all loaded projects, so a scenario
            // already added through its project is not added twice; entries with any other value
            // are ignored.
            foreach (var item in ProjectsOrScenariosToInclude.Where(t => t.Value == "Scenario"))
            {
                var scenario = ViewModelLocator.MainViewModel.Projects.SelectMany(t => t.Scenarios).Where(t => t.ScenarioID == item.Key).FirstOrDefault();

                if (scenario is not null && !ScenariosToProcess.Contains(scenario))
                {
                    ScenariosToProcess.Add(scenario);
                }
            }
        }

		/// <summary>
		/// Note this should be called within the context of the project tree already
		/// </summary>
		internal void LoadFilesToProcess()
		{
			// An empty ReportsToInclude means every report file of each scenario is taken;
			// otherwise it acts as a file-name filter. IncludeAllReports is not consulted here.
			bool includeSpecificReports = ReportsToInclude.Count > 0;
			FilesToProcess.Clear();
			foreach (var scenario in ScenariosToProcess)
			{
				// Only cached entries whose ScenarioID string matches, whose SourceType is
				// "Report" and that are not zips are considered.
				foreach (var file in MyFileCacheManager.Files.Where(t => t.ScenarioID == scenario.ScenarioID.ToString() && t.SourceType == "Report" && t.IsZip == false))
				{
					if (includeSpecificReports)
					{
						if (ReportsToInclude.Contains(file.FileName))
						{
							if (!FilesToProcess.Contains(file))
							{
								FilesToProcess.Add(file);
							}
						}
					}
					else
					{
						if (!FilesToProcess.Contains(file))
						{
							FilesToProcess.Add(file);
						}
					}
				}
			}
		}
        #endregion Methods
    }

    public static class ReportExtension
	{
		/// <summary>
		/// Inverse of the Report constructor: collections become JSON strings and CreatedOn goes
		/// back to UTC, while ScenariosToProcess, FilesToProcess and IconSource are not stored.
		/// </summary>
		public static Model.Entities.Account.ReportRecord ToReportItem(this Report report)
		{
			Model.Entities.Account.ReportRecord item = new();
			item.ReportID = report.ReportID;
			item.Name = report.Name;
			item.Description = report.Description;
			item.Type = report.Type;
			item.Note = report.Note;
			if (report.CreatedOn != null)
			{
				item.CreatedOn = ((DateTime)report.CreatedOn).ToUniversalTime();
			}
			item.Settings = JsonConvert.SerializeObject(report.Settings);
            item.ProjectsOrScenariosToInclude = JsonConvert.SerializeObject(report.ProjectsOrScenariosToInclude);

            item.IncludeAllReports = report.IncludeAllReports;
			item.ReportsToInclude = JsonConvert.SerializeObject(report.ReportsToInclude);
			item.ReportViewPath = report.ReportViewPath;
            return item;
		}
	}
}
