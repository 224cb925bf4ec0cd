/*
 * Holds the app's single status-bar state: the current message, when it was last set, and a
 * timestamped history of message changes. All access goes through the lazily created Current
 * instance.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Model.Entities.Account;
using System;

namespace RalraTia.Client.WPF.ViewModels;

public class StatusBarManager : ViewModelBase
{
    private static StatusBarManager _current;

    #region private Fields

    /// <summary>
    /// The private constructor means instances come only from Current.
    /// </summary>
    private StatusBarManager() { }

    private DateTime? _LastUpdated;
    private string _StatusMessage = string.Empty;
    private SmartCollection<StatusMessageHistory> _History = new SmartCollection<StatusMessageHistory>();
    #endregion
    public static StatusBarManager Current
    {
        get
        {
            if (_current == null)
            {
                // Created on first access and shared afterwards.
                _current = new StatusBarManager();
            }
            return _current;
        }
    }

    #region Public Properties
    public string StatusMessage
    {
        get => _StatusMessage;
        // A changed message is announced and appended to History with the current time.
        // LastUpdated is refreshed on every assignment. Setting "Saved" twice therefore adds one
        // history entry but moves LastUpdated both times.
        set
        {
            if (value != _StatusMessage)
            {
                _StatusMessage = value;
                this.OnPropertyChanged(b => b.StatusMessage);
                // add to Status Message History Log
                History.Add(new StatusMessageHistory() { StatusMessage = _StatusMessage, TimeStamp = DateTime.Now });
            }
            LastUpdated = DateTime.Now;
        }

    }

    public DateTime? LastUpdated
    {
        get => _LastUpdated;
        set
        {
            if (value != _LastUpdated)
            {
                _LastUpdated = value;
                this.OnPropertyChanged(b => b.LastUpdated);
            }
        }
    }

    /// <summary>
    /// Replacing the whole collection raises a change notification; entries added by StatusMessage
    /// go to the current collection.
    /// </summary>
    public SmartCollection<StatusMessageHistory> History
    {
        get => _History;
        set
        {
            if (value != _History)
            {
                _History = value;
                this.OnPropertyChanged(b => b.History);
            }
        }
    }

    #endregion
}
