/*
 * Builds, in code, the row cell for the server list: a three-column grid with the company logo,
 * its name and a remove button. Each view binds to properties of the row's item. The button stays
 * hidden unless the item's HeaderTitle matches the translated recent-brokers title. Colours come
 * from FindThemeColor, which checks the page's resources before the application's.
 */
using GarmeNix.Helper;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using static Xamarin.Forms.VisualElement;

namespace GarmeNix.Views
{
    public partial class SelectServerPage : ContentPage
    {
        /// <summary>
        /// Returns a new cell on each call, so each row gets its own views, triggers and Clicked
        /// subscription.
        /// </summary>
        private ViewCell CreateServerItemCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 2, 0, 2),
                ColumnSpacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The first colour is used in the light theme and the second in the dark theme.
            grid.SetAppThemeColor(BackgroundColorProperty, FindThemeColor("DefaultWhiteColor"), FindThemeColor("DefaulLighttGreyColor"));
            // Fixed 40-unit side columns match the 40x40 logo and leave the star column all the
            // remaining width for the name.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var logo = new Image
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            // Binding paths resolve against the cell's BindingContext, which is the row's item.
            logo.SetBinding(Image.SourceProperty, "CompanyLogo");
            Grid.SetColumn(logo, 0);
            grid.Children.Add(logo);

            var nameLabel = new Label
            {
                Margin = new Thickness(4, 0, 0, 0),
                FontFamily = "Calibrilight",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                TextColor = FindThemeColor("DefaultBlackColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "CompanyName");
            Grid.SetColumn(nameLabel, 1);
            grid.Children.Add(nameLabel);

            // A "plus" image rotated 45 degrees draws as a cross; IsVisible starts false so only
            // the triggers can show it.
            var removeButton = new ImageButton
            {
                StyleId = "RemoveServerFromRecent",
                Margin = new Thickness(0, 0, 4, 0),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = false,
                Rotation = 45,
                Source = "plus",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20
            };
            removeButton.SetAppThemeColor(BackgroundColorProperty, FindThemeColor("DefaultWhiteColor"), FindThemeColor("DefaulLighttGreyColor"));
            removeButton.Clicked += RemoveServerFromRecentEvent;
            // "." binds the whole item, so the click handler can read which server the row is for.
            removeButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            // The translated title is read once, while the cell is built, and that string is what
            // HeaderTitle is compared against.
            var recentTrigger = new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("HeaderTitle"),
                Value = new TranslateExtension { Text = "RecentBrokers" }.ProvideValue(null)
            };
            recentTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            removeButton.Triggers.Add(recentTrigger);

            // When neither trigger matches, IsVisible falls back to its initial false.
            var resultsTrigger = new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("HeaderTitle"),
                Value = "Results"
            };
            resultsTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            removeButton.Triggers.Add(resultsTrigger);

            Grid.SetColumn(removeButton, 2);
            grid.Children.Add(removeButton);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Page resources override application resources. A key missing from both makes the
        /// application indexer throw, and a non-Color value makes the cast throw.
        /// </summary>
        private Color FindThemeColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
