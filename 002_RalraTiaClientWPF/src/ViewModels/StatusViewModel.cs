/*
 * Collects every StatusUpdateMessage sent through the weak messenger into StatusHistory, and
 * copies only optimizer status into StatusSubject and StatusMsg.
 */
using CommunityToolkit.Mvvm.Messaging;
using RalraTia.Model;

namespace RalraTia.Client.WPF.ViewModels
{
    public class StatusViewModel : ViewModelBase
    {
        private string _StatusSubject = string.Empty;
        private string _StatusMsg = string.Empty;
        #region Constructors

        public StatusViewModel()
        {
            WeakReferenceMessenger.Default.Register<StatusUpdateMessage>(this, (r, m) =>
            {
                this.ProcessStatusUpdate(m);
            });
        }

        private void ProcessStatusUpdate(StatusUpdateMessage m)
        {
            StatusHistory.Add(m);
            // Only the subject "opt", in any letter case, updates the displayed status: "OPT" sets
            // StatusSubject to "OPT" and StatusMsg to the status as text. Other subjects,
            // including null or empty ones, go only into the history.
            if (!string.IsNullOrEmpty(m.Subject) && m.Subject.ToLower() == "opt")
            {
                StatusSubject = m.Subject;
                StatusMsg = m.Status.ToString();
            }
        }

        #endregion



        /// <summary>
        /// Messages are appended in arrival order, and nothing in this class removes them.
        /// </summary>
        public SmartCollection<StatusUpdateMessage> StatusHistory { get; private set; } = new SmartCollection<StatusUpdateMessage>();

        public string StatusSubject
        {
            get { return _StatusSubject; }
            set
            {
                if (value != _StatusSubject)
                {
                    _StatusSubject = value;
                    this.OnPropertyChanged(b => b.StatusSubject);
                }
            }
        }
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (value != _StatusMsg)
                {
                    _StatusMsg = value;
                    this.OnPropertyChanged(t => t.StatusMsg);
                }
            }
        }
    }
}
