// Stand-in for Telerik UI for WPF (not served by any registry here): RadGridView as a WPF DataGrid
// whose rows and cells are GridViewRow and GridViewCell, so that a clicked cell can be found, and
// whose AutoGeneratingColumn is raised from DataGrid's own (cancelling there cancels the column).
// As in the grid it stands in for, properties marked [Display(AutoGenerateField = false)] get no
// column, and rows that are dynamic objects get a column for each of the first row's members.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        public new event EventHandler<GridViewAutoGeneratingColumnEventArgs> AutoGeneratingColumn;

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);
            var args = new GridViewAutoGeneratingColumnEventArgs(new ItemPropertyInfo(e.PropertyName, e.PropertyType, e.PropertyDescriptor));
            AutoGeneratingColumn?.Invoke(this, args);
            e.Cancel |= args.Cancel
                || (e.PropertyDescriptor as PropertyDescriptor)?.Attributes[typeof(DisplayAttribute)] is DisplayAttribute d && d.GetAutoGenerateField() == false;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (AutoGenerateColumns && Columns.Count == 0 && Items.Count > 0 && Items[0] is DynamicObject row)
                foreach (var name in row.GetDynamicMemberNames())
                    Columns.Add(new DataGridTextColumn { Header = name, Binding = new Binding("[" + name + "]") { Mode = BindingMode.OneWay } });
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewAutoGeneratingColumnEventArgs : EventArgs
    {
        public GridViewAutoGeneratingColumnEventArgs(ItemPropertyInfo itemPropertyInfo) { ItemPropertyInfo = itemPropertyInfo; }

        public ItemPropertyInfo ItemPropertyInfo { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>A DataGrid row whose template makes its cells GridViewCells.</summary>
    public class GridViewRow : DataGridRow
    {
        private static readonly ControlTemplate RowTemplate = CreateTemplate();

        public GridViewRow() { Template = RowTemplate; }

        /// <summary>The row's cells in display order.</summary>
        public IEnumerable<GridViewCell> Cells =>
            (ItemsControl.ItemsControlFromItemContainer(this) as DataGrid)?.Columns.OrderBy(c => c.DisplayIndex)
                .Select(c => c.GetCellContent(this)?.Parent as GridViewCell).Where(c => c != null)
            ?? Enumerable.Empty<GridViewCell>();

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            var cells = new FrameworkElementFactory(typeof(GridViewCellsPresenter));
            cells.SetValue(ItemsControl.ItemsPanelProperty, new TemplateBindingExtension(ItemsPanelProperty));
            border.AppendChild(cells);
            return new ControlTemplate(typeof(DataGridRow)) { VisualTree = border };
        }
    }

    public class GridViewCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride() => new GridViewCell();
    }

    public class GridViewCell : DataGridCell
    {
        /// <summary>The cell's value as its column reads it from the row's item.</summary>
        public object Value => Column?.OnCopyingCellClipboardContent(DataContext);

        public DataGridRow ParentRow => DataGridRow.GetRowContainingElement(this);
    }
}
