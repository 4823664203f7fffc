/*
 * Builds, in code, the card that shows one history entry and forwards taps on an entry to the
 * detail navigation command. CreateHistoryItem assembles a rounded Frame holding an Expander. The
 * Expander's header is a three-row grid of bound labels plus a rotating arrow, and its body comes
 * from CreateHistoryItemContent through a DataTemplate. CreateHistoryLabel applies the shared
 * label styling and grid cell, and FindStaticResource finds the converter. Colors are attached as
 * dynamic resources, so changing a resource key re-colors cards already on screen.
 */
using System;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("LazyViews\\History View\\HistoryView.xaml")]
    public partial class HistoryView : ContentView
    {
        #region EVENT HANDLERS

        /// <summary>
        /// The tapped Grid sits inside a ContentView whose binding context is the single history
        /// item, and that item, not this view's context, is what NavigateToDetail receives as its
        /// parameter.
        /// </summary>
        private void ActionEffects_Tapped(object sender, EventArgs e)
        {
            // Any failure in the casts or in the command is swallowed, so a tap that cannot be
            // resolved does nothing.
            try
            {
                ((ActivityView)BindingContext).NavigateToDetail.Execute(((sender as Grid).Parent as ContentView).BindingContext);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region HISTORY ITEM TEMPLATE

        /// <summary>
        /// Returns the visual for one history entry as object, matching the Func&lt;object&gt;
        /// signature DataTemplate accepts; every binding path below resolves against the item the
        /// card is bound to.
        /// </summary>
        private object CreateHistoryItem()
        {
            var itemFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 10),
                CornerRadius = 11f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Dynamic resources: when the HstryFrm keys are replaced in the resource dictionary,
            // the frame takes the new values without being rebuilt.
            itemFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "HstryFrmBgColor");
            itemFrame.SetDynamicResource(Frame.BorderColorProperty, "HstryFrmBorderColor");

            var expander = new Expander();

            var headerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(5, 0),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Row 0 holds the symbol, row 1 holds date, type, profit/loss and arrow, and row 2
            // holds price and amount.
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Example: with 330 units of width and a 100-unit first column, 330 - 100 - 30 leaves
            // 200, so columns 1 and 2 get 100 each.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            // Symbol
            var symbolLabel = CreateHistoryLabel(0, 0, 16, TextAlignment.Center, true);
            // Spanning all four columns centres the symbol across the full card width rather than
            // inside the auto-sized first column.
            Grid.SetColumnSpan(symbolLabel, 4);
            symbolLabel.SetBinding(Label.TextProperty, "SymbolName");
            symbolLabel.SetDynamicResource(Label.TextColorProperty, "HstryContentHeaderTextColor");
            headerGrid.Children.Add(symbolLabel);

            // Date
            var dateLabel = CreateHistoryLabel(1, 0, 14, TextAlignment.Start, false);
            dateLabel.SetBinding(Label.TextProperty, "DateTime");
            dateLabel.SetDynamicResource(Label.TextColorProperty, "HstryContentTextColor");
            headerGrid.Children.Add(dateLabel);

            // Type
            var typeLabel = CreateHistoryLabel(1, 1, 14, TextAlignment.Center, false);
            typeLabel.SetBinding(Label.TextProperty, "FormattedType");
            typeLabel.SetDynamicResource(Label.TextColorProperty, "HstryContentCloseTextColor");
            headerGrid.Children.Add(typeLabel);

            // Profit / loss shown when there is none
            var plHeaderLabel = CreateHistoryLabel(1, 2, 14, TextAlignment.Center, true);
            // This label and plLabel share row 1, column 2. Which one shows depends on HasPL,
            // bound directly on plLabel and through boolConverter here, so both must stay bound to
            // the same property.
            plHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPL", converter: (IValueConverter)FindStaticResource("boolConverter")));
            plHeaderLabel.SetBinding(Label.TextProperty, "FormattedProfitLoss");
            plHeaderLabel.SetDynamicResource(Label.TextColorProperty, "HstryContentHeaderTextColor");
            headerGrid.Children.Add(plHeaderLabel);

            // Profit / loss in its own color
            var plLabel = CreateHistoryLabel(1, 2, 14, TextAlignment.Center, true);
            plLabel.SetBinding(VisualElement.IsVisibleProperty, "HasPL");
            plLabel.SetBinding(Label.TextProperty, "FormattedProfitLoss");
            // Color comes from the item's ProfitColor instead of a theme key, so this label does
            // not follow theme changes.
            plLabel.SetBinding(Label.TextColorProperty, "ProfitColor");
            headerGrid.Children.Add(plLabel);

            // Open and close price
            var priceLabel = CreateHistoryLabel(2, 0, 14, TextAlignment.Start, false);
            priceLabel.SetBinding(Label.TextProperty, "OpenAndClosePrice");
            priceLabel.SetDynamicResource(Label.TextColorProperty, "HstryContentTextColor");
            headerGrid.Children.Add(priceLabel);

            // Amount
            var amountLabel = CreateHistoryLabel(2, 1, 14, TextAlignment.Center, false);
            amountLabel.SetBinding(Label.TextProperty, "FormattedAmount");
            amountLabel.SetDynamicResource(Label.TextColorProperty, "HstryContentTextColor");
            headerGrid.Children.Add(amountLabel);

            // Expand arrow
            var arrowFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 30f,
                HasShadow = false,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40
            };
            Grid.SetRow(arrowFrame, 1);
            Grid.SetColumn(arrowFrame, 3);
            arrowFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentColor");

            var arrowImage = new Image
            {
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFit,
                HeightRequest = 9,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 16
            };
            Grid.SetColumn(arrowImage, 3);
            arrowImage.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentColor");
            arrowImage.SetDynamicResource(Image.SourceProperty, "ic_polygon");

            // Walks up the visual tree to the enclosing Expander and turns the arrow 180 degrees
            // while IsExpanded matches True; the rotation is undone once the condition stops
            // holding.
            var expandedTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            expandedTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
            arrowImage.Triggers.Add(expandedTrigger);

            arrowFrame.Content = arrowImage;
            headerGrid.Children.Add(arrowFrame);

            expander.Header = headerGrid;
            // The expanded body is not built here; the Expander creates it from
            // CreateHistoryItemContent through this template.
            expander.ContentTemplate = new DataTemplate(CreateHistoryItemContent);

            itemFrame.Content = expander;
            return itemFrame;
        }

        /// <summary>
        /// Labels fill horizontally, centre vertically and are bold only when asked. Row and column
        /// are set as Grid attached properties, which take effect once the label is added to a
        /// Grid.
        /// </summary>
        private static Label CreateHistoryLabel(int row, int column, double fontSize, TextAlignment horizontalTextAlignment, bool isBold)
        {
            var label = new Label
            {
                FontSize = fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = horizontalTextAlignment,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            if (isBold)
                label.FontAttributes = FontAttributes.Bold;
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// A key in this view's Resources shadows one with the same key in the application's. The
        /// method returns null when neither dictionary has the key or Application.Current is not
        /// set.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        #endregion
    }
}
