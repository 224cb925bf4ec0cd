using System.ComponentModel;

namespace RalraTia.Model.Enums
{
    /// <summary>
    /// These values must match the database flags in the RequestQueue.
    /// These values will be used to check and update the flags in the database as they
    /// are processed.
    /// </summary>
    public enum OptimizerRequestStatus
    {
        [Description("New")]
        New = 0,
        [Description("DedicatedQueue_Waiting")]
        DedicatedQueue_Waiting = 1,
        [Description("Opt_Pending")]
        Opt_Pending = 2,
        [Description("Active")]
        Active = 3,
        [Description("Finished")]
        Finished = 100
    }
}
