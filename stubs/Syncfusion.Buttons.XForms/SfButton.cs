// Stand-in for Syncfusion's SfButton (Syncfusion.Buttons.XForms): shows its text, and its
// ImageSource before it while ShowIcon is set; a tap, while it is enabled, raises Clicked and runs
// Command with CommandParameter.
using System;
using System.Windows.Input;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A label (after an optional icon) in a border; tapped, it raises Clicked and runs its command.
    /// </summary>
    public class SfButton : SfBorder
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton), null,
                propertyChanged: (b, o, n) => ((SfButton)b).label.Text = (string)n);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfButton), Color.Default,
                propertyChanged: (b, o, n) => ((SfButton)b).label.TextColor = (Color)n);

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfButton), FontAttributes.None,
                propertyChanged: (b, o, n) => ((SfButton)b).label.FontAttributes = (FontAttributes)n);

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center,
                propertyChanged: (b, o, n) => ((SfButton)b).label.HorizontalTextAlignment = (TextAlignment)n);

        public static readonly BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center,
                propertyChanged: (b, o, n) => ((SfButton)b).label.VerticalTextAlignment = (TextAlignment)n);

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfButton), null,
                propertyChanged: (b, o, n) => ((SfButton)b).UpdateIcon());

        public static readonly BindableProperty ShowIconProperty =
            BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(SfButton), false,
                propertyChanged: (b, o, n) => ((SfButton)b).UpdateIcon());

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton));

        readonly Label label = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        readonly Image icon = new Image
        {
            IsVisible = false,
            VerticalOptions = LayoutOptions.Center
        };

        public SfButton()
        {
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { icon, label }
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => SendClicked();
            GestureRecognizers.Add(tap);
        }

        public event EventHandler Clicked;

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

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public TextAlignment VerticalTextAlignment
        {
            get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
            set => SetValue(VerticalTextAlignmentProperty, value);
        }

        /// <summary>
        /// FontFamily and FontSize are plain properties passed through to the label rather than
        /// bindable properties as in Syncfusion's SfButton, so they take no binding or style
        /// setter.
        /// </summary>
        public string FontFamily
        {
            get => label.FontFamily;
            set => label.FontFamily = value;
        }

        public double FontSize
        {
            get => label.FontSize;
            set => label.FontSize = value;
        }

        /// <summary>
        /// The icon shown before the text while ShowIcon is set.
        /// </summary>
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public bool ShowIcon
        {
            get => (bool)GetValue(ShowIconProperty);
            set => SetValue(ShowIconProperty, value);
        }

        /// <summary>
        /// The value is stored but never read, so a tap here shows no ripple, unlike Syncfusion's
        /// SfButton, which draws one while this is true.
        /// </summary>
        public bool EnableRippleEffect { get; set; }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// What a tap does: nothing while disabled, else Clicked, then the command.
        /// </summary>
        public void SendClicked()
        {
            if (!IsEnabled)
            {
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        void UpdateIcon()
        {
            icon.Source = ImageSource;
            icon.IsVisible = ShowIcon && ImageSource != null;
        }
    }
}
