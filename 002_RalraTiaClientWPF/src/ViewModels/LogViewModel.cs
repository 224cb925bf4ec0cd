/*
 * Shows the text of a run's log, fetched from blob storage. Setting LogType to "optimizer"
 * downloads the blob named after RunID from the "opt-logs" container to a local file and reads it
 * into Log, which bound views are notified about. Title follows LogType. RunID must already be set
 * when LogType is assigned, because the load runs only inside the LogType setter and only when the
 * value actually changes.
 */
using Azure.Core;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using System;
using RalraTia.Client.WPF.Reports;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.IO;

namespace RalraTia.Client.WPF.ViewModels;

public class LogViewModel : ViewModelBase
{
private ILogger? _logger;
    /// <summary>
    /// Created once per view model from the current config's admin endpoint; LoadOptimizerLogFile
    /// sets its container name before each use.
    /// </summary>
    private BlobStorage storage = new(Config.Current, Config.Current.AdminBlobEndPoint);

    private string? _logType { get; set; }
    public string? LogType
    {
        get => _logType;
        set
        {
            if (value != _logType)
            {
                _logType = value;
                // Title is derived from LogType, so it is announced alongside it.
                this.OnPropertyChanged(b => b.LogType);
                this.OnPropertyChanged(b => b.Title);
                // Only "optimizer" starts a load; any other value just changes the title.
                // Assigning the same value again skips this block, so it does not reload.
                switch (value)
                {
                    case "optimizer":
                        LoadOptimizerLogFile();
                        break;
                }
            }
        }
    }

    private Guid _runID { get; set; }
    public Guid RunID
    {
        get => _runID;
        set
        {
            if (value != _runID)
            {
                _runID = value;
                this.OnPropertyChanged(b => b.RunID);
            }
        }
    }

    private string? _log { get; set; }
    public string? Log
    {
        get => _log;
        set
        {
            if (value != _log)
            {
                _log = value;
                this.OnPropertyChanged(b => b.Log);
            }
        }
    }

    public string Title
    {
        get
        {
            if (!string.IsNullOrEmpty(LogType))
            {
                // Example: "optimizer" becomes "Optimizer Log".
                return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(LogType) + " Log";
            }
            else
            {
                return "Log";
            }
        }
    }

    private ILogger Logger
    {
        get
        {
            if (_logger is null)
                _logger = MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString());
            return _logger;
        }
    }


    #region Optimizer File
    public void LoadOptimizerLogFile()
    {
        storage.ContainerName = "opt-logs";
        string fileName = RunID + ".txt";
        string filePath = "Logs\\" + storage.ContainerName + "\\" + fileName;

        try
        {
            // An unset RunID is rejected by throwing, and the catch below turns that into a logged
            // error.
            if (RunID == default)
                throw new InvalidDataException();
            
            // Log is replaced only when the download reports success; otherwise the previous text
            // stays.
            if (storage.DownloadFile(fileName, filePath, true))
            {
                using StreamReader sr = storage.GetFile(fileName);
                Log = sr.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            // Storage and read failures are logged, not rethrown, so a failed load leaves Log
            // unchanged.
            Logger.LogError(ex, "An error occurred while trying to retrieve file \"" + fileName + "\" from storage container \"" + storage.ContainerName + "\" for Run \"" + RunID + "\"");
        }
    }
    #endregion

}
