// Stand-in for Syncfusion's SfDataGrid (Syncfusion.SfDataGrid.XForms): a header row of the columns'
// HeaderText over one row per item of ItemsSource, each cell a Label bound to its column's
// MappingName (Xamarin.Forms Grid rows in a BindableLayout, scrolled).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// How columns without a Width are sized.
    /// </summary>
    public enum ColumnSizer
    {
        None,
        Auto
    }

    /// <summary>
    /// A column: its header and the item property its cells show.
    /// </summary>
    public abstract class GridColumn
    {
        public string HeaderText { get; set; }

        public string MappingName { get; set; }

        /// <summary>
        /// The column's width in points; NaN when the grid sizes it.
        /// </summary>
        public double Width { get; set; } = double.NaN;

        /// <summary>
        /// The value of the column's MappingName (a property path) on the item.
        /// </summary>
        internal object GetCellValue(object item)
        {
            object value = item;
            foreach (string name in (MappingName ?? string.Empty).Split('.'))
            {
                if (value == null)
                {
                    break;
                }
                value = value.GetType().GetRuntimeProperty(name)?.GetValue(value);
            }
            return value;
        }

        internal string GetCellText(object item)
        {
            return Convert.ToString(GetCellValue(item), CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// A column of text.
    /// </summary>
    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>
    /// A column of numbers (right-aligned).
    /// </summary>
    public class GridNumericColumn : GridColumn
    {
    }

    /// <summary>
    /// The grid's columns.
    /// </summary>
    public class Columns : ObservableCollection<GridColumn>
    {
    }

    /// <summary>
    /// A grid of ItemsSource's items, one row each, in the given columns.
    /// </summary>
    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null,
                propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((SfDataGrid)b).rows, n as IEnumerable));

        readonly Grid header = new Grid { ColumnSpacing = 1 };
        readonly StackLayout rows = new StackLayout { Spacing = 1 };

        public SfDataGrid()
        {
            Columns.CollectionChanged += (s, e) => Arrange();
            Content = new ScrollView
            {
                Orientation = ScrollOrientation.Both,
                Content = new StackLayout { Spacing = 1, Children = { header, rows } }
            };
            Arrange();
        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Columns Columns { get; } = new Columns();

        public bool AutoGenerateColumns { get; set; } = true;

        public ColumnSizer ColumnSizer
        {
            get => columnSizer;
            set
            {
                columnSizer = value;
                Arrange();
            }
        }

        ColumnSizer columnSizer;

        /// <summary>
        /// Lays out the header and the row template from the columns.
        /// </summary>
        void Arrange()
        {
            header.Children.Clear();
            Size(header);
            for (int i = 0; i < Columns.Count; i++)
            {
                header.Children.Add(new Label { Text = Columns[i].HeaderText, FontAttributes = FontAttributes.Bold }, i, 0);
            }
            BindableLayout.SetItemTemplate(rows, new DataTemplate(() =>
            {
                var row = new Grid { ColumnSpacing = 1 };
                Size(row);
                for (int i = 0; i < Columns.Count; i++)
                {
                    var cell = new Label();
                    if (Columns[i] is GridNumericColumn)
                    {
                        cell.HorizontalTextAlignment = TextAlignment.End;
                    }
                    cell.SetBinding(Label.TextProperty, Columns[i].MappingName);
                    row.Children.Add(cell, i, 0);
                }
                return row;
            }));
        }

        void Size(Grid grid)
        {
            grid.ColumnDefinitions.Clear();
            foreach (GridColumn column in Columns)
            {
                GridLength width = !double.IsNaN(column.Width) ? new GridLength(column.Width)
                    : ColumnSizer == ColumnSizer.Auto ? GridLength.Auto : GridLength.Star;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            }
        }
    }
}

namespace Syncfusion.SfDataGrid.XForms.Renderers
{
    // The app imports this namespace without using a type from it.
    internal static class NamespaceHolder
    {
    }
}
