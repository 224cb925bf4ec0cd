/*
 * A detail window for one scenario's validation result, owned by the main window and bound to a
 * ValidationDetailViewModel built here from the scenario name and result. Its context menu offers
 * copying from the results grid. Both handlers find the right-clicked cell through the menu that
 * the item belongs to, put text on the clipboard, and describe the copy in the view model's
 * Status.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;

using System.Linq;
using System.Windows;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ValidationDetailView.xaml
    /// </summary>
    public partial class ValidationDetailView : RadWindow
    {
        public ValidationDetailViewModel ViewModel { get; set; }


        public ValidationDetailView(string scenario, ValidationResult validationResult)
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();

            ViewModel = new ValidationDetailViewModel(scenario, validationResult);
            this.DataContext = ViewModel;

        }

        #region Context Menu Event Handlers

        private void OnCopyCellClick(object sender, RoutedEventArgs e)
        {
            if (sender is RadMenuItem menuItem)
            {
                // Find the parent context menu
                var contextMenu = menuItem.ParentOfType<RadContextMenu>();
                // Every lookup step is null-checked, so a click that does not resolve to a grid
                // cell copies nothing and leaves both the clipboard and Status untouched.
                if (contextMenu != null)
                {
                    // Get the clicked element (the grid view cell where right-click occurred)
                    var clickedCell = contextMenu.GetClickedElement<GridViewCell>();
                    if (clickedCell != null)
                    {
                        // Extract the cell value and copy to clipboard
                        string cellValue = clickedCell.Value?.ToString();
                        if (!string.IsNullOrEmpty(cellValue))
                        {
                            Clipboard.SetText(cellValue);
                            ViewModel.Status = $"Cell content \"{cellValue}\" copied to clipboard.";
                        }
                    }
                }
            }
        }

        private void OnCopyRowClick(object sender, RoutedEventArgs e)
        {
            if (sender is RadMenuItem menuItem)
            {
                // Find the parent context menu
                var contextMenu = menuItem.ParentOfType<RadContextMenu>();
                if (contextMenu != null)
                {
                    // Get the clicked element (the grid view cell where right-click occurred)
                    var clickedCell = contextMenu.GetClickedElement<GridViewCell>();
                    if (clickedCell != null)
                    {
                        // Get the parent row of the clicked cell
                        var clickedRow = clickedCell.ParentRow as GridViewRow;
                        if (clickedRow != null)
                        {
                            // Extract all cell values from the row
                            var rowValues = new System.Collections.Generic.List<string>();
                            foreach (GridViewCell cell in clickedRow.Cells)
                            {
                                // An empty cell contributes an empty field rather than being
                                // skipped, so a row of Error, null and Sheet1 copies as three
                                // tab-separated fields with the middle one blank.
                                rowValues.Add(cell.Value?.ToString() ?? string.Empty);
                            }

                            // Copy tab-delimited row to clipboard (Excel-friendly)
                            if (rowValues.Count > 0)
                            {
                                // The fields are joined with tabs and no line ending, so a paste
                                // into a spreadsheet lands as one row split across columns, and
                                // Status does not quote the row's contents.
                                Clipboard.SetText(string.Join("\t", rowValues));
                                ViewModel.Status = "Row content copied to clipboard.";
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
