/*
 * Builds, in code, the row template for a list on this page. Each row is a grid: a horizontal
 * stack with a selection image bound to TempIsDisplay and a name label bound to Name, and below it
 * a thin separator line. Colors come from dynamic resources. FindConverter supplies the image's
 * value converter, looking first in the page's resources and then in the application's.
 */
using GarmeNix.Helper;
using GarmeNix.Models;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class CustomizeMWPage : ContentPage
    {
        /// <summary>
        /// The factory lambda runs once per realized row, so every row gets its own grid, image,
        /// label and separator. Bindings resolve against that row's BindingContext.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 6),
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 2
                };
                // A dynamic resource re-reads the color whenever the "BackgroundColor" entry
                // changes, rather than copying it once.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Row 0 takes the remaining height for the content. Row 1 is 0.5 units tall and
                // holds only the separator.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });

                var stack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    WidthRequest = 200
                };

                var selectionImage = new Image
                {
                    StyleId = "selectionImage",
                    Margin = new Thickness(10, 0, 20, 0),
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };
                // The converter is looked up each time a row is built. If no resource has the key,
                // FindConverter returns null and the binding gets no converter.
                selectionImage.SetBinding(Image.SourceProperty, new Binding("TempIsDisplay", converter: FindConverter("BoolToImageConverter")));
                stack.Children.Add(selectionImage);

                var nameLabel = new Label
                {
                    StyleId = "nameLabel",
                    BackgroundColor = Color.Transparent,
                    FontFamily = "Calibrilight",
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
                stack.Children.Add(nameLabel);

                // No row is set, so the stack lands in row 0 by default.
                grid.Children.Add(stack);

                var separator = new BoxView
                {
                    Margin = new Thickness(15, 0, 20, 0),
                    HeightRequest = 0.5,
                    Opacity = 0.2
                };
                // Puts the separator in row 1, under the stack.
                Grid.SetRow(separator, 1);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageTitleColor");
                grid.Children.Add(separator);

                return grid;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            object value;
            // Page resources are checked before application resources, so a page entry wins over
            // an app entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
