// Stand-in for Syncfusion's SfSegmentedControl (Syncfusion.Buttons.XForms): one segment per item of
// ItemsSource, shown through ItemTemplate (or as a label); a tapped segment becomes SelectedIndex,
// and every change of SelectedIndex raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// The selection of a segmented control.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// One segment of a segmented control.
    /// </summary>
    public class SfSegmentItem : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfSegmentItem));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>
    /// A row of segments, one selected.
    /// </summary>
    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfSegmentedControl), null,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfSegmentedControl), null,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfSegmentedControl), null,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty ActiveColorProperty =
            BindableProperty.Create(nameof(ActiveColor), typeof(Color), typeof(SfSegmentedControl), Color.Default,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).UpdateColors());

        public static readonly BindableProperty InactiveColorProperty =
            BindableProperty.Create(nameof(InactiveColor), typeof(Color), typeof(SfSegmentedControl), Color.Default,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).UpdateColors());

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        /// <summary>
        /// SegmentCornerRadius is stored but never read in this stub, so segments keep square
        /// corners; in Syncfusion's control it rounds the corners of the segments.
        /// </summary>
        public static readonly BindableProperty SegmentCornerRadiusProperty =
            BindableProperty.Create(nameof(SegmentCornerRadius), typeof(int), typeof(SfSegmentedControl), 0);

        readonly Grid segments = new Grid { ColumnSpacing = 0 };

        public SfSegmentedControl()
        {
            Content = segments;
        }

        /// <summary>
        /// Raised on every change of SelectedIndex.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Raised when a segment is tapped.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> TabSelected;

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public Color ActiveColor
        {
            get => (Color)GetValue(ActiveColorProperty);
            set => SetValue(ActiveColorProperty, value);
        }

        public Color InactiveColor
        {
            get => (Color)GetValue(InactiveColorProperty);
            set => SetValue(InactiveColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public int SegmentCornerRadius
        {
            get => (int)GetValue(SegmentCornerRadiusProperty);
            set => SetValue(SegmentCornerRadiusProperty, value);
        }

        /// <summary>
        /// What a tap on segment <paramref name="index"/> does.
        /// </summary>
        public void SelectSegment(int index)
        {
            SelectedIndex = index;
            TabSelected?.Invoke(this, new SelectionChangedEventArgs { Index = index, Value = ItemAt(index) });
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= OnItemsChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += OnItemsChanged;
            }
            BuildSegments();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildSegments();
        }

        void OnSelectedIndexChanged(int index)
        {
            UpdateColors();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = index, Value = ItemAt(index) });
        }

        object ItemAt(int index)
        {
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList();
            return items != null && index >= 0 && index < items.Count ? items[index] : null;
        }

        /// <summary>
        /// One column per item: the template's view bound to the item, or a label with its text.
        /// </summary>
        void BuildSegments()
        {
            segments.Children.Clear();
            segments.ColumnDefinitions.Clear();
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList();
            if (items == null)
            {
                return;
            }
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                View view;
                if (ItemTemplate != null)
                {
                    view = (View)ItemTemplate.CreateContent();
                }
                else
                {
                    var label = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = TextColor
                    };
                    if (item is SfSegmentItem)
                    {
                        label.SetBinding(Label.TextProperty, nameof(SfSegmentItem.Text));
                    }
                    else if (!string.IsNullOrEmpty(DisplayMemberPath))
                    {
                        label.SetBinding(Label.TextProperty, DisplayMemberPath);
                    }
                    else
                    {
                        label.Text = item?.ToString();
                    }
                    view = label;
                }
                view.BindingContext = item;
                var index = i;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectSegment(index);
                view.GestureRecognizers.Add(tap);
                segments.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Grid.SetColumn(view, i);
                segments.Children.Add(view);
            }
            UpdateColors();
        }

        void UpdateColors()
        {
            for (var i = 0; i < segments.Children.Count; i++)
            {
                segments.Children[i].BackgroundColor = Grid.GetColumn(segments.Children[i]) == SelectedIndex ? ActiveColor : InactiveColor;
            }
        }
    }
}
