// Stand-in for Syncfusion's ToggleButton, SfCheckBox, SfRadioButton, SfRadioGroup and SfSwitch
// (Syncfusion.Buttons.XForms): a box and its text; a tap changes IsChecked (or IsOn), which
// raises PropertyChanged.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A coloured box (CheckedColor or UncheckedColor) and a label; a tap calls OnTapped.
    /// </summary>
    public class ToggleButton : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ToggleButton)b).OnCheckedChanged());

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ToggleButton), null,
                propertyChanged: (b, o, n) => ((ToggleButton)b).label.Text = (string)n);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ToggleButton), Color.Default,
                propertyChanged: (b, o, n) => ((ToggleButton)b).label.TextColor = (Color)n);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ToggleButton), 14d,
                propertyChanged: (b, o, n) => ((ToggleButton)b).label.FontSize = (double)n);

        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(ToggleButton), Color.Accent,
                propertyChanged: (b, o, n) => ((ToggleButton)b).UpdateBox());

        public static readonly BindableProperty UncheckedColorProperty =
            BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(ToggleButton), Color.Gray,
                propertyChanged: (b, o, n) => ((ToggleButton)b).UpdateBox());

        readonly BoxView box = new BoxView { WidthRequest = 20, HeightRequest = 20 };
        readonly Label label = new Label { VerticalTextAlignment = TextAlignment.Center };

        public ToggleButton()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { box, label }
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnTapped();
            GestureRecognizers.Add(tap);
            UpdateBox();
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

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

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }

        public Color UncheckedColor
        {
            get => (Color)GetValue(UncheckedColorProperty);
            set => SetValue(UncheckedColorProperty, value);
        }

        /// <summary>
        /// What a tap does: toggles IsChecked.
        /// </summary>
        protected virtual void OnTapped()
        {
            // A tap turns null into true and never gives null back. This stub has no IsThreeState;
            // Syncfusion's SfCheckBox with IsThreeState set also steps through the indeterminate
            // (null) state.
            IsChecked = IsChecked != true;
        }

        protected virtual void OnCheckedChanged()
        {
            UpdateBox();
        }

        void UpdateBox()
        {
            box.Color = IsChecked == true ? CheckedColor : UncheckedColor;
        }
    }

    /// <summary>
    /// A check box; a tap toggles IsChecked.
    /// </summary>
    public class SfCheckBox : ToggleButton
    {
    }

    /// <summary>
    /// A radio button; a tap checks it, and checking it unchecks the other buttons of its
    /// SfRadioGroup.
    /// </summary>
    public class SfRadioButton : ToggleButton
    {
        protected override void OnTapped()
        {
            IsChecked = true;
        }

        protected override void OnCheckedChanged()
        {
            base.OnCheckedChanged();
            if (IsChecked == true && Parent is SfRadioGroup group)
            {
                foreach (var child in group.Children)
                {
                    if (child != this && child is SfRadioButton other)
                    {
                        other.IsChecked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A stack of radio buttons, at most one checked.
    /// </summary>
    public class SfRadioGroup : StackLayout
    {
    }

    /// <summary>
    /// An on/off switch; a tap toggles IsOn.
    /// </summary>
    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay);

        /// <summary>
        /// This stub sets no Content, so the switch draws nothing; Syncfusion's SfSwitch draws its
        /// own track and thumb.
        /// </summary>
        public SfSwitch()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsOn = IsOn != true;
            GestureRecognizers.Add(tap);
        }

        public bool? IsOn
        {
            get => (bool?)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }
    }
}
