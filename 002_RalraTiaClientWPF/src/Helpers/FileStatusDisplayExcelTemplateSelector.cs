/*
 * Chooses the Excel template for FileStatusDisplay items whose IsExcelFile is true and Normal for
 * the others. Any other item gets null, so the container uses its default template.
 */
using RalraTia.Client.WPF.Models;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class FileStatusDisplayExcelTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FileStatusDisplay)
            {
                if ((item as FileStatusDisplay).IsExcelFile)
                {
                    return Excel;
                }
                else
                {
                    return Normal;
                }
            }
            
            return default;
        }
        public DataTemplate Normal { get; set; }
        public DataTemplate Excel { get; set; }
    }
}
