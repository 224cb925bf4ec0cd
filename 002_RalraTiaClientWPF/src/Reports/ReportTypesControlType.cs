/*
 * The kind of control of a ReportTypesDetail. Nothing sets or reads a value of it yet.
 */
namespace RalraTia.Client.WPF.Reports
{
    public enum ReportTypesControlType
    {
    }
}
