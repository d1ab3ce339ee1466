// Stand-in for the Telerik WPF controls (Telerik.Windows.Controls with its GridView, Navigation and
// RibbonView parts), which no registry here serves. Each type is a thin subclass of the nearest WPF
// class, with only the members the filter-wheel plugin calls or names in XAML.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.RibbonView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class DialogParameters
    {
        public object Header { get; set; }
        public Window Owner { get; set; }
        public object OkButtonContent { get; set; }
        public object Content { get; set; }
    }

    public class RadWindow : Window
    {
        public object Header
        {
            get { return Title; }
            set { Title = value?.ToString(); }
        }

        /// <summary>
        /// Shows the content with an OK button that closes the window.
        /// </summary>
        public static void Alert(DialogParameters dialogParameters)
        {
            var window = new RadWindow
            {
                Header = dialogParameters.Header,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (dialogParameters.Owner != null && dialogParameters.Owner.IsVisible)
            {
                window.Owner = dialogParameters.Owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            var okButton = new Button
            {
                Content = dialogParameters.OkButtonContent ?? "OK",
                IsDefault = true,
                MinWidth = 70,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            okButton.Click += (sender, e) => window.Close();
            var panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(okButton, Dock.Bottom);
            panel.Children.Add(okButton);
            panel.Children.Add(new ContentPresenter { Content = dialogParameters.Content });
            window.Content = panel;
            window.ShowDialog();
        }
    }

    public class RadRibbonButton : Button
    {
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register(nameof(Size), typeof(ButtonSize), typeof(RadRibbonButton), new PropertyMetadata(ButtonSize.Large));

        public ButtonSize Size
        {
            get { return (ButtonSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
    }

    public class RadMenuItem : MenuItem
    {
        public new event EventHandler<RadRoutedEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    /// <summary>
    /// Set on an element through the attached ContextMenu property; raises Opening before it opens
    /// and remembers the element under the mouse at that moment.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static new readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        private DependencyObject _clickedElement;

        public event EventHandler<RadRoutedEventArgs> Opening;

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        /// <summary>
        /// The clicked element itself or its nearest visual ancestor of type T; null if none.
        /// </summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            for (var element = _clickedElement; element is Visual; element = VisualTreeHelper.GetParent(element))
            {
                if (element is T found)
                {
                    return found;
                }
            }
            return null;
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)d;
            element.ContextMenu = (ContextMenu)e.NewValue;
            if (e.OldValue == null)
            {
                element.ContextMenuOpening += OnOwnerContextMenuOpening;
            }
        }

        private static void OnOwnerContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var menu = GetContextMenu(element);
            menu._clickedElement = element.InputHitTest(Mouse.GetPosition(element)) as DependencyObject;
            menu.Opening?.Invoke(menu, new RadRoutedEventArgs(ContextMenuOpeningEvent, menu));
        }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    public class GridViewCsvExportOptions
    {
        public bool ShowColumnHeaders { get; set; }
    }

    /// <summary>
    /// A DataGrid whose cells are GridViewCells, with the grid's selection event and CSV export.
    /// </summary>
    public class RadGridView : DataGrid
    {
        public RadGridView()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            HeadersVisibility = DataGridHeadersVisibility.Column;
            var cells = new FrameworkElementFactory(typeof(GridViewCellsPresenter));
            var row = new FrameworkElementFactory(typeof(Border));
            row.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            row.AppendChild(cells);
            RowStyle = new Style(typeof(DataGridRow));
            RowStyle.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(DataGridRow)) { VisualTree = row }));
        }

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public void ScrollIntoViewAsync(object item)
        {
            Dispatcher.BeginInvoke(new Action(() => ScrollIntoView(item)));
        }

        public void ScrollIntoViewAsync(int index)
        {
            ScrollIntoViewAsync(Items[index]);
        }

        /// <summary>
        /// Writes a header row when asked and a row per item: every field in double quotes, fields
        /// joined by commas, lines ended by Environment.NewLine. The stream is left open.
        /// </summary>
        public void Export(Stream stream, GridViewCsvExportOptions options)
        {
            var columns = Columns.OfType<GridViewDataColumn>().ToList();
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            if (options.ShowColumnHeaders)
            {
                WriteCsvLine(writer, columns.Select(c => c.Header));
            }
            foreach (var item in Items)
            {
                WriteCsvLine(writer, columns.Select(c => c.GetCellValue(item)));
            }
            writer.Flush();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.RemovedItems, e.AddedItems));
        }

        private static void WriteCsvLine(TextWriter writer, System.Collections.Generic.IEnumerable<object> fields)
        {
            writer.Write(string.Join(",", fields.Select(f => "\"" + f + "\"")) + Environment.NewLine);
        }
    }

    public class GridViewDataColumn : DataGridTextColumn
    {
        public string UniqueName { get; set; }

        public Binding DataMemberBinding
        {
            get { return (Binding)Binding; }
            set { Binding = value; }
        }

        /// <summary>
        /// The value the column's binding path reads from the item.
        /// </summary>
        internal object GetCellValue(object item)
        {
            foreach (var name in DataMemberBinding.Path.Path.Split('.'))
            {
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            }
            return item;
        }
    }

    public static class MaterialResourceKey
    {
        public static readonly ComponentResourceKey MainBrush = new ComponentResourceKey(typeof(MaterialResourceKey), "MainBrush");
    }

    public class MaterialResourceDictionary : ResourceDictionary
    {
        public MaterialResourceDictionary()
        {
            // MainBrush is one fixed colour in this stub, unlike Telerik, where the Material
            // palette supplies it.
            Add(MaterialResourceKey.MainBrush, new SolidColorBrush(Color.FromRgb(0x30, 0x30, 0x30)));
        }
    }

    /// <summary>
    /// This stub holds no resources at all, unlike Telerik's FluentResourceDictionary, which
    /// supplies the Fluent theme's resources.
    /// </summary>
    public class FluentResourceDictionary : ResourceDictionary
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A grid cell that knows its column and the value the column binds.
    /// </summary>
    public class GridViewCell : DataGridCell
    {
        public GridViewDataColumn DataColumn
        {
            get { return Column as GridViewDataColumn; }
        }

        public object Value
        {
            get { return DataColumn?.GetCellValue(DataContext); }
        }
    }

    /// <summary>
    /// Makes the row's cells GridViewCells.
    /// </summary>
    public class GridViewCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewCell();
        }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    public static class RadWindowInteropHelper
    {
        public static void SetShowInTaskbar(Window window, bool value)
        {
            window.ShowInTaskbar = value;
        }
    }
}

namespace Telerik.Windows.Controls.RibbonView
{
    public enum ButtonSize
    {
        Small,
        Medium,
        Large
    }
}
