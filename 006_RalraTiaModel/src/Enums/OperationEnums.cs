namespace RalraTia.Model.Enums
{
    public enum ServiceType
    {
        WorkerManager,
        Optimizer,
    }

    /// <summary>
    /// Used in the json messages to identify the source object.
    /// </summary>
    public enum StatusMessageType
    {
        Scenario,
        DistributionPrep,
        Verbose,
        Alert
    }

    /// <summary>
    /// Indicates which topic a message applies to.
    /// </summary>
    public enum Topics
    {
        Status,
        Request,
        Heartbeat,
        CommandTopic
    }

    /// <summary>
    /// Indicator to identify if a worker should be setup to process scenarios
    /// or distribution prep.
    /// </summary>
    public enum WorkerType
    {
        Scenario,
        DistributionPrep
    }

    public enum WorkerScenarioStartStage
    {
        DBIn = 0,
        OptRequest = 100
    }

    public enum WorkerDistributionPrepStartStage
    {
        FileImport = 0,
        FileExport = 100
    }

    public enum WorkerActionType
    {
        Start,
        Stop
    }

    public enum RecordStatusType
    {
        Unmodifed = 0,
        Added,
        Modified,
        Deleted
    }
}
