/*
 * Styles OptParamRow rows by UserEditable: editable rows get Normal and the rest get ReadOnly.
 * Items of any other type get null, so the container's default style applies.
 */
using RalraTia.Client.WPF.Models;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class ParameterRowStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item,
            DependencyObject container)
        {
            if (item is OptParamRow)
            {
                OptParamRow opt = item as OptParamRow;
                if (opt.UserEditable)
                {
                    return Normal;
                }
                else
                {
                    return ReadOnly;
                }
            }
            
            return default;
        }
        public Style Normal { get; set; }
        public Style ReadOnly { get; set; }
    }
}
