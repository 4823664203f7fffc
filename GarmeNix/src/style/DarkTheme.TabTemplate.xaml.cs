/*
 * Builds in code the visual tree for a tab template: a two-row grid with an icon above a caption,
 * each value bound to the control that uses the template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GarmeNix.style
{
    public partial class DarkTheme : ResourceDictionary
    {
        private object LoadDataTemplate()
        {
            var grid = new Grid { RowSpacing = 0d };
            // The star row takes the leftover height for the icon, while the Auto row below fits
            // the label.
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var image = new Image
            {
                Margin = new Thickness(3d),
                HeightRequest = 38d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60d
            };
            Grid.SetRow(image, 0);
            // Template bindings resolve against the templated control, so it needs CurrentIcon,
            // Text, FontSize and CurrentTextColor properties.
            image.SetBinding(Image.SourceProperty, CreateTemplateBinding("CurrentIcon"));
            grid.Children.Add(image);

            var label = new Label();
            Grid.SetRow(label, 1);
            label.SetBinding(Label.FontSizeProperty, CreateTemplateBinding("FontSize"));
            label.HorizontalOptions = LayoutOptions.Center;
            label.SetBinding(Label.TextProperty, CreateTemplateBinding("Text"));
            label.SetBinding(Label.TextColorProperty, CreateTemplateBinding("CurrentTextColor"));
            grid.Children.Add(label);

            return grid;
        }

        /// <summary>
        /// Turns a property path into a template binding for use from code.
        /// </summary>
        private static BindingBase CreateTemplateBinding(string path)
        {
            var extension = new TemplateBindingExtension { Path = path };
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
        }
    }
}
