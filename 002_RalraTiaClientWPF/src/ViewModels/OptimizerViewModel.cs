/*
 * Shows the optimizer's input and output result lists for one scenario and opens a detail window
 * for a single result. Setting ScenarioId drives everything: it points the blob container at that
 * ID, clears the per-type download flags, refreshes the title, and reloads both lists from the
 * file status table on a background task. Opening a detail view downloads and extracts the
 * matching zip into a local Data folder once per type per scenario, then loads a text file from
 * it.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.Views;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace RalraTia.Client.WPF.ViewModels
{
    public class OptimizerViewModel : ViewModelBase
    {
        Core.Azure.BlobStorage fileStorage = new Core.Azure.BlobStorage(Core.Config.Current);


        Model.Entities.Account.FileStatusTable fileStatusTable = new Model.Entities.Account.FileStatusTable(Core.Config.Current.UserTableEndpoint, Core.Config.Current.TokenCredential as Azure.Core.TokenCredential);
        private SmartCollection<OptResult> _OptInData = new SmartCollection<OptResult>();
        public SmartCollection<OptResult> OptInData
        {
            get { return _OptInData; }
            set
            {
                if (value != _OptInData)
                {
                    _OptInData = value;
                    this.OnPropertyChanged(b => b.OptInData);
                }
            }
        }

        /// <summary>
        /// Set once the zip for that result type has been extracted for the current scenario;
        /// ScenarioId resets both flags.
        /// </summary>
        bool OptInFileDownloaded;
        bool OptOutFileDownloaded;

        private SmartCollection<OptResult> _OptOutData = new SmartCollection<OptResult>();
        public SmartCollection<OptResult> OptOutData
        {
            get { return _OptOutData; }
            set
            {
                if (value != _OptOutData)
                {
                    _OptOutData = value;
                    this.OnPropertyChanged(b => b.OptOutData);
                }
            }
        }

        bool _IsBusy;
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    this.OnPropertyChanged(b => b.IsBusy);
                }
            }
        }

        string _ScenarioId = string.Empty;
        public string ScenarioId
        {
            get
            {
                return _ScenarioId;
            }
            set
            {
                if (value != _ScenarioId)
                {
                    _ScenarioId = value;
                    this.OnPropertyChanged(b => b.ScenarioId);
                    // The blob container is named after the scenario ID, so downloads read from
                    // that scenario's container.
                    fileStorage.ContainerName = value;
                    OptInFileDownloaded = OptOutFileDownloaded = false;
                    GetTitle();
                    // The continuation runs only when loading fails, and shows the inner
                    // exception's message in the status bar. Successful loads have no
                    // continuation.
                    LoadData().ContinueWith(t => StatusBarManager.Current.StatusMessage = $"Failed to load optimizer details: {t.Exception.InnerException.Message}", TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        private void GetTitle()
        {
            Title = "Optimizer Details - " + ViewModelLocator.MainViewModel.GetScenarioName(ScenarioId);
        }

        string _Title = "Optimizer Details - ";
        public string Title
        {
            get { return _Title; }
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    this.OnPropertyChanged(b => b.Title);
                }
            }
        }

        /// <summary>
        /// IsBusy is cleared in finally, so it is reset even when a table query throws.
        /// </summary>
        private async Task LoadData()
        {
            IsBusy = true;
            try
            {
                await Task.Run(() =>
                {
                    LoadFromCloudTable("OptIn", OptResultTypes.In, OptInData);
                    LoadFromCloudTable("OptOut", OptResultTypes.Out, OptOutData);
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the target's contents with every file-status row matching this scenario and the
        /// given task name, reading all result pages. Each row becomes an OptResult tagged with
        /// resultType. Notifications resume in finally, so the list is not left suspended after an
        /// error.
        /// </summary>
        internal void LoadFromCloudTable(string RelatedTask, OptResultTypes resultType, SmartCollection<OptResult> target)
        {
            target.SuspendCollectionChangeNotification();
            try
            {
                target.Clear();

                foreach (var page in fileStatusTable.Query(f => f.ScenarioID == ScenarioId && f.RelatedTask == RelatedTask).AsPages())
                {
                    foreach (var file in page.Values)
                    {
                        OptResult result = new OptResult(this);
                        result.ResultType = resultType;
                        OptResultsExtension.ParseFromFileStatus(result, file);
                        target.Add(result);
                    }
                }
            }
            finally
            {
                target.ResumeCollectionChangeNotification(true);
            }
        }

        /// <summary>
        /// The file path is built from the scenario and the result type. For scenario "S1" and
        /// table "Cost" it is Data\S1\OptIn\Cost.txt, inside the folder DownloadAndUnzip extracts
        /// to. The window is created before the background work and shown after it.
        /// </summary>
        public async Task LoadDetailView(OptResult record)
        {

            string path = string.Empty;
            DetailView view = new DetailView(ScenarioId);
            await Task.Run(() =>
            {
                FetchFiles(record.ResultType);
                if (record.ResultType == OptResultTypes.In)
                {
                    path = Path.Combine("Data", ScenarioId, "OptIn", record.TableName + ".txt");
                }
                else
                {
                    path = Path.Combine("Data", ScenarioId, "OptOut", record.TableName + ".txt");
                }
            });

            view.FieldHeaderOverride = record.FieldHeader;
            view.Show();
            view.LoadFromLocalFile(path);
        }

        /// <summary>
        /// The download is skipped once it has succeeded. A failed attempt leaves the flag false,
        /// so the next call tries again.
        /// </summary>
        public void FetchFiles(OptResultTypes type)
        {
            if (type == OptResultTypes.In)
            {
                if (!OptInFileDownloaded) OptInFileDownloaded = DownloadAndUnzip(@"OptIn\OptInFiles.zip");
            }
            else
            {
                if (!OptOutFileDownloaded) OptOutFileDownloaded = DownloadAndUnzip(@"OptOut\OptOutFiles.zip");
            }
        }

        /// <summary>
        /// For "OptIn\OptInFiles.zip" and scenario "S1", the zip is saved to Data\S1\OptInFiles.zip
        /// and extracted to Data\S1\OptIn. Both paths are relative to the working directory.
        /// </summary>
        private bool DownloadAndUnzip(string filename)
        {
            try
            {
                string dlFolderName = Path.GetDirectoryName(filename);
                string dlFileLoc = Path.Combine("Data", ScenarioId, Path.GetFileName(filename));
                string dlFolderLoc = Path.Combine("Data", ScenarioId, dlFolderName);
                // The old extraction folder is removed first, because ExtractToDirectory throws
                // when a file it would write already exists.
                if (Directory.Exists(dlFolderLoc)) Directory.Delete(dlFolderLoc, true);
                fileStorage.DownloadFile(filename, dlFileLoc, true);
                ZipFile.ExtractToDirectory(dlFileLoc, dlFolderLoc);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
