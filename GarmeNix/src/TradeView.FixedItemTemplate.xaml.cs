/*
 * Builds in code the view for one item of a fixed-order list: a themed Frame around a Community
 * Toolkit Expander. The Expander's header shows the symbol, the remaining amount and the open
 * price, plus an arrow that turns when the Expander opens, and its body lists four captioned
 * detail rows. LoadDataTemplate is the entry point and reads the shared parentValues array twice:
 * once to find the element named "fixedList", whose view model supplies the tap command, and once
 * per resource lookup before it falls back to application resources. parentValues must be assigned
 * before LoadDataTemplate runs, because both foreach loops read it directly. The static helpers
 * each build one label and place it in a fixed grid cell.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;


using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using GarmeNix.ViewModels;
using GarmeNix.CustomControls;

namespace GarmeNix
{
    public partial class TradeView : ContentView
    {
        private sealed partial class FixedListItemTemplate
        {
            /// <summary>
            /// Candidate ancestors, searched in array order by FindFixedList and FindResource.
            /// Entries that are not an Element (or a VisualElement, for resources) are skipped.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call returns a fresh StackLayout tree. Every data binding uses a relative path,
            /// so it resolves against the item object that the list sets as the BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Looked up once so that all three tap recognizers bind to the same source. A null
                // result is passed on unchanged as the binding source.
                var fixedList = FindFixedList();

                var symbolLabel = new Label
                {
                    Margin = new Thickness(5, 0, 8, 0),
                    Padding = new Thickness(0, 0, 10, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Calibrilight",
                    FontSize = 16
                };
                symbolLabel.SetBinding(Label.TextProperty, new Binding("SymbolName"));
                symbolLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentHeaderTextColor");
                // Only the symbol, remaining-amount and open-price labels get a recognizer; the
                // arrow and the empty grid space carry none.
                symbolLabel.GestureRecognizers.Add(CreateDetailsTap(fixedList));
                Grid.SetRow(symbolLabel, 0);
                Grid.SetColumn(symbolLabel, 0);

                var remainingAmountLabel = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    FontSize = 13
                };
                // If the converter key is found neither on a parent nor on the application,
                // FindResource returns null, the `as` cast stays null, and the binding shows the
                // raw value.
                remainingAmountLabel.SetBinding(Label.TextProperty, new Binding("FormattedRemainingAmount",
                    converter: FindResource("RemainingAmountwithDescConverter") as IValueConverter));
                remainingAmountLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");
                remainingAmountLabel.GestureRecognizers.Add(CreateDetailsTap(fixedList));
                Grid.SetRow(remainingAmountLabel, 1);
                Grid.SetColumn(remainingAmountLabel, 0);
                // Spanning columns 0 and 1 lets the amount text run past the Auto-width symbol
                // column into the first star column.
                Grid.SetColumnSpan(remainingAmountLabel, 2);

                var openPriceLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Calibrilight",
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                openPriceLabel.SetBinding(Label.TextProperty, new Binding("FormattedOpenPrice"));
                openPriceLabel.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");
                openPriceLabel.GestureRecognizers.Add(CreateDetailsTap(fixedList));
                // No row is set, so the label sits in row 0 beside the symbol.
                Grid.SetColumn(openPriceLabel, 2);

                var arrowImage = new Image
                {
                    Margin = new Thickness(0, 0, 4, 0),
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Taken from a dynamic resource, so a change to the resource dictionary swaps the
                // icon at runtime.
                arrowImage.SetDynamicResource(Image.SourceProperty, "ic_polygon");
                // Watches IsExpanded on the nearest ancestor Expander. While it matches "True",
                // the setter turns the arrow 180 degrees; when it stops matching, the trigger
                // removes the setter and the rotation returns to its earlier value.
                var expandedTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsExpanded",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Xamarin.CommunityToolkit.UI.Views.Expander))),
                    Value = "True"
                };
                expandedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.RotationProperty,
                    Value = 180d
                });
                arrowImage.Triggers.Add(expandedTrigger);
                Grid.SetRow(arrowImage, 0);
                // Spanning rows 0 and 1 keeps the arrow level with both the symbol line and the
                // amount line.
                Grid.SetRowSpan(arrowImage, 2);
                Grid.SetColumn(arrowImage, 3);

                // Columns: Auto for the symbol, two star columns that share the remaining width
                // equally, and a fixed 20-unit column that holds the arrow.
                var headerGrid = new Grid
                {
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) },
                    }
                };
                headerGrid.Children.Add(symbolLabel);
                headerGrid.Children.Add(remainingAmountLabel);
                headerGrid.Children.Add(openPriceLabel);
                headerGrid.Children.Add(arrowImage);

                // The negative horizontal margin of 30 pulls the divider beyond the details grid's
                // own edges, so it reaches further across the card than the rows below it.
                var line = new BoxView
                {
                    Margin = new Thickness(-30, 0),
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                line.SetDynamicResource(BoxView.ColorProperty, "TrdLineColor");
                Grid.SetRow(line, 0);
                Grid.SetColumn(line, 0);
                Grid.SetColumnSpan(line, 4);

                var detailsGrid = new Grid
                {
                    Margin = new Thickness(5, 0),
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                    }
                };
                // Row 0 holds the divider. Rows 1 to 4 each get a caption in column 0, a colon in
                // column 1 and a bound value in column 2, so the add order does not affect
                // placement.
                detailsGrid.Children.Add(line);
                detailsGrid.Children.Add(CreateCaptionLabel("OrderID", 1));
                detailsGrid.Children.Add(CreateCaptionLabel("Amount", 2));
                detailsGrid.Children.Add(CreateCaptionLabel("DateTime", 3));
                detailsGrid.Children.Add(CreateCaptionLabel("Comment", 4));
                detailsGrid.Children.Add(CreateSeparatorLabel(1));
                detailsGrid.Children.Add(CreateSeparatorLabel(2));
                detailsGrid.Children.Add(CreateSeparatorLabel(3));
                detailsGrid.Children.Add(CreateSeparatorLabel(4));
                detailsGrid.Children.Add(CreateValueLabel("Id", 1, LayoutOptions.Fill));
                detailsGrid.Children.Add(CreateValueLabel("FormattedAmount", 2, LayoutOptions.End));
                detailsGrid.Children.Add(CreateValueLabel("Time", 3, LayoutOptions.End));
                detailsGrid.Children.Add(CreateValueLabel("Note", 4, LayoutOptions.End));

                // The header stays visible and toggles the visibility of the details grid.
                var expander = new Xamarin.CommunityToolkit.UI.Views.Expander
                {
                    Header = headerGrid,
                    Content = detailsGrid
                };

                var frame = new Frame
                {
                    Margin = 0,
                    Padding = 10,
                    CornerRadius = 11,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = expander
                };
                // Both colours are dynamic resources, so theme dictionaries can restyle the card
                // without rebuilding it.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "TrdFrmBgColor");
                frame.SetDynamicResource(Frame.BorderColorProperty, "TrdFrmBorderColor");

                var root = new StackLayout();
                root.Children.Add(frame);
                return root;
            }

            /// <summary>
            /// The command is resolved on the list element's BindingContext, not on the item,
            /// through the path "BindingContext.ShowFixedDetailsCommand" with fixedList as source.
            /// The parameter path "." binds to the label's own BindingContext, which is the item,
            /// so the command receives the item that was tapped.
            /// </summary>
            private static TapGestureRecognizer CreateDetailsTap(object fixedList)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowFixedDetailsCommand", source: fixedList));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                return tap;
            }

            /// <summary>
            /// The caption text comes from a translation binding built from the key, not from a
            /// literal string. For example, "OrderID" becomes whatever TranslateExtension provides
            /// for that key.
            /// </summary>
            private static Label CreateCaptionLabel(string key, int row)
            {
                var label = new Label
                {
                    Margin = new Thickness(1),
                    FontFamily = "Calibrilight",
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                label.SetBinding(Label.TextProperty, Translate(key));
                label.SetDynamicResource(Label.TextColorProperty, "TrdSubContentTextColor");
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 0);
                return label;
            }

            /// <summary>
            /// Fixed ":" text, centred in column 1 between caption and value.
            /// </summary>
            private static Label CreateSeparatorLabel(int row)
            {
                var label = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = ":",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetDynamicResource(Label.TextColorProperty, "TrdSubContentTextColor");
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 1);
                return label;
            }

            /// <summary>
            /// Text is always end-aligned, but the caller chooses the horizontal layout: Fill for
            /// the Id row and End for the other three.
            /// </summary>
            private static Label CreateValueLabel(string path, int row, LayoutOptions horizontalOptions)
            {
                var label = new Label
                {
                    Margin = new Thickness(1),
                    FontFamily = "Calibrilight",
                    FontSize = 15,
                    HorizontalOptions = horizontalOptions,
                    HorizontalTextAlignment = TextAlignment.End
                };
                label.SetBinding(Label.TextProperty, new Binding(path));
                label.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 2);
                return label;
            }

            private static BindingBase Translate(string key)
            {
                // Calls the markup extension directly with a null service provider. This relies on
                // TranslateExtension not needing a provider to build its binding.
                return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
            }

            /// <summary>
            /// Returns the first match found by FindByName on each parent element, in parentValues
            /// order. Returns null when no entry is an Element with a "fixedList" name in scope.
            /// </summary>
            private object FindFixedList()
            {
                foreach (var value in parentValues)
                {
                    if (value is Element element && element.FindByName("fixedList") is object found)
                        return found;
                }
                return null;
            }

            /// <summary>
            /// The first parent VisualElement whose non-null Resources contains the key wins, so
            /// nearer entries placed earlier override later ones.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                // Falls back to application resources. The method returns null when there is no
                // current Application or when the key is absent there too.
                var appResources = Application.Current?.Resources;
                return appResources != null && appResources.TryGetValue(key, out var appResource) ? appResource : null;
            }
        }
    }
}
