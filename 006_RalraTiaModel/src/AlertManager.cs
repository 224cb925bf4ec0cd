/*
 * Builds alert records from one shared set of alert properties, writes them to a table through an
 * AlertTable, and raises AlertSent so listeners see every alert. Callers first set
 * TableConnection, or TokenCredential together with URIEndPoint; all of these forward to the one
 * AlertTable. They then set context such as ScenarioID and RunID and call SendAlert. With
 * SendAlertOnChange on, each property setter also sends a fresh alert whenever its value changes,
 * and SilentMode skips the table write but still raises the event. DeleteAlerts removes stored
 * alerts by scenario or by run.
 */
using Azure.Core;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalraTia.Model
{
    public class AlertManager
    {
        //Singleton
        private static AlertManager _Current;
        /// <summary>
        /// Created lazily on first read and never replaced, so every caller in the process shares
        /// the same properties and table settings.
        /// </summary>
        public static AlertManager Current
        { get
            { 
                if(_Current == null) _Current = new AlertManager();    
                return _Current;
            }
        }

        /// <summary>
        /// Set to True to bypass Alert and to only use the event.  This is useful when trying to use this custom logic with a different system
        /// this is effectivly a lightweight workflow.  Set to False to use the defact alert system.  You would want to use the event with Silent Mode
        /// to do things like send output to the console, MQ or TCP endpoint.
        /// </summary>
        public bool SilentMode { get; set; } = false;

        /// <summary>
        /// Behavior to automatically send the event when the properties are assigned a new value.  
        /// </summary>
        public bool SendAlertOnChange { get; set; } = false;

        #region properties
        /// <summary>
        /// The Table Credential, use this or use a Connection String, one must be set
        /// </summary>
        public TokenCredential TokenCredential
        {
            get
            {
                // The value lives only on the AlertTable and this class keeps no copy, so the
                // getter returns whatever _table currently holds.
                return _table.TokenCredential;
            }
            set
            {
                _table.TokenCredential = value;
            }
        }

        /// <summary>
        /// Created with the manager, so the connection properties can be assigned before any alert
        /// is sent; every Upsert, Query and Delete goes through this one instance.
        /// </summary>
        private AlertTable _table = new AlertTable();

        /// <summary>
        /// The TableEndPoint, use this or use a Connection String, one must be set
        /// </summary>
        public Uri URIEndPoint
        { get
            {
                return _table.URIEndPoint;
            }
            set
            {
                // Assigns only on a real change, so setting the same Uri again leaves the
                // AlertTable untouched.
                if (value != _table.URIEndPoint)
                {
                    _table.URIEndPoint = value;
                }
            }
        }


        /// <summary>
        /// The Connection String for accesssing th Table, use this or the TableCredential and Table Endpoint
        /// </summary>
        public string TableConnection
        {
            get
            {
                return _table.TableConnectionString;
            }
            set
            {
                _table.TableConnectionString = value;
            }
        }

        /// <summary>
        /// SendAlert stamps each record with a new Guid rather than with this value.
        /// </summary>
        private Guid _AlertID;
        /// <summary>
        /// An AlertID
        /// </summary>
        public Guid AlertID
        {
            get
            {
                return _AlertID;
            }
            set
            {
                // Comparing first means that assigning the current value again sends nothing; the
                // same guard sits in every setter below.
                if (_AlertID != value)
                {
                    _AlertID = value;
                    // With SendAlertOnChange true, each changed property sends its own record.
                    // Setting ScenarioID and then RunID sends two alerts, and the first carries
                    // the new ScenarioID with the old RunID.
                    AutoSendChanges();
                }
            }
        }

        private string _ScenarioID;
        /// <summary>
        /// ScenarioID
        /// </summary>
        public string ScenarioID
        {
            get
            {
                return _ScenarioID;
            }
            set
            {
                if (_ScenarioID != value)
                {
                    _ScenarioID = value;
                    AutoSendChanges();
                }
            }
        }

        private string _RunID;
        /// <summary>
        /// RunID
        /// </summary>
        public string RunID
        {
            get
            {
                return _RunID;
            }
            set
            {
                if (_RunID != value)
                {
                    _RunID = value;
                    AutoSendChanges();
                }
            }
        }

        private StatusStage _Stage;
        /// <summary>
        /// Stage of the process when the alert was sent
        /// </summary>
        public StatusStage Stage
        {
            get
            {
                return _Stage;
            }
            set
            {
                if (_Stage!= value)
                {
                    _Stage = value;
                    AutoSendChanges();
                }
            }
        }

        private string _Message;
        /// <summary>
        /// General Message when the Alert was sent
        /// </summary>
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    AutoSendChanges();
                }
            }
        }

        /// <summary>
        /// Starts at None, so alerts sent before any level is chosen carry None.
        /// </summary>
        private AlertLevel _Level = AlertLevel.None;
        /// <summary>
        /// Importance of the alert
        /// </summary>
        public AlertLevel Level
        {
            get
            {
                return _Level;
            }
            set
            {
                if (_Level != value)
                {
                    _Level = value;
                    AutoSendChanges();
                }
                
            }
        }

        /// <summary>
        /// Defaults to the machine name, read once when the manager is created.
        /// </summary>
        private string _Sender = System.Environment.MachineName;

        /// <summary>
        /// Sender the message
        /// </summary>
        public string Sender
        {
            get
            {
                return _Sender;
            }
            set
            {
                if (_Sender != value)
                {
                    _Sender = value;
                    AutoSendChanges();
                }
            }
        }

        private string _Details;
        /// <summary>
        /// Details of the alert when it was sent
        /// </summary>
        public string Details
        {
            get
            {
                return _Details;
            }
            set
            {
                if (_Details != value)
                {
                    _Details = value;
                    AutoSendChanges();
                }
            }
        }

        private bool _HasPotentialIssue = false;
        /// <summary>
        /// True if the current process appears to have some execptions or know problems.  Useful in scenarios where the
        /// process can continue while saving in exceptions
        /// </summary>
        public bool HasPotentialIssue
        {
            get
            {
                return _HasPotentialIssue;
            }
            set
            {
                if (value != _HasPotentialIssue)
                {
                    _HasPotentialIssue = value;
                    AutoSendChanges();
                }
            }
        }

        public bool PotentialIssueFound { get; set; } = false;

        #endregion

        #region events
        /// <summary>
        /// Event fired when the SendAlert() is called and SilentMode is false.
        /// </summary>
        public event EventHandler<AlertRecord> AlertSent;
        private void OnAlertSent(AlertRecord alert)
        {
            // Handlers run synchronously on the thread that sent the alert, after any table write;
            // with no subscribers nothing happens.
            AlertSent?.Invoke(this, alert);
        }

        #endregion

        #region methods

        /// <summary>
        /// Called by every setter after its field has changed, so the record it sends already holds
        /// the new value.
        /// </summary>
        private void AutoSendChanges()
        {
            if (SendAlertOnChange)
            {
                SendAlert();
            }
        }

        /// <summary>
        /// Assigns the various properties to the alerts and fires the bulk of the rules
        /// </summary>
        /// <param name="level">The Level, RED, YELLOW, GREEN etc</param>
        /// <param name="message">The message to send</param>
        public void SendAlert(AlertLevel level, string message, string detail, bool potentialIssue = false)
        {
            //Create a copy of this variable
            var OldSendAlertOnChange = SendAlertOnChange;

            //Disable this behavior to avoid endless loops
            SendAlertOnChange = false;

            try
            {
                // Because SendAlertOnChange is off at this point, these four assignments do not each
                // send a record; otherwise one call could produce up to five alerts instead of one.
                Level = level;
                Message = message;
                Details = detail;
                HasPotentialIssue = potentialIssue;

                // Sends one record holding all four values even when none of them changed, then
                // restores the caller's SendAlertOnChange setting, also when the write throws.
                SendAlert();
            }
            finally
            {
                SendAlertOnChange = OldSendAlertOnChange;
            }

        }

        /// <summary>
        /// Sends the alerts using the properties in the AlertManager Singleton
        /// </summary>
        public void SendAlert()
        {
            //Create the new alert record
            AlertRecord alert = new AlertRecord()
            {
                AlertID = Guid.NewGuid(),
                ScenarioID = this.ScenarioID,
                RunID = this.RunID,
                Stage = this.Stage,
                Message = this.Message,
                Level = this.Level,
                Sender = this.Sender,
                SentOn = DateTime.UtcNow,
                Details = this.Details,
                HasPotentialIssue = this.HasPotentialIssue
            };

            //Send the Alert unless SilentMode is turned on
            if (SilentMode == false)
            {
                // The write runs before the event, so listeners only hear of alerts whose Upsert
                // returned without throwing.
                _table.Upsert(alert);

            }

            // Raised whether SilentMode is on or off, so an event listener alone can replace the
            // table as the alert output.
            OnAlertSent(alert);

        }

        /// <summary>
        /// Deletes Alerts either by Scenario or by RunID
        /// </summary>
        /// <param name="id">An RunID or ScenarioID</param>
        /// <param name="deleteByScenario">True to delete all Alerts by Scenario</param>
        public void DeleteAlerts(Guid id, bool deleteByScenario = true)
        {
            //Delete based on the value
            IEnumerable<AlertRecord> items = new List<AlertRecord>();
 
            // The Guid is matched as the lowercase, hyphenated text that Guid.ToString produces,
            // so stored IDs written in another form do not match.
            if (deleteByScenario)
            {
                items = _table.Query(x => x.ScenarioID == id.ToString()).AsEnumerable();
            }
            else
            {
                items = _table.Query(x => x.RunID == id.ToString()).AsEnumerable();

            }
            // Each match is removed with its own Delete call; if one delete throws, the remaining
            // alerts stay in the table.
            foreach (AlertRecord alert in items)
            {
                DeleteAlert(alert);
            }

        }

        /// <summary>
        /// Removes one record through the shared AlertTable; DeleteAlerts also uses it for each
        /// match.
        /// </summary>
        public void DeleteAlert(AlertRecord alert)
        {
            _table.Delete(alert);
        }

        #endregion

    }
}
