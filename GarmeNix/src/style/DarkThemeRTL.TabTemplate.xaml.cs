/*
 * Builds a tab item's visual tree in code as a two-row grid with the icon above the caption. Each
 * visible property is taken from the templated control through TemplateBinding, while the
 * constructor loads this resource dictionary's compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkThemeRTL : ResourceDictionary
    {
        public DarkThemeRTL()
        {
            InitializeComponent();
        }

        private static View CreateTabItemTemplate()
        {
            var grid = new Grid { RowSpacing = 0 };
            // The star row takes whatever height the caption's auto-sized row leaves, so the icon
            // fills the rest.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image
            {
                Margin = new Thickness(3),
                HeightRequest = 38,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(icon, 0);
            // TemplateBinding resolves only against the control this view is templated for, so it
            // has no source outside a ControlTemplate.
            icon.SetBinding(Image.SourceProperty, new TemplateBinding("CurrentIcon"));
            grid.Children.Add(icon);

            var caption = new Label
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(caption, 1);
            caption.SetBinding(Label.FontSizeProperty, new TemplateBinding("FontSize"));
            caption.SetBinding(Label.TextProperty, new TemplateBinding("Text"));
            caption.SetBinding(Label.TextColorProperty, new TemplateBinding("CurrentTextColor"));
            grid.Children.Add(caption);

            return grid;
        }
    }
}
