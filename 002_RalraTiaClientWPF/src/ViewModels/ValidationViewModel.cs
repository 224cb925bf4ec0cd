/*
 * Loads a scenario's validation output into three collections: Critical, Warning and Information.
 * Setting ScenarioID points blob storage at that scenario's container, refreshes the title and
 * starts LoadAllData. LoadAllData lists the "ValOut" files and hands each one to ProcessInput.
 * ProcessInput maps the three known file names to a collection and a level, ignores any other
 * file, and parses each data line into a ValidationResult on a background task. IsBusy and
 * BusyMessage drive the busy indicator.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RalraTia.Client.WPF.ViewModels
{
    public class ValidationViewModel : ViewModelBase
    {

        private BlobStorage blobStorage = new BlobStorage(Config.Current);
        public SmartCollection<ValidationResult> Critical { get; private set; } = new SmartCollection<ValidationResult>();
        public SmartCollection<ValidationResult> Warning { get; private set; } = new SmartCollection<ValidationResult>();
        public SmartCollection<ValidationResult> Information { get; private set; } = new SmartCollection<ValidationResult>();

        private const string DEFAULT_BUSY_MESSAGE = "Please wait...";

        #region Instance Variables
        string _ScenarioID = string.Empty;
        string _Title = string.Empty;
        private bool _IsBusy;
        string _BusyMessage = DEFAULT_BUSY_MESSAGE;
        private ValidationResult _SelectedCritical;
        private ValidationResult _SelectedWarning;
        private ValidationResult _SelectedInformation;
        #endregion

        public ValidationViewModel()
        {
        }

        public string ScenarioID
        {
            get => _ScenarioID;
            set
            {
                if (value != _ScenarioID)
                {
                    _ScenarioID = value;
                    // The container is set before LoadAllData runs below, so files are read from
                    // the new scenario.
                    blobStorage.ContainerName = _ScenarioID;
                    this.OnPropertyChanged(b => b.ScenarioID);
                    GetTitle();
                    // Not awaited, so the setter returns while loading continues.
                    LoadAllData();
                }
            }
        }
        public string Title { get => _Title; set { if (value != _Title) { _Title = value; this.OnPropertyChanged(b => b.Title); } } }

        /// <summary>
        /// Loads critical, warning, and information data into UI
        /// </summary>
        public async Task LoadAllData()
        {
            // In the designer no blob access happens.
            if (IsInDesignMode)
                return;

            IsBusy = true;
            try
            {
                // ProcessInput compares names in lower case including the "valout/" prefix, so
                // only validation1.csv, validation2.csv and validation3.csv under that folder are
                // loaded.
                var list = blobStorage.GetFileNames("ValOut");
                foreach (var file in list)
                {
                    // Files load one after another. ProcessInput also sets IsBusy to false at the
                    // end of each file.
                    await ProcessInput(file);
                }
            }
            catch (Exception ex)
            {
                StatusBarManager.Current.StatusMessage = $"Failed to load validation results: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        public bool IsBusy { get => _IsBusy; set { if (value != _IsBusy) { _IsBusy = value; this.OnPropertyChanged(b => b.IsBusy); } } }

        public string BusyMessage { get => _BusyMessage; set { if (value != _BusyMessage) { _BusyMessage = value; this.OnPropertyChanged(b => b.BusyMessage); } } }

        public ValidationResult SelectedCritical { get => _SelectedCritical; set { if (value != _SelectedCritical) { _SelectedCritical = value; this.OnPropertyChanged(b => b.SelectedCritical); } } }

        public ValidationResult SelectedWarning { get => _SelectedWarning; set { if (value != _SelectedWarning) { _SelectedWarning = value; this.OnPropertyChanged(b => b.SelectedWarning); } } }

        public ValidationResult SelectedInformation { get => _SelectedInformation; set { if (value != _SelectedInformation) { _SelectedInformation = value; this.OnPropertyChanged(b => b.SelectedInformation); } } }

        /// <summary>
        /// Loads input into the specific view collection
        /// </summary>
        public async Task ProcessInput(string fileName)
        {

            if (string.IsNullOrEmpty(fileName)) return;
            // Nothing loads until a scenario is set.
            if (string.IsNullOrEmpty(ScenarioID)) return;
            SmartCollection<ValidationResult> target = null;

            string valLevel = string.Empty;


            // The comparison ignores case: 1 maps to Critical, 2 to Warning, 3 to Information.
            switch (fileName.ToLower()) {
                case "valout/validation1.csv":
                    target = Critical;
                    valLevel = "Critical";
                    BusyMessage = "Loading Critical";
                    break;

                case "valout/validation2.csv":
                    target = Warning;
                    valLevel = "Warning";
                    BusyMessage = "Loading Warning";
                    break;

                case "valout/validation3.csv":
                    target = Information;
                    valLevel = "Information";
                    BusyMessage = "Loading Information";
                    break;
            }


            // Unrecognised files return before the busy state or any collection is touched.
            if (target == null) return;

            IsBusy = true;
            // Clearing before suspending means a reload replaces the old rows instead of appending
            // to them.
            target.Clear();
            target.SuspendCollectionChangeNotification(); //stop collection from sending UI updates (faster for huge loads)
            await Task.Run(() =>
            {
                try
                {
                    bool header = true;
                    using (var file = blobStorage.GetFile(fileName))
                    {

                        while (!file.EndOfStream)
                        {
                            string line = file.ReadLine();

                            // The first line of each file is a header and is skipped.
                            if (header)
                            { header = false; continue; }

                            ValidationResult valResult = new ValidationResult(this);
                            // Each result carries its level and a back-reference to this view
                            // model.
                            valResult.ValLevel = valLevel;
                            valResult.ParseFromFile(line);

                            target.Add(valResult);
                        }
                    }
                }
                catch (Exception)
                {
                    // A read or parse failure only sets the status bar. Results added before the
                    // failure stay in the collection.
                    StatusBarManager.Current.StatusMessage = $"Failed to load {fileName}";
                }
            });
            // Always reached, because failures inside the task are caught there.
            target.ResumeCollectionChangeNotification(true); //activate UI updates from collection
            IsBusy = false;
            BusyMessage = DEFAULT_BUSY_MESSAGE;

        }

        private void GetTitle()
        {
            Title = "Validation Details - " + ViewModelLocator.MainViewModel.GetScenarioName(ScenarioID);
        }
    }
}
