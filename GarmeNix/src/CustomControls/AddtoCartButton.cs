/*
 * Keeps the button's Style and ImageSource on the enabled pair or the disabled pair, chosen by
 * IsEnabled. Two routes lead to ApplyLook: a change to any of the four pair properties, and a
 * change to IsEnabled caught in OnPropertyChanged. Either way the pair is picked from the current
 * IsEnabled. A null member of the chosen pair leaves the button's current Style or image in place
 * rather than clearing it.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace GarmeNix.CustomControls
{
    /// <summary>
    /// The cart page's add-to-cart button: it takes EnabledStyle and EnabledImage while it is
    /// enabled, and DisabledStyle and DisabledImage while it is not.
    /// </summary>
    public class AddtoCartButton : SfButton
    {
        /// <summary>
        /// Every pair property defaults to null, so until one is set ApplyLook keeps whatever Style
        /// or image the button already had.
        /// </summary>
        public static readonly BindableProperty EnabledStyleProperty =
            BindableProperty.Create(nameof(EnabledStyle), typeof(Style), typeof(AddtoCartButton), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty DisabledStyleProperty =
            BindableProperty.Create(nameof(DisabledStyle), typeof(Style), typeof(AddtoCartButton), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty EnabledImageProperty =
            BindableProperty.Create(nameof(EnabledImage), typeof(ImageSource), typeof(AddtoCartButton), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty DisabledImageProperty =
            BindableProperty.Create(nameof(DisabledImage), typeof(ImageSource), typeof(AddtoCartButton), null, propertyChanged: OnLookChanged);

        public Style EnabledStyle
        {
            get => (Style)GetValue(EnabledStyleProperty);
            set => SetValue(EnabledStyleProperty, value);
        }

        public Style DisabledStyle
        {
            get => (Style)GetValue(DisabledStyleProperty);
            set => SetValue(DisabledStyleProperty, value);
        }

        public ImageSource EnabledImage
        {
            get => (ImageSource)GetValue(EnabledImageProperty);
            set => SetValue(EnabledImageProperty, value);
        }

        public ImageSource DisabledImage
        {
            get => (ImageSource)GetValue(DisabledImageProperty);
            set => SetValue(DisabledImageProperty, value);
        }

        /// <summary>
        /// IsEnabled is not one of the four pair properties, so its change is caught here. When
        /// ApplyLook sets Style or ImageSource, this runs again under those names, which the check
        /// lets pass, so there is no loop.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                ApplyLook();
            }
        }

        /// <summary>
        /// Runs for a change to either pair, even the one not in use; in that case it only sets the
        /// current look again.
        /// </summary>
        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AddtoCartButton)bindable).ApplyLook();
        }

        private void ApplyLook()
        {
            // A null Style in the chosen pair keeps the previous one. For example, if the button
            // is disabled and DisabledStyle is unset, the button keeps the EnabledStyle look.
            var style = IsEnabled ? EnabledStyle : DisabledStyle;
            if (style != null)
            {
                Style = style;
            }
            var image = IsEnabled ? EnabledImage : DisabledImage;
            if (image != null)
            {
                ImageSource = image;
            }
        }
    }
}
