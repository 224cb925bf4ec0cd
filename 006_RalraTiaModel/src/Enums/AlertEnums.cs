namespace RalraTia.Model.Enums
{
    /// <summary>
    /// Specific to source of alert.
    /// </summary>
    public enum AlertSource
    {
        Scenario,
        DistributionPrep,
        Optimization
    }

    /// <summary>
    /// Notification level.
    /// </summary>
    public enum AlertLevel
    {
        None,
        Information,
        Warning,
        Error
    }
}
