/*
 * Builds the light theme's resource dictionary from compiled XAML and supplies a code-built tab
 * item: an icon above a caption, both bound to the control the template is applied to.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Loads the XAML-declared resources into this dictionary.
            InitializeComponent();
        }

        private static View CreateIconTextItemLayout()
        {
            var layout = new Grid { RowSpacing = 0 };
            // The Star row gives the icon whatever height remains after the Auto caption row is
            // measured, so the caption keeps its full height.
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image
            {
                Margin = new Thickness(3),
                HeightRequest = 38,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(icon, 0);
            // TemplatedParent bindings resolve only inside a ControlTemplate whose control exposes
            // CurrentIcon, FontSize, Text and CurrentTextColor.
            icon.SetBinding(Image.SourceProperty, new Binding("CurrentIcon", source: RelativeBindingSource.TemplatedParent));
            layout.Children.Add(icon);

            var caption = new Label
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(caption, 1);
            caption.SetBinding(Label.FontSizeProperty, new Binding("FontSize", source: RelativeBindingSource.TemplatedParent));
            caption.SetBinding(Label.TextProperty, new Binding("Text", source: RelativeBindingSource.TemplatedParent));
            caption.SetBinding(Label.TextColorProperty, new Binding("CurrentTextColor", source: RelativeBindingSource.TemplatedParent));
            layout.Children.Add(caption);

            return layout;
        }
    }
}
