using Azure.Core;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.Models
{
	/// <summary>
	/// Manages distribution prep workflows: sending work to workers, tracking run status,
	/// and caching local assets (report files, etc.).
	/// </summary>
	/// <remarks>
	/// Responsibilities:
	/// - Owns the <see cref="DistributionPrepViewModel"/> for UI updates and user actions.
	/// - Upserts <see cref="DistributionPrepRecord"/>s via <see cref="DistributionPrepTable"/>.
	/// - Uploads user distribution files to blob via <see cref="BlobStorage"/> and requests worker runs over Service Bus.
	/// - Listens to <see cref="IModerator"/> status updates and updates the viewmodel as the worker progresses.
	/// - Handles download of completed bundles from Azure Blob Storage into a local cache and extracts deliverables.
	///
	/// Threading:
	/// - UI updates are dispatched via <see cref="System.Windows.Application"/>'s dispatcher.
	/// - Network and storage operations are awaited in background to avoid blocking the UI thread.
	///
	/// Lifecycle:
	/// - Azure clients are created lazily on first use.
	/// - <see cref="ListenToModerator"/> must be called to begin handling moderator status updates; <see cref="LoadFromCloud"/> calls it.
	/// </remarks>
	public class DistributionPrepManager
	{
		private bool listeningToModerator = false;
		private bool disableSave = false;
		private IModerator myModerator;
		private ViewModels.DistributionPrepViewModel _distributionPrepVM;

		/// <summary>
		/// Gets or sets the distribution prep view model that backs the UI for distribution prep.
		/// Replacing this instance does not change the manager's behavior beyond using the new model.
		/// </summary>
		public ViewModels.DistributionPrepViewModel DistributionPrepVM
		{
			get
			{
				return _distributionPrepVM;
			}
			set
			{
				if (_distributionPrepVM != value)
				{
					_distributionPrepVM = value;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of <see cref="DistributionPrepManager"/> and creates its associated <see cref="DistributionPrepViewModel"/>.
		/// </summary>
		public DistributionPrepManager()
		{
			DistributionPrepVM = new ViewModels.DistributionPrepViewModel(this);
		}

		/// <summary>
		/// Gets or sets the logger used by this manager. Creates a default logger if one is not provided.
		/// </summary>
		public ILogger Logger
		{
			get
			{
				if (_logger == null)
				{
					_logger = MyLoggerFactory.CreateLogger(this.GetType().ToString());
				}
				return _logger;
			}
			set
			{
				_logger = value;
			}
		}

		/// <summary>
		/// Gets or sets the moderator used to publish/receive status updates for distribution prep runs.
		/// Falls back to <see cref="Moderator.Current"/> if not explicitly set.
		/// </summary>
		public IModerator MyModerator
		{
			get
			{
				if (myModerator == null)
				{
					myModerator = Model.Moderator.Current;
				}
				return myModerator;
			}
			set
			{
				if (myModerator != value)
				{
					myModerator = value;
				}
			}
		}

		ILogger _logger;
		DistributionPrepTable _distributionPrepTable;

		/// <summary>
		/// Lazily-initialized Azure Table client for <see cref="DistributionPrepRecord"/> entities.
		/// </summary>
		internal DistributionPrepTable DistributionPrepTable
		{
			get
			{
				if (_distributionPrepTable == null)
				{
					if (Core.Config.Current.TokenCredential is TokenCredential token)
					{
						_distributionPrepTable = new DistributionPrepTable(Core.Config.Current.UserTableEndpoint, token);
					}
					else
					{
						_distributionPrepTable = new DistributionPrepTable(Core.Config.Current.UserConnectionString);
					}
				}

				return _distributionPrepTable;
			}
		}

		BlobStorage _distributionPrepBlobStorage;

		/// <summary>
		/// Lazily-initialized blob storage client for the <c>distributionprep</c> container.
		/// </summary>
		internal BlobStorage DistributionPrepBlobStorage
		{
			get
			{
				if (_distributionPrepBlobStorage == null)
				{
					_distributionPrepBlobStorage = new BlobStorage(RalraTia.Core.Config.Current);
					_distributionPrepBlobStorage.ContainerName = "distributionprep";
				}
				return _distributionPrepBlobStorage;
			}
		}

		/// <summary>
		/// Kicks off an asynchronous save that uploads the newest input files, upserts the metadata record, and sends a worker request.
		/// </summary>
		public void Save()
		{
			BackgroundWorker bw = new BackgroundWorker();

			bw.DoWork += (s, e) =>
			{
				Logger.LogDebug("Distribution Prep Changed Event - Saving To Cloud - Awaiting Execution");
				SaveToCloud().Wait();
			};

			bw.RunWorkerCompleted += (s, e) =>
			{
				Logger.LogDebug("Distribution Prep Changed Event - Saving To Cloud - Complete");
			};

			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Subscribes to moderator status updates the first time it is called.
		/// </summary>
		public void ListenToModerator()
		{
			if (!listeningToModerator)
			{
				MyModerator.StatusUpdateMessage += MyModerator_StatusUpdateMessage;
				listeningToModerator = true;
			}
		}

		private void MyModerator_StatusUpdateMessage(object sender, StatusUpdateMessage e)
		{
			if (e.StatusMessageType != Model.Enums.StatusMessageType.DistributionPrep)
			{
				return;
			}

			Application.Current.Dispatcher.Invoke(() =>
			{
				switch (e.Stage)
				{
					case Model.Enums.StatusStage.File:
						if (DistributionPrepVM.UploadStatus == Model.Enums.StatusType.None && e.Status != Model.Enums.StatusType.None)
						{
							Save();
						}

						DistributionPrepVM.UploadStatus = e.Status;
						break;
					case Model.Enums.StatusStage.Processing:
						DistributionPrepVM.ProcessingStatus = e.Status;
						break;
					case Model.Enums.StatusStage.Report:
						DistributionPrepVM.ReportStatus = e.Status;

						if (e.Status == Model.Enums.StatusType.Completed)
						{
							_ = DownloadDistributionPrepFiles();
						}
						break;
				}

				if (e.AlertCount != null)
				{
					DistributionPrepVM.AlertCount = e.AlertCount.Value;
				}

				if (e.AlertSeverity != null)
				{
					if (e.AlertSeverity.Value > DistributionPrepVM.AlertSeverity)
					{
						DistributionPrepVM.AlertSeverity = e.AlertSeverity.Value;
					}
				}

				if (!String.IsNullOrEmpty(e.Message))
				{
					StatusBarManager.Current.StatusMessage = e.Message;
				}
			});

			SaveDistributionPrepRecord().ContinueWith(t => Logger.LogError(t.Exception, "Error saving distribution prep record"), TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// Loads the most recent distribution prep record from cloud storage and applies it to the viewmodel.
		/// Also replaces the navigation content with a <see cref="DistributionPrepView"/> bound to this viewmodel and begins listening to moderator updates.
		/// </summary>
		public async Task LoadFromCloud()
		{
			disableSave = true;
			await Task.Run(() =>
			{
				try
				{
					DistributionPrepVM.UserID = new Guid(Core.Config.Current.UserID);
					DistributionPrepVM.Author = ViewModels.ViewModelLocator.SettingsViewModel.UserName;
					var latestRecord = DistributionPrepTable.Query(filter: t => true, maxPerPage: 1).OrderByDescending(x => x.Timestamp).Take(1).FirstOrDefault();
					if (latestRecord != null)
					{
						DistributionPrepVM.FromDistributionPrepRecord(latestRecord);
					}

					// Ensure the DistributionPrepView item is actually this VM (may initially just be the original view and VM didn't exist yet)
					Application.Current.Dispatcher.Invoke(() =>
					{
						var viewItem = ViewModels.ViewModelLocator.MainViewModel.NavigationItems.Where(x => x.Content.GetType() == typeof(Views.DistributionPrepView)).First();
						viewItem.Content = new Views.DistributionPrepView(DistributionPrepVM);
						if (ViewModels.ViewModelLocator.MainViewModel.SelectedNavItem == viewItem) ViewModels.ViewModelLocator.MainViewModel.SelectedContent = viewItem.Content;
					});
					Logger.LogInformation($"Loaded Latest Distribution Prep Record \"{DistributionPrepVM.RunID}\"");
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "ProjectManager.LoadFromCloud()");
					Application.Current.Dispatcher.Invoke(() =>
					{
						MessageBox.Show(Application.Current.MainWindow, ex.Message, "Failed to load projects from cloud.");
					});
				}
			});

			try
			{
				ListenToModerator();

				disableSave = false;
			}
			catch (Exception)
			{
				// Dont Throw
			}
		}

		/// <summary>
		/// Uploads input files for the current run, upserts the run record, and requests a worker to process.
		/// Errors are logged and surfaced via the viewmodel's upload status.
		/// </summary>
		public async Task SaveToCloud()
		{
			if (disableSave)
			{
				return;
			}
			Logger.LogDebug("Saving To Cloud - Awaiting Execution");
			await Task.Run(async () =>
			{
				try
				{
					Logger.LogDebug($"Updating DistributionPrep To Cloud \"{DistributionPrepVM.RunID}\"");

					await UploadDistributionPrepFiles();
					await SaveDistributionPrepRecord();
					await SendWorkerRequest();

					Logger.LogInformation($"Updated DistributionPrep To Cloud \"{DistributionPrepVM.RunID}\"");
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, $"Error saving distribution prep to Cloud");
					DistributionPrepVM.UploadStatus = Model.Enums.StatusType.Error;
					DistributionPrepVM.EnableUploadFileButton = true;
				}
			});
			Logger.LogDebug("Saving To Cloud - Complete");
		}

		/// <summary>
		/// Upserts the current <see cref="DistributionPrepVM"/> state to the distribution prep table as the run record.
		/// </summary>
		private async Task SaveDistributionPrepRecord()
		{
			await Task.Run(() =>
			{
				Logger.LogDebug($"Updating Distribution Prep Record \"{DistributionPrepVM.RunID}\"");

				DistributionPrepRecord record = DistributionPrepVM.ToDistributionPrepRecord();
				DistributionPrepTable.Upsert(record);
				Logger.LogDebug($"Updated Distribution Prep Record \"{DistributionPrepVM.RunID}\"");
			});
		}

		/// <summary>
		/// Clears the user's blob directory, packages the seven inputs into a ZIP,
		/// and uploads the ZIP to the caller's distribution-prep container.
		/// Throws on upload failures so the caller can surface a failure state.
		/// </summary>
		private async Task UploadDistributionPrepFiles()
		{
			await Task.Run(() =>
			{
				Logger.LogDebug($"Clearing Distribution Prep User Blob");
				DistributionPrepBlobStorage.ClearDirectoryContents(Core.Config.Current.UserID);
				Logger.LogDebug($"Cleared Distribution Prep User Blob");
				Logger.LogDebug("Creating Zip File from Distribution Prep Files");
				string zipFileName = "DistributionPrepFiles.zip";
				string zipFile = CreateZipFileFromFiles(zipFileName);
				Logger.LogDebug($"Created Zip File at \"{zipFile}\"");
				string targetFile = $"{Core.Config.Current.UserID}/{zipFileName}";
				Logger.LogDebug($"Uploading Zip File \"{zipFile}\" to \"{targetFile}\"");
				if (!DistributionPrepBlobStorage.UploadFile(targetFile, zipFile, false))
				{
					throw new Exception($"{this.GetType().Name} - An error occured while uploading Zip file \"{zipFile}\"");
				}
				Logger.LogDebug($"Uploaded Zip File \"{zipFileName}\"");
			});
		}

		/// <summary>
		/// Downloads the result ZIP(s) from the user's blob report directory, extracts their contents into the configured
		/// report target directory, and logs progress. Errors are caught and logged without rethrowing to keep the UI responsive.
		/// </summary>
		public async Task DownloadDistributionPrepFiles()
		{
			try
			{
				await Task.Run(async () =>
				{
					string reportDirectory = "Reports";
					// Download Reports from blob storage
					string directoryPath = GetUserBlobDirectory(reportDirectory);
					Logger.LogDebug($"Downloading compressed zip file from Distribution Run {DistributionPrepVM.RunID}");
					var blobList = DistributionPrepBlobStorage.GetFileNames(directoryPath);
					var downloadedFiles = new List<string>();

					foreach (var file in blobList.Where(x => x.Contains(".zip")).ToList())
					{
						var filename = file.Split('/').Last();
						var targetFile = Path.Combine(GetCacheDirectory(), filename);
						Logger.LogDebug($"Found compressed zip file \"{filename}\"");
						await DistributionPrepBlobStorage.DownloadFileAsync(file, targetFile, true);
						downloadedFiles.Add(targetFile);
					}

					Logger.LogDebug($"Downloaded {downloadedFiles.Count} compressed zip file(s)");

					foreach (var file in downloadedFiles)
					{
						Logger.LogDebug($"Extracting zip file \"{file}\"");
						var fileContent = GetZipfileContents(file);
						foreach (string filename in fileContent)
						{
							var existingFile = Path.Combine(DistributionPrepVM.ReportTargetDirectory, filename);
							if (File.Exists(existingFile))
							{
								File.Delete(existingFile);
							}
						}
						ZipFile.ExtractToDirectory(file, DistributionPrepVM.ReportTargetDirectory);
					}
					Logger.LogDebug($"Distribution Prep report file decompression complete");
				});
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error downloading and decompressing distribution prep report files");
			}
		}

		/// <summary>
		/// Creates a ZIP of the seven input files used for a distribution prep run and returns its full path.
		/// Previous working folders in the cache directory are removed first.
		/// </summary>
		/// <param name="zipFileName">The ZIP filename to create in the working directory.</param>
		/// <returns>The full path to the created ZIP file.</returns>
		public string CreateZipFileFromFiles(string zipFileName)
		{
			string cacheDirectory = GetCacheDirectory();
			string workingDirectory = Path.Combine(cacheDirectory, DistributionPrepVM.RunID.ToString());
			string targetFile = Path.Combine(workingDirectory, zipFileName);

			//Remove Previous Inputs And Outputs
			if (Directory.Exists(cacheDirectory))
			{
				var dirs = new DirectoryInfo(cacheDirectory).GetDirectories();

				foreach (var dir in dirs)
				{
					dir.Delete(true);
				}
			}

			Directory.CreateDirectory(workingDirectory);

			// Save Specific Inputs
			List<DistributionPrepFile> distributionPrepFilesTemp = new List<DistributionPrepFile>
			{
				new DistributionPrepFile{ File = DistributionPrepVM.CansTemplate, FileType = Model.Enums.DistributionPrepFileTypeEnum.Cans},
				new DistributionPrepFile{ File = DistributionPrepVM.EndsTemplate, FileType = Model.Enums.DistributionPrepFileTypeEnum.Ends},
				new DistributionPrepFile{ File = DistributionPrepVM.DistributionTemplate, FileType = Model.Enums.DistributionPrepFileTypeEnum.Distribution, IsDistributionPrepFile = true},
				new DistributionPrepFile{ File = DistributionPrepVM.LaneRules, FileType = Model.Enums.DistributionPrepFileTypeEnum.LaneRules},
				new DistributionPrepFile{ File = DistributionPrepVM.WarehouseCosts, FileType = Model.Enums.DistributionPrepFileTypeEnum.WarehouseCosts},
				new DistributionPrepFile{ File = DistributionPrepVM.ConsolidatedOutput, FileType = Model.Enums.DistributionPrepFileTypeEnum.ConsolidatedOutput },
				new DistributionPrepFile{ File = DistributionPrepVM.TransportationCosts, FileType = Model.Enums.DistributionPrepFileTypeEnum.TransportationRates },
			};

			using (ZipArchive archive = ZipFile.Open(targetFile, ZipArchiveMode.Update))
			{
				foreach (var file in distributionPrepFilesTemp)
				{
					var fileInfo = new FileInfo(file.File);
					archive.CreateEntryFromFile(fileInfo.FullName, fileInfo.Name);
				}
			}

			return targetFile;
		}

		/// <summary>
		/// Returns the entry names inside a ZIP file without extracting it.
		/// </summary>
		/// <param name="zipFilePath">The path to the ZIP file.</param>
		/// <returns>A list of file names contained in the ZIP.</returns>
		public List<string> GetZipfileContents(string zipFilePath)
		{
			List<string> fileList = new List<string>();

			using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					fileList.Add(entry.Name);
				}
			}

			return fileList;
		}

		private string GetUserBlobDirectory(string path = null)
		{
			if (path != null)
			{
				return $"{RalraTia.Core.Config.Current.UserID}/{path}";
			}

			return $"{RalraTia.Core.Config.Current.UserID}/";
		}
		private string GetCacheDirectory()
		{
			return Path.Combine(ViewModels.ViewModelLocator.SettingsViewModel.CacheDirectory, "DistributionPrep");
		}

		private async Task SendWorkerRequest()
		{
			await Task.Run(async () =>
			{
				StatusBarManager.Current.StatusMessage = $"Requesting Worker for Run {DistributionPrepVM.RunID}";
				var request = new WorkerRequestDistributionPrep()
				{
					RunID = DistributionPrepVM.RunID.ToString(),
					Action = Model.Enums.WorkerActionType.Start,
					Debug = ViewModels.ViewModelLocator.SettingsViewModel.Debug,
					UserID = RalraTia.Core.Config.Current.UserID,
					Routed = false,
					WorkerType = Model.Enums.WorkerType.DistributionPrep
				};

				if (ViewModels.ViewModelLocator.SettingsViewModel.Debug)
				{
					request.Host = ViewModels.ViewModelLocator.SettingsViewModel.WorkerHost;
					request.Routed = true;
				}

				await RalraTia.Core.Azure.ServiceBusMessenger.Current.SendMessage(request);
				StatusBarManager.Current.StatusMessage = $"Worker Request Sent.";
			});
		}
	}
}
