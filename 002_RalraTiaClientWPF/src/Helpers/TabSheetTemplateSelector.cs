/*
 * Chooses a template for a TabOnOff tab, checking in order. Hidden tabs get HiddenTemplate even
 * when dirty, visible dirty tabs get DirtyTemplate, and the rest get NormalTemplate. Any other
 * item gets null.
 */
using RalraTia.Excel;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class TabSheetTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate
            SelectTemplate(object item, DependencyObject container)
        {
            var tab = item as TabOnOff;
            if (tab == null)
                return null;
            if (!tab.Visible)
                return HiddenTemplate;
            if (tab.IsDirty)
                return DirtyTemplate;
            return NormalTemplate;
        }
        public DataTemplate HiddenTemplate { get; set; }
        public DataTemplate DirtyTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }
    }
}
