/*
 * Returns null for every Scenario item, so the container's default template applies. The cast
 * throws for a non-null item of another type.
 */
using RalraTia.Client.WPF.Models;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class FileStatusTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item,
            DependencyObject container)
        {
            var exp = (Scenario)item;
            
            return null;
        }
    }
}
