// Stand-in for Syncfusion's SfButton (Syncfusion.Buttons.XForms): shows its text; a tap, while it
// is enabled, raises Clicked and runs Command with CommandParameter.
using System;
using System.Windows.Input;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A label in a border; tapped, it raises Clicked and runs its command.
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

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton));

        readonly Label label = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        public SfButton()
        {
            Content = label;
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
    }
}
