using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalraTia.Core;
using RalraTia.Core.Azure;

namespace RalraTia.Client.WPF.ViewModels
{
    public class LaneGenViewModel : ViewModelBase
    {
        #region Constants
        const string DEFAULT_BUSY_MESSAGE = "Please wait...";
        #region Blob Storage

        /// <summary>
        /// The blob storage
        /// </summary>
        private BlobStorage blobStorage = new BlobStorage(Config.Current);

        #endregion Blob Storage

        #endregion constants

        /// <summary>
        /// Gets or sets the scenario.
        /// </summary>
        /// <value>
        /// The scenario.
        /// </value>
        private string _scenario;

        #region Direct 

        /// <summary>
        /// Gets or sets the collection of all "Direct" lanes.
        /// </summary>
        /// <value>
        /// The collection all direct.
        /// </value>
        public SmartCollection<LaneGenResult> DirectLanes { get; private set; } = new SmartCollection<LaneGenResult>();
        #endregion Direct

        #region Permutations 

        /// <summary>
        /// Gets or sets the lane dictionary.
        /// </summary>
        /// <value>
        /// The lane dictionary.
        /// </value>
        public SmartCollection<LaneGenResult> LaneDictionary { get; private set; } = new SmartCollection<LaneGenResult>();

        #endregion Permutations

        #region Results 

        /// <summary>
        /// Gets or sets the lane results.
        /// </summary>
        /// <value>
        /// The lane results.
        /// </value>
        public SmartCollection<LaneGenResult> ResultingLanes { get; private set; } = new SmartCollection<LaneGenResult>();

        #endregion Results

        /// <summary>
        /// Initializes a new instance of the <see cref="LaneGenViewModel"/> class.
        /// </summary>
        public LaneGenViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the Scenario Name.
        /// </summary>
        /// <value>
        /// The Scenario Name.
        /// </value>
        public string Scenario
        {
            get => _scenario;
            set
            {
                if (_scenario != value)
                {
                    _scenario = value;
                    blobStorage.ContainerName = _scenario;
                    Title = "Lane Generation Details - " + ViewModelLocator.MainViewModel.GetScenarioName(_scenario);
                    _ = LoadAllData();
                }
            }
        }
        /// <summary>
        /// Loads the all data.
        /// </summary>
        public async Task LoadAllData()
        {
            try
            {
                foreach (var i in blobStorage.GetFileNames("LaneGenOut"))
                {
                    await ProcessInput(i);
                }
            }
            catch (System.Exception ex)
            {
                StatusBarManager.Current.StatusMessage = $"Failed to load lane generation results: {ex.Message}";
            }
        }

        #region properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    this.OnPropertyChanged(b => b.IsBusy);
                }
            }
        }
        /// <summary>
        ///     The _ is busy
        /// </summary>
        private bool _IsBusy;
        /// <summary>
        /// Gets or sets the Busy Message
        /// </summary>
        public string BusyMessage
        {
            get => _BusyMessage;
            set
            {
                if (value != _BusyMessage)
                {
                    _BusyMessage = value;
                    this.OnPropertyChanged(b => b.BusyMessage);
                }
            }
        }
        /// <summary>
        ///     The busy message
        /// </summary>
        private string _BusyMessage = DEFAULT_BUSY_MESSAGE;

        /// <summary>
        ///     Gets or sets the ParseResults ViewModel Title.
        /// </summary>
        /// <value>
        ///     The Title.
        /// </value>
        public string Title
        {
            get => _Title;
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    this.OnPropertyChanged(b => b.Title);
                }
            }
        }

        private string _Title = string.Empty;
        #endregion properties

        #region Methods
        /// <summary>
        ///     Processes the fileName into Results.
        /// </summary>
        public async Task ProcessInput(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            if (string.IsNullOrEmpty(Scenario))
            {
                return;
            }

            SmartCollection<LaneGenResult> target = null;
            switch (fileName.ToLower())
            {
                case "lanegenout/lanegen1.csv":
                    target = DirectLanes;
                    BusyMessage = "Loading Direct Lanes";
                    break;
                case "lanegenout/lanegen2.csv":
                    target = LaneDictionary;
                    BusyMessage = "Loading Lane Dictionary";
                    break;
                case "lanegenout/lanegen3.csv":
                    target = ResultingLanes;
                    BusyMessage = "Loading Resulting Lanes";
                    break;
            }

            if (target == null)
            {
                return;
            }

            IsBusy = true;

            target.Clear();
            target.SuspendCollectionChangeNotification();
            try
            {
                await Task.Run(() =>
                {
                    var isHeader = true;
                    if (blobStorage.FileExists(fileName))
                    {
                        using (var io = blobStorage.GetFile(fileName))
                        {
                            while (!io.EndOfStream)
                            {
                                var line = io.ReadLine();
                                if (isHeader)
                                {
                                    isHeader = false;
                                }
                                else
                                {
                                    var llr = new LaneGenResult(this);
                                    llr.ParseFromLine(line);
                                    target.Add(llr);
                                }
                            }
                        }
                    }
                });
            }
            finally
            {
                target.ResumeCollectionChangeNotification(true);
                IsBusy = false;
                BusyMessage = DEFAULT_BUSY_MESSAGE;
            }
        }
        #endregion Methods
    }
}
