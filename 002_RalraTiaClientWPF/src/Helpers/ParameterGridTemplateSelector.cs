/*
 * Gives OptParamRow items whose AllowDelete is true the Deleteable template and the others Normal.
 * Items of any other type get null, which leaves the default template in place.
 */
using RalraTia.Client.WPF.Models;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class ParameterGridTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item,
            DependencyObject container)
        {
            if (item is OptParamRow)
            {
                if ((item as OptParamRow).AllowDelete)
                {
                    return Deleteable;
                }
                else
                {
                    return Normal;
                }
            }
            
            return default;
        }
        public DataTemplate Normal { get; set; }
        public DataTemplate Deleteable { get; set; }
    }
}
