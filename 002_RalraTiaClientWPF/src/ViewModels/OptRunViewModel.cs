/*
 * Shows the live progress of one optimisation run in a WPF view. The view model subscribes to
 * Moderator.Current's single and grouped status-detail events and keeps only details whose
 * ScenarioID matches its own. Each detail is routed by its update type into message text, status,
 * statistics, memory figures and four time-series chart collections. Grouped details are checked
 * against an expected sequence number and processed with chart notifications suspended, then
 * resumed on the UI dispatcher, while a one-second timer advances the current and elapsed time.
 * The stop command sends a "Stop" request to the host named by incoming details, StopListening
 * detaches the handlers and timer, and design mode fills everything with random sample data
 * instead.
 */
namespace RalraTia.Client.WPF.ViewModels
{
    using CommunityToolkit.Mvvm.Input;
    using Microsoft.Extensions.Logging;
    using RalraTia.Client.WPF.Models;
    using RalraTia.Core;
    using RalraTia.Core.Azure;
    using RalraTia.Logging;
    using RalraTia.Model;
    using RalraTia.Model.Enums;
    using System;
    using System.Threading.Tasks;
    using System.Timers;

    /// <summary>
    /// Each setter in this class returns early when the value is unchanged, so repeated values
    /// raise no PropertyChanged event, and formatted string properties are re-announced from the
    /// setters of the values they display.
    /// </summary>
    public class OptRunViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as the title until ScenarioID is set, after which the scenario name is appended to
        /// it.
        /// </summary>
        private const string TITLE_PREFIX = "Optimizer Details - ";
        /// <summary>
        /// Initial stop button label, and the label restored when a stop request cannot be sent
        /// because the host is unknown.
        /// </summary>
        private const string STOP_OPT_DEFAULT_MESSAGE = "Stop Optimization";

        #region variables

        /// <summary>
        /// Configured and started only outside design mode; with no SynchronizingObject set,
        /// System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        System.Timers.Timer myTimer = new();

        /// <summary>
        /// Set to true only when the constructor attaches the event handlers, so StopListening does
        /// nothing for a design-mode instance.
        /// </summary>
        private bool IsListening;

        /// <summary>
        /// Backing value returned by AllowCMDStopOptimization, so it decides whether the stop
        /// command can run.
        /// </summary>
        private bool enableStopButton = true;

        /// <summary>
        /// Left null until the StopQueue getter first builds it.
        /// </summary>
        private ServiceBusMessenger stopQueue;
        private ILogger _logger;

        private string _Title = TITLE_PREFIX;
        private string _ScenarioID = string.Empty;
        private int _MessagesProcessed;
        private bool _ShowOptGraph = true;
        private bool _ShowMemoryGraph = true;
        private bool _ShowMessages = true;
        private string _Status = "Design";
        private double _Objective;

        private string _Host = string.Empty;

        private DateTime _StartTimeValue = DateTime.Now;
        private DateTime _CurrentTimeValue = DateTime.Now;

        private long _PeakMemoryUsageValue;
        private long _CurrentMemoryUsageValue;
        private long _TotalMemoryValue;
        private long _AvailableMemoryValue;


        /// <summary>
        /// A value of -1 keeps NodeInfo empty until a Node statistic arrives; any value from 0 up
        /// shows it.
        /// </summary>
        private long _NodeValue = -1;
        private long _NodeDepth;
        private double _BestBoundValue;

        /// <summary>
        /// Log text built newest-first by AddMessage.
        /// </summary>
        private string _Messages = string.Empty;

        private string _StopOptButtonLabel = STOP_OPT_DEFAULT_MESSAGE;
        private string _ServerStatusMsg = string.Empty;
        /// <summary>
        /// Sequence number the next grouped message should carry. It starts at 1 and is reset to
        /// one past each received group's Sequence, so a gap is reported only once.
        /// </summary>
        private int expectedSequenceNum = 1;      

        /// <summary>
        /// The memory series holds values divided by 1,000,000; the other three hold raw LP, ME and
        /// BB values. Every point is stamped with the time it was processed, not a time carried by
        /// the message.
        /// </summary>
        private SmartCollection<ChartDateTimeDataPoint> _MemoryChartData = new();
        private SmartCollection<ChartDateTimeDataPoint> _ObjectiveChartData = new();
        private SmartCollection<ChartDateTimeDataPoint> _ObjectiveMXChartData = new();
        private SmartCollection<ChartDateTimeDataPoint> _BestBoundChartData = new();

        /// <summary>
        /// Stays null until CMDStopOptimization is first read, which is why EnableStopButton checks
        /// it before notifying.
        /// </summary>
        private AsyncRelayCommand _CMDStopOptimization;


        #endregion

        #region constructor

        /// <summary>
        /// Outside design mode this attaches the status handlers and starts the clock. In design
        /// mode it only fills sample charts, statistics and messages, so the designer never touches
        /// Moderator.Current.
        /// </summary>
        public OptRunViewModel()
        {
            if (IsInDesignMode == false)
            {


                // These subscriptions keep this instance reachable from Moderator.Current until
                // StopListening removes them.
                Moderator.Current.OptStatusDetailMessage += Current_OptStatusDetailMessage;
                Moderator.Current.OptStatusDetailGroupMessage += Current_OptStatusDetailGroupMessage;

                myTimer.Interval = 1000;
                myTimer.Elapsed += new ElapsedEventHandler(myTimer_Elapsed);
                myTimer.Start();
                IsListening = true;

                Status = "Ready";
                Objective = 0;

                ShowMemoryGraph = true;
                ShowOptGraph = true;

            }
            else
            {
                // Sample data is four points per series, one minute apart, with random values
                // below 1,000,000, so the memory chart shows them scaled to below 1.
                var rnd = new Random();

                UpdateMemoryGraph("CURRENT", DateTime.Now, rnd.NextDouble() * 1000000);
                UpdateMemoryGraph("CURRENT", DateTime.Now.AddMinutes(1), rnd.NextDouble() * 1000000);
                UpdateMemoryGraph("CURRENT", DateTime.Now.AddMinutes(2), rnd.NextDouble() * 1000000);
                UpdateMemoryGraph("CURRENT", DateTime.Now.AddMinutes(3), rnd.NextDouble() * 1000000);

                UpdateObjectiveGraph("LP", DateTime.Now, rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("LP", DateTime.Now.AddMinutes(1), rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("LP", DateTime.Now.AddMinutes(2), rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("LP", DateTime.Now.AddMinutes(3), rnd.NextDouble() * 1000000);

                UpdateObjectiveGraph("BB", DateTime.Now, rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("BB", DateTime.Now.AddMinutes(1), rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("BB", DateTime.Now.AddMinutes(2), rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("BB", DateTime.Now.AddMinutes(3), rnd.NextDouble() * 1000000);


                UpdateObjectiveGraph("ME", DateTime.Now, rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("ME", DateTime.Now.AddMinutes(1), rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("ME", DateTime.Now.AddMinutes(2), rnd.NextDouble() * 1000000);
                UpdateObjectiveGraph("ME", DateTime.Now.AddMinutes(3), rnd.NextDouble() * 1000000);

                ServerStatusMsg = "Server status Message";

                // These values make NodeInfo read "Node: 1, NodeDepth: 10" and BestBound read
                // "Best Bound 230" in the designer.
                NodeValue = 1;
                NodeDepth = 10;
                BestBoundValue = 230;
              

                // Because AddMessage prepends, the designer shows "Second Message" above "First
                // Message".
                AddMessage("First Message");
                AddMessage("Second Message");


            }
        }

        /// <summary>
        /// Detaches both status handlers and stops the clock, so no further details or time updates
        /// reach this instance. It also disables the stop button.
        /// </summary>
        public void StopListening()
        {
            if (IsListening == true)
            {

                Moderator.Current.OptStatusDetailMessage -= Current_OptStatusDetailMessage;
                Moderator.Current.OptStatusDetailGroupMessage -= Current_OptStatusDetailGroupMessage;
                myTimer.Stop();
                // Going through the property raises NotifyCanExecuteChanged, so a bound stop
                // button greys out once listening ends.
                EnableStopButton = false;
            }
        }

        /// <summary>
        /// Setting this makes the command re-query AllowCMDStopOptimization. A change made before
        /// the command exists only updates the field, and the command reads it when first created.
        /// </summary>
        public bool EnableStopButton
        {
            get { return enableStopButton; }
            set
            {
                if (value == enableStopButton) return;
                enableStopButton = value;

                if (null != _CMDStopOptimization)
                    _CMDStopOptimization.NotifyCanExecuteChanged();

            }

        }

        #endregion

        #region Subscription Management Events

        /// <summary>
        /// Handles a batch of details for one scenario. It checks ordering, records the reporting
        /// host, and processes every detail in order while chart notifications are held back.
        /// </summary>
        private void Current_OptStatusDetailGroupMessage(object sender, OptStatusDetailGroup e)
        {
            // Details for other scenarios are ignored, without touching the sequence counter.
            if (e.ScenarioID != ScenarioID) return;


            // A gap is only logged, never rejected or replayed. For example, with expected 1 and
            // Sequence 3 arriving, one line is logged and the expected value becomes 4, so
            // Sequence 4 next passes silently. A repeated or lower Sequence is also logged, then
            // lowers the expectation.
            if (e.Sequence != expectedSequenceNum)
            {
                Logger.LogInformation(String.Format("Possible missing opt detail message Expected sequence {0} actual sequence {1} ", expectedSequenceNum, e.Sequence));
            }

            expectedSequenceNum = e.Sequence + 1;
            Host = e.Host;


            // Suspended before the loop so that points added by ProcessOptStatusDetail are held
            // until the resume below.
            this.MemoryChartData.SuspendCollectionChangeNotification();
            this.ObjectiveChartData.SuspendCollectionChangeNotification();
            this.BestBoundChartData.SuspendCollectionChangeNotification();
            this.ObjectiveMXChartData.SuspendCollectionChangeNotification();

            foreach (var OptStatusDetail in e.Messages)
            {
                ProcessOptStatusDetail(OptStatusDetail);

            }

            // Dispatcher.Invoke runs the resume calls synchronously on the WPF UI thread,
            // whichever thread raised the event. Passing true to each resume is what releases the
            // held changes to bound charts.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.MemoryChartData.ResumeCollectionChangeNotification(true);
                this.ObjectiveChartData.ResumeCollectionChangeNotification(true);
                this.BestBoundChartData.ResumeCollectionChangeNotification(true);
                this.ObjectiveMXChartData.ResumeCollectionChangeNotification(true);
            });


        }

        /// <summary>
        /// Single-detail path: the same scenario filter and processing as a group, but with no
        /// sequence check and no suspension of chart notifications.
        /// </summary>
        private void Current_OptStatusDetailMessage(object sender, OptStatusDetail e)
        {
            if (e.ScenarioID != ScenarioID) return;

            Host = e.Host;
            ProcessOptStatusDetail(e);
        }

        /// <summary>
        /// Routes one detail by UpdateType. Any exception inside, including one from a chart update
        /// or from a null message reaching AddMessage's Trim, is logged here and not rethrown, so a
        /// bad detail in a group does not stop the rest.
        /// </summary>
        private void ProcessOptStatusDetail(OptStatusDetail e)
        {
            try
            {
                switch (e.UpdateType)
                {
                    case OptStatusDetailType.Message:
                        AddMessage(e.Message);
                        break;
                    // Objective and bound details share one path; which of the three series
                    // receives the point is chosen by ObjectiveType, not by UpdateType.
                    case OptStatusDetailType.Objective:
                    case OptStatusDetailType.Bound:
                        UpdateObjectiveGraph(e.ObjectiveType, DateTime.Now, e.Value);
                        break;
                    case OptStatusDetailType.Memory:
                        UpdateMemoryGraph(e.MemType, DateTime.Now, e.Value);
                        break;
                    // The Message text itself becomes the status string.
                    case OptStatusDetailType.Status:
                        Status = e.Message;
                        break;
                    // Statistic names are carried in ObjectiveType; see UpdateStatistic for the
                    // names handled.
                    case OptStatusDetailType.Statistic:
                        UpdateStatistic(e.ObjectiveType, e.Value);
                        break;


                }

                // Counts every detail whose handling did not throw, including ones with an update
                // type not matched above; a detail that threw is not counted.
                MessagesProcessed++;

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error processing Opt Status detail");
            }

        }






        #endregion

        #region private methods

        /// <summary>
        /// Each tick refreshes CurrentTimeValue, whose setter re-announces CurrentTime and Elapsed,
        /// so the elapsed display advances once a second.
        /// </summary>
        void myTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CurrentTimeValue = DateTime.Now;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Created on first use with the runtime type name as its category, then reused.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                if (_logger == null) _logger = MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString());
                return _logger;
            }
        }



        /// <summary>
        /// Built on first use from Config.Current, the shared logger and the command topic, then
        /// reused for every stop request.
        /// </summary>
        public ServiceBusMessenger StopQueue
        {
            get
            {
                stopQueue ??= new ServiceBusMessenger(Config.Current, Logger, Topics.CommandTopic);
                return stopQueue;
            }
        }



        public string Title
        {
            get => _Title;
            set
            {
                if (value == _Title) return;
                _Title = value;
                this.OnPropertyChanged(w => w.Title);
            }
        }


        /// <summary>
        /// Setting a new ID also looks up the scenario's name through the main view model and
        /// rebuilds Title from it.
        /// </summary>
        public string ScenarioID
        {
            get => _ScenarioID;
            set
            {
                if (value == _ScenarioID) return;
                _ScenarioID = value;
                this.OnPropertyChanged(w => w.ScenarioID);
                var scenarioName = ViewModelLocator.MainViewModel.GetScenarioName(_ScenarioID);
                Title = TITLE_PREFIX + " " + scenarioName;
            }
        }

        public int MessagesProcessed
        {
            get => _MessagesProcessed;
            set
            {
                if (value == _MessagesProcessed) return;
                _MessagesProcessed = value;
                this.OnPropertyChanged(w => w.MessagesProcessed);
            }
        }

        public bool ShowOptGraph
        {
            get => _ShowOptGraph;
            set
            {
                if (value == _ShowOptGraph) return;
                _ShowOptGraph = value;
                this.OnPropertyChanged(w => w.ShowOptGraph);
            }
        }

        public bool ShowMemoryGraph
        {
            get => _ShowMemoryGraph;
            set
            {
                if (value == _ShowMemoryGraph) return;
                _ShowMemoryGraph = value;
                this.OnPropertyChanged(w => w.ShowMemoryGraph);
            }
        }

        public bool ShowMessages
        {
            get => _ShowMessages;
            set
            {
                if (value == _ShowMessages) return;
                _ShowMessages = value;
                this.OnPropertyChanged(w => w.ShowMessages);
            }
        }

        public double Objective
        {
            get => _Objective;
            set
            {
                if (value == _Objective) return;
                _Objective = value;
                this.OnPropertyChanged(w => w.Objective);
            }
        }

        public string Status
        {
            get => _Status;
            set
            {
                if (value == _Status) return;
                _Status = value;
                this.OnPropertyChanged(w => w.Status);
            }
        }

        public string Host
        {
            get => _Host;
            set
            {
                if (value == _Host) return;
                _Host = value;
                this.OnPropertyChanged(w => w.Host);
            }
        }

        /// <summary>
        /// Formatted as day, abbreviated month name, four-digit year and 24-hour time.
        /// </summary>
        public string StartTime
        {
            get => StartTimeValue.ToString("dd-MMM-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Private; changing it re-announces StartTime and Elapsed as well, since both are computed
        /// from it.
        /// </summary>
        private DateTime StartTimeValue
        {
            get => _StartTimeValue;
            set
            {
                if (value == _StartTimeValue) return;
                _StartTimeValue = value;
                this.OnPropertyChanged(w => w.StartTimeValue);
                this.OnPropertyChanged(w => w.Elapsed);
                this.OnPropertyChanged(w => w.StartTime);
            }
        }


        public string CurrentTime
        {
            get => CurrentTimeValue.ToString("dd-MMM-yyyy HH:mm:ss");
        }

        private DateTime CurrentTimeValue
        {
            get => _CurrentTimeValue;
            set
            {
                if (value == _CurrentTimeValue) return;
                _CurrentTimeValue = value;
                this.OnPropertyChanged(w => w.CurrentTime);
                this.OnPropertyChanged(w => w.CurrentTimeValue);
                this.OnPropertyChanged(w => w.Elapsed);
            }
        }

        /// <summary>
        /// TimeSpan default formatting. For example, a start at 10:00:00 and a current time of
        /// 10:05:12.5 give "00:05:12.5000000"; runs over a day gain a leading day count.
        /// </summary>
        public string Elapsed
        {
            get => (CurrentTimeValue - StartTimeValue).ToString();
        }

        /// <summary>
        /// Thousands-separated, for example 2500000000 becomes "2,500,000,000".
        /// </summary>
        public string PeakMemoryUsage
        {
            get => PeakMemoryUsageValue.ToString("#,##0");
        }

        private long PeakMemoryUsageValue
        {
            get => _PeakMemoryUsageValue;
            set
            {
                if (value == _PeakMemoryUsageValue) return;
                _PeakMemoryUsageValue = value;
                this.OnPropertyChanged(w => w.PeakMemoryUsageValue);
                this.OnPropertyChanged(w => w.PeakMemoryUsage);
            }
        }

        /// <summary>
        /// Shows "Detecting" while the value is 0, which is its value before the first CURRENT
        /// memory detail arrives.
        /// </summary>
        public string CurrentMemoryUsage
        {
            get
            {
                if (CurrentMemoryUsageValue == 0) return "Detecting";
                return CurrentMemoryUsageValue.ToString("#,##0");
            }
        }

        /// <summary>
        /// Changing the current usage also updates the peak to the larger of the two. For example,
        /// readings of 500 and then 300 leave the peak at 500; the peak is never lowered here.
        /// </summary>
        private long CurrentMemoryUsageValue
        {
            get => _CurrentMemoryUsageValue;
            set
            {
                if (value == _CurrentMemoryUsageValue) return;
                _CurrentMemoryUsageValue = value;
                this.OnPropertyChanged(w => w.CurrentMemoryUsageValue);
                this.OnPropertyChanged(w => w.CurrentMemoryUsage);

                // update the peak memory
                PeakMemoryUsageValue = Math.Max(_PeakMemoryUsageValue, _CurrentMemoryUsageValue);
            }
        }

        public string TotalMemory
        {
            get
            {
                if (TotalMemoryValue == 0) return "Detecting";
                return TotalMemoryValue.ToString("#,##0");
            }
        }

        private long TotalMemoryValue
        {
            get => _TotalMemoryValue;
            set
            {
                if (_TotalMemoryValue == value) return;
                _TotalMemoryValue = value;
                this.OnPropertyChanged(t => t.TotalMemory);
                this.OnPropertyChanged(t => t.TotalMemoryValue);
            }
        }

        public string AvailableMemory
        {
            get
            {
                if (AvailableMemoryValue == 0) return "Detecting";
                return AvailableMemoryValue.ToString("#,##0");
            }
        }

        public long AvailableMemoryValue
        {
            get => _AvailableMemoryValue;
            set
            {
                if (_AvailableMemoryValue == value) return;
                _AvailableMemoryValue = value;
                this.OnPropertyChanged(t => t.AvailableMemory);
                this.OnPropertyChanged(t => t.AvailableMemoryValue);
            }
        }


        /// <summary>
        /// Empty when the bound is 0 or negative, so a bound of exactly 0 is not shown.
        /// </summary>
        public string BestBound
        {
            get
            {
                if (BestBoundValue > 0)
                    return $"Best Bound {BestBoundValue}";
                else
                    return string.Empty;
            }
        }



        /// <summary>
        /// Shown once NodeValue is 0 or more; NodeDepth changes re-announce this text too.
        /// </summary>
        public string NodeInfo
        {
            get
            {
                if (NodeValue > -1)
                    return $"Node: {NodeValue}, NodeDepth: {NodeDepth}";
                else
                    return string.Empty;
            }
        }

        public long NodeValue
        {
            get => _NodeValue;
            set
            {
                if (value == _NodeValue) return;
                _NodeValue = value;
                this.OnPropertyChanged(w => w.NodeValue);
                this.OnPropertyChanged(w => w.NodeInfo);
            }
        }

        public long NodeDepth
        {
            get => _NodeDepth;
            set
            {
                if (value == _NodeDepth) return;
                _NodeDepth = value;
                this.OnPropertyChanged(w => w.NodeDepth);
                this.OnPropertyChanged(w => w.NodeInfo);
            }
        }

        public double BestBoundValue
        {
            get => _BestBoundValue;
            set
            {
                if (value == _BestBoundValue) return;
                _BestBoundValue = value;
                this.OnPropertyChanged(w => w.BestBoundValue);
                this.OnPropertyChanged(w => w.BestBound);
            }
        }

        public string Messages
        {
            get => _Messages;
            set
            {
                if (value == _Messages) return;
                _Messages = value;
                this.OnPropertyChanged(w => w.Messages);
            }
        }

        public string StopOptButtonLabel
        {
            get => _StopOptButtonLabel;
            set
            {
                if (value == _StopOptButtonLabel) return;
                _StopOptButtonLabel = value;
                this.OnPropertyChanged(w => w.StopOptButtonLabel);
            }
        }

        public string ServerStatusMsg
        {
            get => _ServerStatusMsg;
            set
            {
                if (value == _ServerStatusMsg) return;
                _ServerStatusMsg = value;
                this.OnPropertyChanged(w => w.ServerStatusMsg);
            }
        }

        public SmartCollection<ChartDateTimeDataPoint> MemoryChartData
        {
            get => _MemoryChartData;
            set
            {
                if (value == _MemoryChartData) return;
                _MemoryChartData = value;
                this.OnPropertyChanged(w => w.MemoryChartData);
            }
        }

        public SmartCollection<ChartDateTimeDataPoint> ObjectiveChartData
        {
            get => _ObjectiveChartData;
            set
            {
                if (value == _ObjectiveChartData) return;
                _ObjectiveChartData = value;
                this.OnPropertyChanged(w => w.ObjectiveChartData);
            }
        }

        public SmartCollection<ChartDateTimeDataPoint> ObjectiveMXChartData
        {
            get => _ObjectiveMXChartData;
            set
            {
                if (value == _ObjectiveMXChartData) return;
                _ObjectiveMXChartData = value;
                this.OnPropertyChanged(w => w.ObjectiveMXChartData);
            }
        }

        public SmartCollection<ChartDateTimeDataPoint> BestBoundChartData
        {
            get => _BestBoundChartData;
            set
            {
                if (value == _BestBoundChartData) return;
                _BestBoundChartData = value;
                this.OnPropertyChanged(w => w.BestBoundChartData);
            }
        }

        #endregion
      

        #region Private Methods

        /// <summary>
        /// Only "CURRENT" (exact, case-sensitive) is charted; "Total" and "Available" only update
        /// their display values, and any other memType is ignored. Convert.ToInt64 rounds to the
        /// nearest whole number, with halves going to the even neighbour.
        /// </summary>
        private void UpdateMemoryGraph(string memType, DateTime timestamp, double amount)
        {

            try
            {

                switch (memType)
                {
                    case "CURRENT":
                        CurrentMemoryUsageValue = Convert.ToInt64(amount);

                        // Charted in millions. For example, 2,500,000,000 is stored as 2500000000
                        // but plotted as 2500.
                        MemoryChartData.Add(new ChartDateTimeDataPoint(timestamp, amount / 1000000));
                        break;

                    case "Total":
                        TotalMemoryValue = Convert.ToInt64(amount);
                        break;
                    case "Available":
                        AvailableMemoryValue = Convert.ToInt64(amount);
                        break;

                }
            }
            catch (Exception ex)
            { 
                // Failures are logged with the inputs and swallowed, so a bad memory value never
                // reaches ProcessOptStatusDetail's handler.
                Logger.LogError($"Failed to graph {memType} {timestamp} {amount} because {ex.Message}");
            }
        }

        /// <summary>
        /// Chooses the series by exact objectiveType; unrecognised types add no point and raise no
        /// error.
        /// </summary>
        private void UpdateObjectiveGraph(string objectiveType, DateTime timestamp, double value)
        {
            try
            {
                switch (objectiveType)
                {
                    case "LP":
                        ObjectiveChartData.Add(new ChartDateTimeDataPoint(timestamp, value));
                        break;
                    case "ME":
                        ObjectiveMXChartData.Add(new ChartDateTimeDataPoint(timestamp, value));
                        break;
                    // A BB point is charted and also becomes the displayed best bound, so the last
                    // BB value wins.
                    case "BB":
                        BestBoundChartData.Add(new ChartDateTimeDataPoint(timestamp, value));
                        BestBoundValue = value;
                        break;

                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"Failed to graph {objectiveType} {timestamp} {value} because {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike UpdateObjectiveGraph, this only sets display values and adds no chart point;
        /// unknown names are ignored. Node values are rounded to the nearest whole number, with
        /// halves going to even, so 10.5 becomes 10 and 11.5 becomes 12.
        /// </summary>
        private void UpdateStatistic(string Name, double Value)
        {
            switch (Name)
            {
                case "BB":
                    BestBoundValue = Value;
                    break;

                case "Node":
                    NodeValue = Convert.ToInt64(Value);
                    break;

                case "NodeDepth":
                    NodeDepth = Convert.ToInt64(Value);
                    break;

                case "Objective":
                    Objective = Value;
                    break;

            }
        }

        /// <summary>
        /// Prepends the trimmed message and a newline, so the newest message is first. For example,
        /// "A" then "B" gives "B", newline, "A", newline.
        /// </summary>
        private void AddMessage(string message)
        {
            this.Messages = message.Trim() + Environment.NewLine + this.Messages;
        }
        #endregion

        #region Commands

        /// <summary>
        /// Created on first read and bound to AllowCMDStopOptimization, which simply returns
        /// EnableStopButton.
        /// </summary>
        public AsyncRelayCommand CMDStopOptimization => _CMDStopOptimization ??= new AsyncRelayCommand(OnCMDStopOptimization, AllowCMDStopOptimization);

        /// <summary>
        /// A stop needs a known target host, which is set only by the first matching status detail.
        /// Until then, pressing stop adds an explanatory message and leaves the button usable.
        /// </summary>
        private async Task OnCMDStopOptimization()
        {
            if (string.IsNullOrEmpty(Host) == false)
            {
                // The button is disabled and relabelled before the await, so it cannot be pressed
                // again while the send is in flight. Nothing in this method re-enables it after a
                // successful send.
                EnableStopButton = false;
                StopOptButtonLabel = "Stopping Optimizer";

                // The request names this machine as sender and the host from the latest detail as
                // target, and carries the scenario and the configured user ID. A failed send
                // surfaces through the command, since nothing here catches it.
                await StopQueue.SendMessage(new CommandRequest
                {
                    Command = "Stop",
                    Host = Environment.MachineName,
                    TargetHost = Host,
                    ProcessName = "ProfitExpress.Azure.OptManager.Azure_Listener",
                    ScenarioID = ScenarioID,
                    UserID = Config.Current.UserID
                });
            }
            else
            {

                // Restores the enabled state and default label in case an earlier press changed
                // them.
                AddMessage("Could not send stop request.   Opt Host is unknown, try again later.");
                EnableStopButton = true;
                StopOptButtonLabel = STOP_OPT_DEFAULT_MESSAGE;
            }
           
        }

        public bool AllowCMDStopOptimization()
        {
            return EnableStopButton;
        }

        #endregion


    }
}
