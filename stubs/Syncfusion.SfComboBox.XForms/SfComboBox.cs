// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms): a Xamarin.Forms Picker over
// DataSource (shown through DisplayMemberPath); SelectedIndex, SelectedItem and Text follow the
// pick (a SelectedItem that DataSource does not hold is kept, with nothing shown picked), and
// SelectionChanged is raised. TextSize sets the Picker's font size; the other look
// settings (border, drop-down and watermark colours, drop-down button) are kept only.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    /// <summary>
    /// The item picked in a SelectionChanged.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// How the box completes typed text. The app only sets mode 0, by number, so no mode is named.
    /// </summary>
    public enum ComboBoxMode
    {
    }

    /// <summary>
    /// The look of the drop-down button.
    /// </summary>
    public class DropDownButtonSettings
    {
        public Color FontColor { get; set; }

        public string FontIcon { get; set; }
    }

    /// <summary>
    /// A drop-down list of the DataSource's items, one of which is selected.
    /// </summary>
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnDataSourceChanged());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).picker.SelectedIndex = (int)n);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => { if (n == null || ((SfComboBox)b).picker.ItemsSource?.Cast<object>().Contains(n) == true) ((SfComboBox)b).picker.SelectedItem = n; });

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty ComboBoxModeProperty =
            BindableProperty.Create(nameof(ComboBoxMode), typeof(ComboBoxMode), typeof(SfComboBox), default(ComboBoxMode));

        public static readonly BindableProperty ShowClearButtonProperty =
            BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(SfComboBox), false);

        public static readonly BindableProperty DropDownBackgroundColorProperty =
            BindableProperty.Create(nameof(DropDownBackgroundColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownTextColorProperty =
            BindableProperty.Create(nameof(DropDownTextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownBorderColorProperty =
            BindableProperty.Create(nameof(DropDownBorderColor), typeof(Color), typeof(SfComboBox), Color.Default);

        readonly Picker picker;
        bool updating;

        public SfComboBox()
        {
            picker = new Picker();
            picker.SetBinding(Picker.TextColorProperty, new Binding(nameof(TextColor), source: this));
            picker.SelectedIndexChanged += (s, e) => Follow(true);
            Content = picker;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// The text of the selected item.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public ComboBoxMode ComboBoxMode
        {
            get => (ComboBoxMode)GetValue(ComboBoxModeProperty);
            set => SetValue(ComboBoxModeProperty, value);
        }

        public bool ShowClearButton
        {
            get => (bool)GetValue(ShowClearButtonProperty);
            set => SetValue(ShowClearButtonProperty, value);
        }

        public Color DropDownBackgroundColor
        {
            get => (Color)GetValue(DropDownBackgroundColorProperty);
            set => SetValue(DropDownBackgroundColorProperty, value);
        }

        public Color DropDownTextColor
        {
            get => (Color)GetValue(DropDownTextColorProperty);
            set => SetValue(DropDownTextColorProperty, value);
        }

        public Color DropDownBorderColor
        {
            get => (Color)GetValue(DropDownBorderColorProperty);
            set => SetValue(DropDownBorderColorProperty, value);
        }

        public Color BorderColor { get; set; }

        public Color HighlightedTextColor { get; set; }

        public Color IndicatorTextColor { get; set; }

        public Color SelectedDropDownItemColor { get; set; }

        public Color WatermarkColor { get; set; }

        public DropDownButtonSettings DropDownButtonSettings { get; set; }

        /// <summary>
        /// The font size of the shown text.
        /// </summary>
        public double TextSize
        {
            get => picker.FontSize;
            set => picker.FontSize = value;
        }

        /// <summary>
        /// The item property shown for each item (and as Text); the item's ToString() when unset.
        /// </summary>
        public string DisplayMemberPath
        {
            get => displayMemberPath;
            set
            {
                displayMemberPath = value;
                picker.ItemDisplayBinding = string.IsNullOrEmpty(value) ? null : new Binding(value);
                Follow(false);
            }
        }

        string displayMemberPath;

        /// <summary>
        /// Lists the new items and selects again the item (or, failing that, the index) that was
        /// selected; SelectionChanged is raised only if that gives another item. An item not in
        /// the list that selects nothing stays SelectedItem.
        /// </summary>
        void OnDataSourceChanged()
        {
            int index = SelectedIndex;
            object item = SelectedItem;
            var items = DataSource?.Cast<object>().ToList();
            updating = true;
            picker.ItemsSource = items;
            if (item != null && items != null && items.Contains(item))
            {
                picker.SelectedItem = item;
            }
            else
            {
                picker.SelectedIndex = items == null ? -1 : Math.Min(index, items.Count - 1);
            }
            updating = false;
            if (item == null || picker.SelectedItem != null)
                Follow(!Equals(item, picker.SelectedItem));
        }

        void Follow(bool raise)
        {
            if (updating)
            {
                return;
            }
            object item = picker.SelectedItem;
            SelectedIndex = picker.SelectedIndex;
            SelectedItem = item;
            Text = picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : string.Empty;
            if (raise)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item));
            }
        }
    }
}
