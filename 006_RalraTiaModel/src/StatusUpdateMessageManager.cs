/*
 * Holds one StatusUpdateMessage that callers edit through forwarding properties, and publishes it
 * through the StatusChanged event. Each setter assigns only when the value differs and then calls
 * OnChanged, which raises the event only while sending is resumed and SilentMode is off. Sending
 * starts suspended, so callers can set several fields first and then call ResumeSendingUpdates or
 * SendUpdate. SendUpdate publishes regardless of the suspend flag. Subscribers receive the same
 * message instance each time, with SentOn freshly stamped, and a lazily created static Current
 * provides a shared instance.
 */
using RalraTia.Model.Enums;
using System;

namespace RalraTia.Model
{
    public class StatusUpdateMessageManager
    {
        private static StatusUpdateMessageManager _current;

        public Boolean SilentMode { get; set; } = false;
        /// <summary>
        /// False by default, so setters raise no events until ResumeSendingUpdates is called.
        /// </summary>
        private Boolean SendUpdateOnChange { get; set; } = false;

        /// <summary>
        /// Host goes through its setter here, but no event fires because sending starts suspended.
        /// </summary>
        public StatusUpdateMessageManager()
        {
            Host = Environment.MachineName;
        }

        /// <summary>
        /// Assigning the instance already held is ignored. Handlers stay attached to the instance
        /// they subscribed to, so replacing Current does not move them.
        /// </summary>
        public static StatusUpdateMessageManager Current
        {
            get
            {
                if (_current == null)
                    _current = new StatusUpdateMessageManager();
                return _current;
            }
            set
            {
                if (_current != value)
                    _current = value;
            }
        }

        private StatusUpdateMessage _Msg;

        /// <summary>
        /// Created on first access. Assigning null makes the next access create a fresh, empty
        /// message, which drops Host as well.
        /// </summary>
        internal StatusUpdateMessage Msg
        {
            get
            {
                if (_Msg == null)
                    _Msg = new StatusUpdateMessage();
                return _Msg;
            }
            set
            {
                _Msg = value;
            }
        }

        public String Host
        {
            get
            {
                return Msg.Host;
            }
            set
            {
                if (Msg.Host != value)
                {
                    Msg.Host = value;
                    OnChanged();
                }
            }
        }

        public StatusMessageType StatusMessageType
        {
            get
            {
                return Msg.StatusMessageType;
            }
            set
            {
                if (Msg.StatusMessageType != value)
                {
                    Msg.StatusMessageType = value;
                    OnChanged();
                }
            }
        }

        public StatusTargets StatusSource
        {
            get
            {
                return Msg.StatusSource;
            }
            set
            {
                if (Msg.StatusSource != value)
                {
                    Msg.StatusSource = value;
                    OnChanged();
                }
            }
        }

        public string Message
        {
            get
            {
                return Msg.Message;
            }
            set
            {
                if (Msg.Message != value)
                {
                    Msg.Message = value;

                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Nullable comparison: clearing a value to null, or setting one from null, counts as a
        /// change and triggers OnChanged.
        /// </summary>
        public double? PercentComplete
        {
            get
            {
                return Msg.PercentComplete;

            }
            set
            {
                if (Msg.PercentComplete != value)
                {
                    Msg.PercentComplete = value;
                    OnChanged();
                }
            }
        }



        public StatusStage Stage
        {
            get
            {
                return Msg.Stage;
            }
            set
            {
                if (Msg.Stage != value)
                {
                    Msg.Stage = value;
                    OnChanged();
                }
            }
        }

        public StatusType Status
        {
            get
            {
                return Msg.Status;
            }
            set
            {
                if (Msg.Status != value)
                {
                    Msg.Status = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Name of the file for which this status is sent.
        /// </summary>
        public String FileName
        {
            get
            {
                return Msg.FileName;
            }
            set
            {
                if (Msg.FileName != value)
                {
                    Msg.FileName = value;
                    OnChanged();
                }
            }
        }

        public String Subject
        {
            get
            {
                return Msg.Subject;
            }
            set
            {
                if (Msg.Subject != value)
                {
                    Msg.Subject = value;
                    OnChanged();
                }
            }
        }


        public String ScenarioID
        {
            get
            {
                return Msg.ScenarioID;
            }
            set
            {
                if (Msg.ScenarioID != value)
                {
                    Msg.ScenarioID = value;
                    OnChanged();
                }
            }
        }

        public String UserID
        {
            get
            {
                return Msg.UserID;
            }
            set
            {
                if (Msg.UserID != value)
                {
                    Msg.UserID = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Stored in the message's IsFInal property under that exact name.
        /// </summary>
        public Boolean IsFinal
        {
            get
            {
                return Msg.IsFInal;
            }
            set
            {
                if (Msg.IsFInal != value)
                {
                    Msg.IsFInal = value;
                    OnChanged();
                }
            }
        }

        public Boolean? HasAlerts
        {
            get
            {
                return Msg.HasAlerts;
            }
            set
            {
                if (Msg.HasAlerts != value)
                {
                    Msg.HasAlerts = value;
                    OnChanged();
                }
            }
        }

        public Boolean PotentialIssues
        {
            get
            {
                return Msg.PotentialIssues;
            }
            set
            {
                if (Msg.PotentialIssues != value)
                {
                    Msg.PotentialIssues = value;
                    OnChanged();
                }
            }
        }

        public AlertLevel? AlertSeverity
        {
            get
            {
                return Msg.AlertSeverity;
            }
            set
            {
                if (Msg.AlertSeverity != value)
                {
                    Msg.AlertSeverity = value;
                    OnChanged();
                }
            }
        }

        public int? AlertCount
        {
            get
            {
                return Msg.AlertCount;
            }
            set
            {
                if (Msg.AlertCount != value)
                {
                    Msg.AlertCount = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that changed a property or called SendUpdate,
        /// and an exception from a handler reaches that caller.
        /// </summary>
        public event EventHandler<StatusUpdateMessage> StatusChanged;

        /// <summary>
        /// With sending resumed, setting Message to "x" and then changing Stage raises two events,
        /// and setting Message to "x" again raises none. Each event restamps SentOn on the shared
        /// message.
        /// </summary>
        private void OnChanged()
        {
            if (SendUpdateOnChange && (!SilentMode))
            {
                Msg.SentOn = DateTime.UtcNow;

                StatusChanged?.Invoke(this, Msg);
            }
        }

        /// <summary>
        /// Changes made while suspended are kept in Msg and go out with the next publish.
        /// </summary>
        public void SuspendSendingUpdates()
        {
            SendUpdateOnChange = false;
        }

        /// <summary>
        /// With SendNow true, the current message is published at once, still subject to
        /// SilentMode.
        /// </summary>
        public void ResumeSendingUpdates(bool SendNow=false)
        {
            SendUpdateOnChange = true;
            if (SendNow)
                OnChanged();

        }

        /// <summary>
        /// Publishes even while sending is suspended; only SilentMode stops it.
        /// </summary>
        public void SendUpdate()
        {
            if (!SilentMode)
            {
                Msg.SentOn = DateTime.UtcNow;
                StatusChanged?.Invoke(this, Msg);
            }
        }







    }
}
