// Stand-in for Syncfusion's SfNumericTextBox (Syncfusion.SfNumericTextBox.XForms): an Entry that
// holds a number clamped to Minimum/Maximum, takes typed text when it loses focus, shows the value
// with FormatString, and raises ValueChanged.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    /// <summary>
    /// When the group separators are shown.
    /// </summary>
    public enum GroupSeparatorMode
    {
        LostFocus
    }

    /// <summary>
    /// The kind of number the text is parsed into.
    /// </summary>
    public enum Parsers
    {
        Double
    }

    /// <summary>
    /// When typed text becomes the value.
    /// </summary>
    public enum ValueChangeMode
    {
        OnLostFocus
    }

    /// <summary>
    /// The new and the old value of a ValueChanged.
    /// </summary>
    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(object value, object oldValue)
        {
            Value = value;
            OldValue = oldValue;
        }

        public object Value { get; }

        public object OldValue { get; }
    }

    /// <summary>
    /// A number box. Value is null or a double within [Minimum, Maximum].
    /// </summary>
    public class SfNumericTextBox : ContentView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).OnValueChanged(o, n),
                coerceValue: (b, v) => ((SfNumericTextBox)b).Clamp(v));

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericTextBox), double.MinValue,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).CoerceValue(ValueProperty));

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericTextBox), double.MaxValue,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).CoerceValue(ValueProperty));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericTextBox), Color.Default);

        readonly Entry entry;

        public SfNumericTextBox()
        {
            entry = new Entry { Keyboard = Keyboard.Numeric };
            entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
            entry.Completed += (s, e) => Commit();
            entry.Unfocused += (s, e) => Commit();
            Content = entry;
        }

        public event EventHandler<ValueEventArgs> ValueChanged;

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// When false, an emptied box takes 0 (within the range) instead of null.
        /// </summary>
        public bool AllowNull { get; set; } = true;

        public bool EnableGroupSeparator { get; set; }

        /// <summary>
        /// The .NET number format the value is shown with (e.g. "n").
        /// </summary>
        public string FormatString { get; set; }

        public GroupSeparatorMode GroupSeparatorMode { get; set; }

        public int MaximumNumberDecimalDigits { get; set; } = 2;

        public Parsers ParserMode { get; set; }

        public bool SelectAllOnFocus { get; set; }

        public ValueChangeMode ValueChangeMode { get; set; }

        object Clamp(object value)
        {
            if (value == null)
            {
                return null;
            }
            double number = Convert.ToDouble(value, CultureInfo.CurrentCulture);
            if (number > Maximum)
            {
                number = Maximum;
            }
            if (number < Minimum)
            {
                number = Minimum;
            }
            return number;
        }

        void OnValueChanged(object oldValue, object newValue)
        {
            entry.Text = Format(newValue);
            ValueChanged?.Invoke(this, new ValueEventArgs(newValue, oldValue));
        }

        string Format(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            double number = Math.Round(Convert.ToDouble(value, CultureInfo.CurrentCulture), Math.Min(15, Math.Max(0, MaximumNumberDecimalDigits)));
            string text = number.ToString(string.IsNullOrEmpty(FormatString) ? "G" : FormatString, CultureInfo.CurrentCulture);
            return EnableGroupSeparator ? text : text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, string.Empty);
        }

        /// <summary>
        /// Takes the entry's text, if the user changed it, as the value; text that is no number puts
        /// the value's text back.
        /// </summary>
        void Commit()
        {
            string text = entry.Text?.Trim();
            if (text == Format(Value))
            {
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                Value = AllowNull ? null : (object)0d;
            }
            else if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double number))
            {
                Value = Math.Round(number, Math.Min(15, Math.Max(0, MaximumNumberDecimalDigits)), MidpointRounding.AwayFromZero);
            }
            entry.Text = Format(Value);
        }
    }
}
