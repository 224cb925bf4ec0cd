// Stand-in for Telerik UI for WPF (not served by any registry here): the plain controls, each
// derived from the nearest WPF control, the context menu's clicked-element lookup, the
// ParentOfType extension and a read-only-capable property grid. The Telerik XAML namespace maps
// to these namespaces.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Wizard")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadRadioButton : RadioButton { }

    public class RadMenuItem : MenuItem { }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems)
            : base(id, removedItems, addedItems) { }
    }

    /// <summary>Remembers the element under the mouse in its target when it opens.</summary>
    public class RadContextMenu : ContextMenu
    {
        private DependencyObject _clicked;

        protected override void OnOpened(RoutedEventArgs e)
        {
            _clicked = PlacementTarget is UIElement target ? target.InputHitTest(Mouse.GetPosition(target)) as DependencyObject : null;
            base.OnOpened(e);
        }

        /// <summary>The element of type T that was clicked, or that holds the clicked element.</summary>
        public T GetClickedElement<T>() where T : FrameworkElement => _clicked as T ?? _clicked?.ParentOfType<T>();
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T, through the visual tree and else the logical tree.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
                if (parent is T found)
                    return found;
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element) =>
            (element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
    }

    /// <summary>Lists the properties of Item, a label and a bound text box each.</summary>
    public class RadPropertyGrid : ItemsControl
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(nameof(Item), typeof(object),
            typeof(RadPropertyGrid), new PropertyMetadata(null, (d, e) => ((RadPropertyGrid)d).Fill()));

        public object Item { get => GetValue(ItemProperty); set => SetValue(ItemProperty, value); }

        public bool IsReadOnly { get; set; }

        private void Fill()
        {
            Items.Clear();
            if (Item == null)
                return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(Item))
            {
                var value = new TextBox { IsReadOnly = IsReadOnly || property.IsReadOnly };
                value.SetBinding(TextBox.TextProperty, new Binding(property.Name)
                    { Source = Item, Mode = value.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay });
                var row = new DockPanel();
                row.Children.Add(new TextBlock { Text = property.DisplayName, Width = 180 });
                row.Children.Add(value);
                Items.Add(row);
            }
        }
    }
}
