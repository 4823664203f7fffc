/*
 * Builds in code the detail panel for one pending order. It makes a grid with six auto-height rows
 * and four columns. Row 0 holds a divider line, and rows 1 to 5 each show a translated caption, a
 * colon and a value label bound to a property of the item's binding context. Three local helpers
 * share the grid they close over and fill columns 0, 1 and 2, so each row needs all three calls
 * with the same row index. Colors come from dynamic resources, so a resource change restyles the
 * labels without rebuilding the grid.
 */
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class TradeView : ContentView
    {
        private object LoadDataTemplate()
        {
            // Column 2 is the only star column, so values take the leftover width while captions
            // and separators size to their content. Column 3 gets no label and is covered only by
            // the header line's span.
            var grid = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 7,
                RowDefinitions =
                {
                    new RowDefinition {Height= new GridLength(0, GridUnitType.Auto)},
                    new RowDefinition {Height= new GridLength(0, GridUnitType.Auto)},
                    new RowDefinition {Height= new GridLength(0, GridUnitType.Auto)},
                    new RowDefinition {Height= new GridLength(0, GridUnitType.Auto)},
                    new RowDefinition {Height= new GridLength(0, GridUnitType.Auto)},
                    new RowDefinition {Height= new GridLength(0, GridUnitType.Auto)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width= new GridLength(0, GridUnitType.Auto)},
                    new ColumnDefinition{ Width= new GridLength(0, GridUnitType.Auto)},
                    new ColumnDefinition{ Width= new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{ Width= new GridLength(0, GridUnitType.Auto)}

                },
                Margin = 0,
                Padding = new Thickness(25, 10),
            };

            void AddCaption(int row, string translationKey)
            {
                var label = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // TranslateExtension is used outside XAML by casting it to
                // IMarkupExtension<BindingBase> and calling ProvideValue with no service provider,
                // so the caption's text is a binding rather than a fixed string.
                label.SetBinding(Label.TextProperty,
                    ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = translationKey }).ProvideValue(null));
                // The resource key is looked up at runtime, and the color updates whenever that
                // resource is replaced.
                label.SetDynamicResource(Label.TextColorProperty, "TrdSubContentTextColor");
                grid.Children.Add(label, 0, row);
            }

            void AddSeparator(int row)
            {
                var label = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = ":"
                };
                label.SetDynamicResource(Label.TextColorProperty, "TrdSubContentTextColor");
                grid.Children.Add(label, 1, row);
            }

            void AddValue(int row, string path)
            {
                var label = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The path is resolved against the label's inherited BindingContext, which is the
                // order item this template is shown for.
                label.SetBinding(Label.TextProperty, new Binding(path));
                label.SetDynamicResource(Label.TextColorProperty, "TrdSubContentValueTextColor");
                grid.Children.Add(label, 2, row);
            }

            #region HEADER LINE
            var headerLine = new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(-30, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            headerLine.SetDynamicResource(BoxView.ColorProperty, "TrdLineColor");
            // Left 0, right 4, top 0, bottom 1: the line spans all four columns of row 0 only.
            grid.Children.Add(headerLine, 0, 4, 0, 1);
            #endregion

            #region TRADE IDENTIFICATION (ID)
            AddCaption(1, "OrderID");
            AddSeparator(1);
            AddValue(1, nameof(PendingOrder.Id));
            #endregion

            #region STOP LOSS
            AddCaption(2, "SLPrice");
            AddSeparator(2);
            AddValue(2, nameof(PendingOrder.FormattedStopLoss));
            #endregion

            #region TAKE PROFIT
            AddCaption(3, "TPPrice");
            AddSeparator(3);
            AddValue(3, nameof(PendingOrder.FormattedTakeProfit));
            #endregion

            #region TIME-DATE
            AddCaption(4, "TimeDate");
            AddSeparator(4);
            // Time is bound with no converter or format string, so it shows the property's default
            // text conversion.
            AddValue(4, nameof(PendingOrder.Time));
            #endregion

            #region COMMENT
            AddCaption(5, "Comment");
            AddSeparator(5);
            AddValue(5, nameof(PendingOrder.Note));
            #endregion

            // Each call builds a fresh grid, so every item gets its own tree of labels.
            return grid;
        }
    }
}
