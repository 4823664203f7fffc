// Stand-in for Syncfusion's SfNumericUpDown (Syncfusion.SfNumericUpDown.XForms): an Entry between a
// decrement and an increment button; holds a value clamped to Minimum/Maximum, steps it by StepValue,
// takes typed text on each key or on lost focus, and raises ValueChanged, Focused and Unfocused.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    /// <summary>
    /// Where the spin buttons sit.
    /// </summary>
    public enum SpinButtonAlignment
    {
        Both
    }

    /// <summary>
    /// The kind of number the text is parsed into.
    /// </summary>
    public enum ParsingMode
    {
        Double
    }

    /// <summary>
    /// When typed text becomes the value: on each key, or when the box loses focus.
    /// </summary>
    public enum ValueChangeMode
    {
        OnKeyFocus,
        OnLostFocus
    }

    /// <summary>
    /// What the spin buttons do at Minimum or Maximum.
    /// </summary>
    public enum SpinValidation
    {
        Ignore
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
    /// The Focused / Unfocused arguments of the control (a Xamarin.Forms FocusEventArgs, so handlers
    /// written for either type can be wired).
    /// </summary>
    public class FocusEventArgs : Xamarin.Forms.FocusEventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
            : base(visualElement, isFocused)
        {
        }
    }

    /// <summary>
    /// The look of one spin button: its glyph, colour, font size and size.
    /// </summary>
    public class UpDownButtonSettings : View
    {
        public static readonly BindableProperty ButtonFontColorProperty =
            BindableProperty.Create(nameof(ButtonFontColor), typeof(Color), typeof(UpDownButtonSettings), Color.Default);

        public static readonly BindableProperty ButtonFontIconProperty =
            BindableProperty.Create(nameof(ButtonFontIcon), typeof(string), typeof(UpDownButtonSettings), null);

        public static readonly BindableProperty ButtonFontSizeProperty =
            BindableProperty.Create(nameof(ButtonFontSize), typeof(double), typeof(UpDownButtonSettings), 14d);

        public static readonly BindableProperty ButtonHeightProperty =
            BindableProperty.Create(nameof(ButtonHeight), typeof(double), typeof(UpDownButtonSettings), -1d);

        public static readonly BindableProperty ButtonWidthProperty =
            BindableProperty.Create(nameof(ButtonWidth), typeof(double), typeof(UpDownButtonSettings), -1d);

        public Color ButtonFontColor
        {
            get => (Color)GetValue(ButtonFontColorProperty);
            set => SetValue(ButtonFontColorProperty, value);
        }

        public string ButtonFontIcon
        {
            get => (string)GetValue(ButtonFontIconProperty);
            set => SetValue(ButtonFontIconProperty, value);
        }

        public double ButtonFontSize
        {
            get => (double)GetValue(ButtonFontSizeProperty);
            set => SetValue(ButtonFontSizeProperty, value);
        }

        public double ButtonHeight
        {
            get => (double)GetValue(ButtonHeightProperty);
            set => SetValue(ButtonHeightProperty, value);
        }

        public double ButtonWidth
        {
            get => (double)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }
    }

    /// <summary>
    /// A number box with spin buttons. Value (0 at first) is null or a double within [Minimum, Maximum].
    /// </summary>
    public class SfNumericUpDown : ContentView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).OnValueChanged(o, n),
                coerceValue: (b, v) => ((SfNumericUpDown)b).Clamp(v));

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).CoerceValue(ValueProperty));

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).CoerceValue(ValueProperty));

        public static readonly BindableProperty StepValueProperty =
            BindableProperty.Create(nameof(StepValue), typeof(double), typeof(SfNumericUpDown), 1d);

        public static readonly BindableProperty MaximumDecimalDigitsProperty =
            BindableProperty.Create(nameof(MaximumDecimalDigits), typeof(int), typeof(SfNumericUpDown), 2,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ShowValue());

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfNumericUpDown), null);

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(SfNumericUpDown), TextAlignment.Start);

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfNumericUpDown), null);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public static readonly BindableProperty UpDownButtonColorProperty =
            BindableProperty.Create(nameof(UpDownButtonColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public static readonly BindableProperty IncrementButtonSettingsProperty =
            BindableProperty.Create(nameof(IncrementButtonSettings), typeof(UpDownButtonSettings), typeof(SfNumericUpDown), null,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ApplySettings(((SfNumericUpDown)b).increment, (UpDownButtonSettings)n));

        public static readonly BindableProperty DecrementButtonSettingsProperty =
            BindableProperty.Create(nameof(DecrementButtonSettings), typeof(UpDownButtonSettings), typeof(SfNumericUpDown), null,
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ApplySettings(((SfNumericUpDown)b).decrement, (UpDownButtonSettings)n));

        readonly Entry entry;
        readonly Button increment;
        readonly Button decrement;
        bool committing;

        public SfNumericUpDown()
        {
            entry = new Entry { Keyboard = Keyboard.Numeric, BackgroundColor = Color.Transparent };
            entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
            entry.SetBinding(Entry.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
            entry.SetBinding(Entry.HorizontalTextAlignmentProperty, new Binding(nameof(TextAlignment), source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Watermark), source: this));
            entry.TextChanged += (s, e) =>
            {
                if (ValueChangeMode == ValueChangeMode.OnKeyFocus && !committing)
                {
                    Commit(false);
                }
            };
            entry.Completed += (s, e) => Commit(true);
            entry.Focused += (s, e) => SetValue(IsFocusedPropertyKey, true);
            entry.Unfocused += (s, e) => SetValue(IsFocusedPropertyKey, false);

            decrement = new Button { Text = "▼", Padding = 0, BackgroundColor = Color.Transparent };
            decrement.Clicked += (s, e) => Value = ToDouble(Value) - StepValue;
            increment = new Button { Text = "▲", Padding = 0, BackgroundColor = Color.Transparent };
            increment.Clicked += (s, e) => Value = ToDouble(Value) + StepValue;
            ApplySettings(decrement, null);
            ApplySettings(increment, null);

            var row = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            row.Children.Add(decrement, 0, 0);
            row.Children.Add(entry, 1, 0);
            row.Children.Add(increment, 2, 0);
            var frame = new Frame { Padding = 0, HasShadow = false, BackgroundColor = Color.Transparent, Content = row };
            frame.SetBinding(Frame.BorderColorProperty, new Binding(nameof(BorderColor), source: this));
            Content = frame;

            // The box's own focus (from its entry or from the platform) is raised as the control's
            // Focused / Unfocused; losing it takes the typed text in OnLostFocus mode.
            base.Focused += (s, e) => Focused?.Invoke(this, new FocusEventArgs(this, true));
            base.Unfocused += (s, e) =>
            {
                Commit(true);
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            };
        }

        public new event EventHandler<FocusEventArgs> Focused;

        public new event EventHandler<FocusEventArgs> Unfocused;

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

        public double StepValue
        {
            get => (double)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }

        public int MaximumDecimalDigits
        {
            get => (int)GetValue(MaximumDecimalDigitsProperty);
            set => SetValue(MaximumDecimalDigitsProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color UpDownButtonColor
        {
            get => (Color)GetValue(UpDownButtonColorProperty);
            set => SetValue(UpDownButtonColorProperty, value);
        }

        public UpDownButtonSettings IncrementButtonSettings
        {
            get => (UpDownButtonSettings)GetValue(IncrementButtonSettingsProperty);
            set => SetValue(IncrementButtonSettingsProperty, value);
        }

        public UpDownButtonSettings DecrementButtonSettings
        {
            get => (UpDownButtonSettings)GetValue(DecrementButtonSettingsProperty);
            set => SetValue(DecrementButtonSettingsProperty, value);
        }

        /// <summary>
        /// When false, an emptied box takes Minimum (or 0 within the range) instead of null.
        /// </summary>
        public bool AllowNull { get; set; } = true;

        /// <summary>
        /// ParsingMode is kept only: this stub always parses typed text into a double and stores
        /// the value as a double, whatever the mode says, unlike Syncfusion's control, where the
        /// mode decides the type the text is parsed into.
        /// </summary>
        public ParsingMode ParsingMode { get; set; }

        /// <summary>
        /// SpinButtonAlignment is kept only: this stub always lays the decrement button on the left
        /// of the entry and the increment button on the right, whatever this property holds, unlike
        /// Syncfusion's control, where the setting decides where the spin buttons sit.
        /// </summary>
        public SpinButtonAlignment SpinButtonAlignment { get; set; }

        public SpinValidation SpinValidation { get; set; }

        public ValueChangeMode ValueChangeMode { get; set; } = ValueChangeMode.OnLostFocus;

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

        static double ToDouble(object value)
        {
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.CurrentCulture);
        }

        void OnValueChanged(object oldValue, object newValue)
        {
            if (!committing)
            {
                ShowValue();
            }
            ValueChanged?.Invoke(this, new ValueEventArgs(newValue, oldValue));
        }

        void ShowValue()
        {
            committing = true;
            entry.Text = Format(Value);
            committing = false;
        }

        string Format(object value)
        {
            return value == null ? string.Empty : ToDouble(value).ToString("F" + Math.Max(0, MaximumDecimalDigits), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Takes the entry's text, if the user changed it, as the value; text that is no number puts
        /// the value's text back.
        /// </summary>
        void Commit(bool showAfter)
        {
            string text = entry.Text?.Trim();
            if (text == Format(Value))
            {
                return;
            }
            committing = true;
            if (string.IsNullOrEmpty(text))
            {
                Value = AllowNull ? null : (object)0d;
            }
            else if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double number))
            {
                Value = Math.Round(number, Math.Min(15, Math.Max(0, MaximumDecimalDigits)), MidpointRounding.AwayFromZero);
            }
            committing = false;
            if (showAfter)
            {
                ShowValue();
            }
        }

        /// <summary>
        /// Lays one spin button out from its settings, or from UpDownButtonColor when it has none.
        /// The settings join the control's tree, so their DynamicResource values resolve.
        /// </summary>
        void ApplySettings(Button button, UpDownButtonSettings settings)
        {
            if (settings == null)
            {
                button.SetBinding(Button.TextColorProperty, new Binding(nameof(UpDownButtonColor), source: this));
                return;
            }
            settings.Parent = this;
            button.SetBinding(Button.TextProperty, new Binding(nameof(UpDownButtonSettings.ButtonFontIcon), source: settings));
            button.SetBinding(Button.TextColorProperty, new Binding(nameof(UpDownButtonSettings.ButtonFontColor), source: settings));
            button.SetBinding(Button.FontSizeProperty, new Binding(nameof(UpDownButtonSettings.ButtonFontSize), source: settings));
            button.SetBinding(WidthRequestProperty, new Binding(nameof(UpDownButtonSettings.ButtonWidth), source: settings));
            button.SetBinding(HeightRequestProperty, new Binding(nameof(UpDownButtonSettings.ButtonHeight), source: settings));
            button.SetBinding(MarginProperty, new Binding(nameof(Margin), source: settings));
            button.SetBinding(HorizontalOptionsProperty, new Binding(nameof(HorizontalOptions), source: settings));
            button.SetBinding(VerticalOptionsProperty, new Binding(nameof(VerticalOptions), source: settings));
        }
    }
}

namespace Syncfusion.XForms.NumericUpDown
{
    // The app imports this namespace without using a type from it.
    internal static class NamespaceHolder
    {
    }
}
