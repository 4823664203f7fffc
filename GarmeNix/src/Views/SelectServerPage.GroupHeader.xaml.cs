/*
 * Builds each list row as a bold label bound to its item's Key, inside a transparent, shadowless
 * rounded frame and a stack layout.
 */
using GarmeNix.Helper;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class SelectServerPage : ContentPage
    {
        private static DataTemplate CreateServerItemTemplate()
        {
            // The factory lambda runs once per created cell, so rows never share view instances.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Margin = new Thickness(5, 8, 2, 8),
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Calibrilight",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    TextTransform = TextTransform.Default,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The path resolves against the cell's binding context; an item without a Key
                // property leaves the label blank.
                label.SetBinding(Label.TextProperty, "Key");

                var frame = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    CornerRadius = 10f,
                    HasShadow = false,
                    MinimumHeightRequest = 100,
                    Content = label
                };

                var layout = new StackLayout();
                layout.Children.Add(frame);

                // List templates must produce a Cell, so the layout is wrapped as the ViewCell's
                // single view.
                return new ViewCell { View = layout };
            });
        }
    }
}
