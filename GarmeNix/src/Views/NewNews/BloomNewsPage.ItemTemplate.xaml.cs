/*
 * Builds in code the view for one news entry: a rounded frame around a two-column grid, with a
 * bound image on the left and a title above a date on the right. Bindings read each item's
 * ImageUrl, Title and NewsDate. Colours are set with dynamic resources, so changing those
 * resources at runtime recolours views that already exist.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    public partial class BloomNewsPage : ContentPage
    {
        private sealed partial class NewsItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // The Auto column sizes itself to the image's 67-unit width, and the Star column
                // gives the rest of the width to the text.
                var grid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    ColumnSpacing = 10,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    }
                };

                var frame = new Frame
                {
                    CornerRadius = 11,
                    Padding = new Thickness(10),
                    Margin = new Thickness(0),
                    Content = grid,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The dynamic resource keeps the background tied to the key, not to a copied
                // colour value.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "AlrtContentBgColor");

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("ImageUrl"));

                image.HeightRequest = (67);
                image.HorizontalOptions = LayoutOptions.CenterAndExpand;
                image.VerticalOptions = LayoutOptions.CenterAndExpand;
                image.WidthRequest = (67);

                Label titleLbl = new Label { FontSize = 13 };

                titleLbl.SetBinding(Label.TextProperty, "Title");

                titleLbl.HorizontalOptions = LayoutOptions.FillAndExpand;
                titleLbl.VerticalOptions = LayoutOptions.FillAndExpand;
                titleLbl.HorizontalTextAlignment = TextAlignment.Start;
                // Together with MaxLines, a title that needs more than three lines is cut off with
                // an ellipsis, so the item does not grow taller.
                titleLbl.LineBreakMode = LineBreakMode.TailTruncation;
                titleLbl.MaxLines = 3;

                    titleLbl.SetDynamicResource(Label.TextColorProperty, "AlrtContentTitleColor");

                Label dateLbl = new Label { FontSize = 11 };
                dateLbl.HorizontalOptions = LayoutOptions.EndAndExpand;
                dateLbl.VerticalOptions = LayoutOptions.EndAndExpand;
                dateLbl.HorizontalTextAlignment = TextAlignment.End;
                // "hh" is a 12-hour hour with no AM/PM marker, so a time of 14:30 is shown as
                // 02:30.
                dateLbl.SetBinding(Label.TextProperty, new Binding("NewsDate", stringFormat: "{0:dd/MM/yyyy hh:mm}"));

                    dateLbl.SetDynamicResource(Label.TextColorProperty, "AlrtContentTitleColor");


                var Lablestack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = { titleLbl, dateLbl}
                };

                // Both children sit in row 0: the image in column 0 and the label stack in column
                // 1.
                grid.Children.Add(image, 0, 0);
                grid.Children.Add(Lablestack, 1, 0);

                // The frame is the outermost element, so it is returned instead of the grid.
                return frame;
            }
        }
    }
}
