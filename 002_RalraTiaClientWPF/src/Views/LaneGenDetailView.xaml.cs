/*
 * A detail window for one scenario's lane generation result, owned by the main window and bound to
 * a LaneGenDetailViewModel built here from the scenario name and result. Two context-menu handlers
 * copy grid data. Each walks from the clicked menu item up to its context menu, asks which grid
 * cell was right-clicked, and copies either that cell's text or its whole row. It then reports
 * what was copied through the view model's Status.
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
    /// Interaction logic for LaneGenDetailView.xaml
    /// </summary>
    public partial class LaneGenDetailView : RadWindow
    {
        public LaneGenDetailViewModel ViewModel { get; set; }


        public LaneGenDetailView(string scenario, LaneGenResult laneGenResult)
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();

            ViewModel = new LaneGenDetailViewModel(scenario, laneGenResult);
            this.DataContext = ViewModel;
        }

        #region Context Menu Event Handlers

        private void OnCopyCellClick(object sender, RoutedEventArgs e)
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
                        // Extract the cell value and copy to clipboard
                        string cellValue = clickedCell.Value?.ToString();
                        // Null and empty values copy nothing and leave Status unchanged, so the
                        // clipboard keeps its previous contents.
                        if (!string.IsNullOrEmpty(cellValue))
                        {
                            Clipboard.SetText(cellValue);
                            // The status quotes the copied value; for example, a cell holding 42
                            // yields: Cell content "42" copied to clipboard.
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
                                // Null cells become empty strings so the column positions stay
                                // aligned; for example, the values A, null and 7 join as "A", ""
                                // and "7" with tabs between them.
                                rowValues.Add(cell.Value?.ToString() ?? string.Empty);
                            }

                            // Copy tab-delimited row to clipboard (Excel-friendly)
                            if (rowValues.Count > 0)
                            {
                                // Cells are taken in the row's cell order and joined by tabs with
                                // no trailing newline, so pasting into a spreadsheet fills one row
                                // across adjacent columns.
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
