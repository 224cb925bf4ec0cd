using System.ComponentModel;

namespace RalraTia.Model.Enums
{
    /// <summary>
    /// Used to distinguish Model, PE, and database parameters.
    /// </summary>
    public enum OptParameterType
    {
        Model,
        PE,
        Database
    }

    /// <summary>
    /// Follow a simple structure to define scope where found.  This is
    /// used to print a heirarchy of the parameters in cases where a similar
    /// parameter is defined in more than one file/location.
    /// </summary>
    public enum OptParameterLevel
    {
        [Description("Base (default)")]
        Default,
        Scenario,
        Project
    }

    /// <summary>
    /// Notes and user messages are linked to this.  Users insert notes/messages to a certain level
    /// to have some finite flexibility in where they may appear.  Notice also they are not guaranteed
    /// to appear in the parameters.
    /// </summary>
    public enum OptParameterNoteLevel
    {
        None = 0, //  Default value for new messages.
        P = 10,   //  Parameter level
        OV = 20,  //  Option value level
        CS = 30,  //  Calc Setting level
        N = 40    //  Note level
    }

    /// <summary>
    /// Identifies information about the messages that may help with filtering/display (i.e. GTSK line note will
    /// be displayed on the deficit report in addition to other output files if any found.)
    /// </summary>
    public enum OptParameterMessageType
    {
        None = 0,
        Restiction,
        Check,
        Information
    }
}
