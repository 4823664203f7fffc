// Stand-in for Syncfusion's SfTextInputLayout (Syncfusion.Core.XForms): shows its hint, its leading
// view and its input view, and under them the helper text or, when HasError is set, the error text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>
    /// How the container around the input view is drawn.
    /// </summary>
    public enum ContainerType
    {
        Filled,
        None,
        Outlined
    }

    /// <summary>
    /// Where the leading view sits.
    /// </summary>
    public enum ViewPosition
    {
        Inside,
        Outside
    }

    /// <summary>
    /// The font of the hint, helper or error label.
    /// </summary>
    public class LabelStyle
    {
        public double FontSize { get; set; }
    }

    /// <summary>
    /// A hint label, a row with the leading view and the input view, and an assistive label.
    /// </summary>
    [ContentProperty("InputView")]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty =
            BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout), null,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnInputViewChanged((View)o, (View)n));

        public static readonly BindableProperty LeadingViewProperty =
            BindableProperty.Create(nameof(LeadingView), typeof(View), typeof(SfTextInputLayout), null,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Arrange());

        public static readonly BindableProperty HintProperty =
            BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), null,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty HelperTextProperty =
            BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout), null,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), null,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty FocusedColorProperty =
            BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty UnfocusedColorProperty =
            BindableProperty.Create(nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty ErrorColorProperty =
            BindableProperty.Create(nameof(ErrorColor), typeof(Color), typeof(SfTextInputLayout), Color.Red,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty ContainerBackgroundColorProperty =
            BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).inputRow.BackgroundColor = (Color)n);

        /// <summary>
        /// ContainerType, EnableHintAnimation and OutlineCornerRadius are stored but never read in
        /// this stub. No filled or outlined container is drawn, and the hint stays a plain label
        /// above the input that never floats or animates, unlike in Syncfusion's SfTextInputLayout.
        /// </summary>
        public static readonly BindableProperty ContainerTypeProperty =
            BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);

        public static readonly BindableProperty EnableHintAnimationProperty =
            BindableProperty.Create(nameof(EnableHintAnimation), typeof(bool), typeof(SfTextInputLayout), true);

        public static readonly BindableProperty ShowHelperTextProperty =
            BindableProperty.Create(nameof(ShowHelperText), typeof(bool), typeof(SfTextInputLayout), true,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateLabels());

        public static readonly BindableProperty OutlineCornerRadiusProperty =
            BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 0d);

        static readonly BindablePropertyKey CurrentActiveColorPropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentActiveColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty CurrentActiveColorProperty = CurrentActiveColorPropertyKey.BindableProperty;

        readonly Label hintLabel = new Label();
        readonly StackLayout inputRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly Label assistiveLabel = new Label();
        LabelStyle hintLabelStyle, helperLabelStyle, errorLabelStyle;

        public SfTextInputLayout()
        {
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { hintLabel, inputRow, assistiveLabel }
            };
            UpdateLabels();
        }

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public View LeadingView
        {
            get => (View)GetValue(LeadingViewProperty);
            set => SetValue(LeadingViewProperty, value);
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public string HelperText
        {
            get => (string)GetValue(HelperTextProperty);
            set => SetValue(HelperTextProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public Color FocusedColor
        {
            get => (Color)GetValue(FocusedColorProperty);
            set => SetValue(FocusedColorProperty, value);
        }

        public Color UnfocusedColor
        {
            get => (Color)GetValue(UnfocusedColorProperty);
            set => SetValue(UnfocusedColorProperty, value);
        }

        public Color ErrorColor
        {
            get => (Color)GetValue(ErrorColorProperty);
            set => SetValue(ErrorColorProperty, value);
        }

        public Color ContainerBackgroundColor
        {
            get => (Color)GetValue(ContainerBackgroundColorProperty);
            set => SetValue(ContainerBackgroundColorProperty, value);
        }

        public ContainerType ContainerType
        {
            get => (ContainerType)GetValue(ContainerTypeProperty);
            set => SetValue(ContainerTypeProperty, value);
        }

        /// <summary>
        /// The error colour while HasError, else the focused or unfocused colour.
        /// </summary>
        public Color CurrentActiveColor
        {
            get => (Color)GetValue(CurrentActiveColorProperty);
        }

        /// <summary>
        /// EnablePasswordVisibilityToggle and FocusedStrokeWidth are ignored here; Syncfusion's
        /// control adds a show/hide toggle to a password Entry and draws the focused stroke at that
        /// width.
        /// </summary>
        public bool EnablePasswordVisibilityToggle { get; set; }

        public double FocusedStrokeWidth { get; set; }

        public double OutlineCornerRadius
        {
            get => (double)GetValue(OutlineCornerRadiusProperty);
            set => SetValue(OutlineCornerRadiusProperty, value);
        }

        public bool EnableHintAnimation
        {
            get => (bool)GetValue(EnableHintAnimationProperty);
            set => SetValue(EnableHintAnimationProperty, value);
        }

        /// <summary>
        /// Whether HelperText is shown (the error text is shown either way).
        /// </summary>
        public bool ShowHelperText
        {
            get => (bool)GetValue(ShowHelperTextProperty);
            set => SetValue(ShowHelperTextProperty, value);
        }

        /// <summary>
        /// Not read in this stub. The assistive label is hidden whenever its text is empty, so its
        /// space collapses; Syncfusion's control keeps that space reserved while this is true.
        /// </summary>
        public bool ReserveSpaceForAssistiveLabels { get; set; } = true;

        public bool IsHintAlwaysFloated { get; set; }

        /// <summary>
        /// Ignored here: Arrange always puts the leading view inside the input row, whereas
        /// Syncfusion's control places it outside the container for Outside.
        /// </summary>
        public ViewPosition LeadingViewPosition { get; set; }

        public Thickness InputViewPadding
        {
            get => inputRow.Padding;
            set => inputRow.Padding = value;
        }

        public LabelStyle HintLabelStyle
        {
            get => hintLabelStyle;
            set { hintLabelStyle = value; UpdateLabels(); }
        }

        public LabelStyle HelperLabelStyle
        {
            get => helperLabelStyle;
            set { helperLabelStyle = value; UpdateLabels(); }
        }

        public LabelStyle ErrorLabelStyle
        {
            get => errorLabelStyle;
            set { errorLabelStyle = value; UpdateLabels(); }
        }

        void OnInputViewChanged(View oldView, View newView)
        {
            if (oldView != null)
            {
                oldView.Focused -= OnInputFocusChanged;
                oldView.Unfocused -= OnInputFocusChanged;
            }
            if (newView != null)
            {
                newView.Focused += OnInputFocusChanged;
                newView.Unfocused += OnInputFocusChanged;
            }
            Arrange();
        }

        void OnInputFocusChanged(object sender, FocusEventArgs e)
        {
            UpdateLabels();
        }

        /// <summary>
        /// Puts the leading view and the input view in the input row.
        /// </summary>
        void Arrange()
        {
            inputRow.Children.Clear();
            if (LeadingView != null)
            {
                inputRow.Children.Add(LeadingView);
            }
            if (InputView != null)
            {
                InputView.HorizontalOptions = LayoutOptions.FillAndExpand;
                inputRow.Children.Add(InputView);
            }
        }

        void UpdateLabels()
        {
            var focused = InputView != null && InputView.IsFocused;
            var active = HasError ? ErrorColor : focused ? FocusedColor : UnfocusedColor;
            SetValue(CurrentActiveColorPropertyKey, active);

            hintLabel.Text = Hint;
            hintLabel.TextColor = active;
            hintLabel.IsVisible = !string.IsNullOrEmpty(Hint);
            if (hintLabelStyle != null)
            {
                hintLabel.FontSize = hintLabelStyle.FontSize;
            }

            var style = HasError ? errorLabelStyle : helperLabelStyle;
            assistiveLabel.Text = HasError ? ErrorText : ShowHelperText ? HelperText : null;
            assistiveLabel.TextColor = HasError ? ErrorColor : UnfocusedColor;
            assistiveLabel.IsVisible = !string.IsNullOrEmpty(assistiveLabel.Text);
            if (style != null)
            {
                assistiveLabel.FontSize = style.FontSize;
            }
        }
    }
}
