namespace RalraTia.Model.Enums
{
    /// <summary>
    /// Indentifies which database a file has been changed.
    /// </summary>
    public enum FileTypeEnum
    {
        Application,
        Account,
        Template
    }

    /// <summary>
    /// Used to identify which file types are uploaded and/or modifed using the
    /// application.
    /// </summary>
    public enum DistributionPrepFileTypeEnum
    {
        Cans = 0,
        Ends,
        Distribution,
        TransportationRates,
        LaneRules,
        ConsolidatedOutput,
        WarehouseCosts
    }


    public enum DataDictionaryProcessGroup
    {
        Validation = 0,
        Cans,
        Ends,
        Distribution,
        TransportationRates,
        LaneRules,
        ConsolidatedOutput,
        WarehouseCosts
    }
}
