/*
 * Picks a row style for an AlertRecord from its Level: Error, Information and Warning map to the
 * style of the same name, and any other level or any item that is not an AlertRecord gets Normal.
 */
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class AlertRowStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item,
            DependencyObject container)
        {
            if (item is AlertRecord)
            {
                switch((item as AlertRecord).Level)
                {
                    case AlertLevel.Error:
                        return Error;
                    case AlertLevel.Information:
                        return Information;
                    case AlertLevel.Warning:
                        return Warning;
                    default:
                        return Normal;
                }
            }
            return Normal;
        }
        /// <summary>
        /// The styles are assigned where the selector is declared. A style left unset comes back as
        /// null, and the row keeps its default style.
        /// </summary>
        public Style Error { get; set; }
        public Style Warning { get; set; }
        public Style Information { get; set; }
        public Style Normal { get; set; }
    }
}
