/*
 * Picks an icon template for an AlertRecord by its Stage, with one template property for each of
 * the five handled stages. An unhandled stage or an item that is not an AlertRecord gives null,
 * and the container falls back to its default.
 */
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Helpers
{
    public class StageToFAIcon : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item,
            DependencyObject container)
        {
            if (item is AlertRecord)
            {
                switch ((item as AlertRecord).Stage)
                {
                    case StatusStage.File:
                        return File;
                    case StatusStage.LaneGen:
                        return LaneGen;
                    case StatusStage.Opt:
                        return Opt;
                    case StatusStage.Report:
                        return Report;
                    case StatusStage.Validation:
                        return Validation;
                    default:
                        return null;
                }
            }
            return null;
        }
        /// <summary>
        /// The templates are assigned where the selector is declared. An unassigned one is returned
        /// as null, which has the same effect as an unhandled stage.
        /// </summary>
        public DataTemplate File { get; set; }
        public DataTemplate Validation { get; set; }
        public DataTemplate LaneGen { get; set; }
        public DataTemplate Opt { get; set; }
        public DataTemplate Report { get; set; }
    }
}
