/*
 * Builds the details panel for an open position in code: a scale-on-touch effects view, rounded at
 * the bottom, holding a two-column grid of five caption and value label pairs. Captions come from
 * translation keys, values from bindings on the inherited binding context, and colors from dynamic
 * resources. Shared helpers create each label and place it in its row and column. Commission and
 * interest go through a converter that is looked up first in the view's own resources, then in the
 * application's.
 */
using System.Runtime.CompilerServices;
using Syncfusion.XForms.EffectsView;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class NetTradeView : ContentView
    {
        // Content of the details template shown for an OpenPosition.
        private View CreatePositionDetailsView()
        {
            var effectsView = new SfEffectsView
            {
                Margin = new Thickness(10, 0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(0, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Scale,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A dynamic resource keeps the background in step with later changes to this resource
            // key, for example when the theme changes.
            effectsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "NTExpanderBgColor");

            var grid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(20, 10),
                ColumnSpacing = 10,
                RowSpacing = 5
            };
            // Five auto-height rows, one per caption and value pair, so the row indexes passed to
            // the helpers below run from 0 to 4.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Two equal star columns split the width in half, with captions in column 0 and values
            // in column 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.Children.Add(CreateCaptionLabel(0, "AmountNT"));
            grid.Children.Add(CreateValueLabel(0, new Binding("FormattedAmount")));

            grid.Children.Add(CreateCaptionLabel(1, "AvgOpenPrice"));
            grid.Children.Add(CreateValueLabel(1, new Binding("FormattedOpenPrice")));

            grid.Children.Add(CreateCaptionLabel(2, "CurrentPrice"));
            grid.Children.Add(CreateValueLabel(2, new Binding("FormattedCurrrentPrice")));

            grid.Children.Add(CreateCaptionLabel(3, "CommissionNT"));
            // The converter is resolved once, when this method runs, so the resource must already
            // be registered by then. If FindConverter returns null, the binding shows the
            // unconverted value.
            grid.Children.Add(CreateValueLabel(3, new Binding("Commission", converter: FindConverter("commissiontostring"))));

            grid.Children.Add(CreateCaptionLabel(4, "InterestNT"));
            grid.Children.Add(CreateValueLabel(4, new Binding("Interest", converter: FindConverter("commissiontostring"))));

            effectsView.Content = grid;
            return effectsView;
        }

        private static Label CreateCaptionLabel(int row, string textKey)
        {
            var label = CreateDetailLabel(row, 0);
            // ProvideValue returns a binding rather than a fixed string, so the caption text is
            // resolved through the localization binding.
            label.SetBinding(Label.TextProperty, new TranslateExtension { Text = textKey }.ProvideValue(null));
            label.SetDynamicResource(Label.TextColorProperty, "NTExpanderTextColor");
            return label;
        }

        private static Label CreateValueLabel(int row, BindingBase textBinding)
        {
            var label = CreateDetailLabel(row, 1);
            label.SetBinding(Label.TextProperty, textBinding);
            label.SetDynamicResource(Label.TextColorProperty, "NTExpanderTextValueColor");
            return label;
        }

        /// <summary>
        /// Gives caption and value labels the same font and alignment. Row and column are set as
        /// Grid attached properties, which take effect once the label is added to a Grid.
        /// </summary>
        private static Label CreateDetailLabel(int row, int column)
        {
            var label = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        private IValueConverter FindConverter(string key)
        {
            // Local resources are checked first, so a local entry overrides an application-wide
            // one. A found entry that is not an IValueConverter yields null and does not fall
            // through to the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            // The key is missing from both dictionaries.
            return null;
        }
    }
}
