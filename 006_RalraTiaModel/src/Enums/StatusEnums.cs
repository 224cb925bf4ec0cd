using System;
using System.Linq;

namespace RalraTia.Model.Enums
{
    /// <summary>
    /// Source target of the status message.
    /// </summary>
    public enum StatusTargets
    {
        Client,
        Worker,
        Opt,
        Report,
        WorkerManager,
        OptManager,
        Core,
        Local
    }

    /// <summary>
    /// Status type
    /// </summary>
    public enum StatusType
    {
        None,
        InProgress,
        Error,
        Completed,
        PotentialIssue,
        Canceled
    }

    /// <summary>
    /// Status stage to indicate which process a status message applies to.  User
    /// can request to view all statuses for a specific process target (i.e. Scenario, model run)
    /// and will be presented with the statuses from that stage.
    /// </summary>
    public enum StatusStage
    {
        File,
        Validation,
        LaneGen,
        Opt,
        Report,
        Control,
        Processing,
        None,
        Pending,
        Daily,
        Weekly,
        Monthly,
        Quarterly,
        Annually
    }

}

namespace RalraTia.Model
{
    /// <summary>
    /// Detail messages for the Opt status return.
    /// </summary>
    public enum OptStatusDetailType
    {
        Message,
        Memory,
        Objective,
        Bound,
        Status,
        Statistic
    }
}
