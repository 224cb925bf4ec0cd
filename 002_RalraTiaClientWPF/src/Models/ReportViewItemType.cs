/*
 * Declares ReportViewItemType with two report kinds, Tableau and PowerBI, numbered 0 and 1.
 */
using RalraTia.Client.WPF.Messages;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model;


namespace RalraTia.Client.WPF.Models
{
    public enum ReportViewItemType
    {
        Tableau, PowerBI
    }
}
