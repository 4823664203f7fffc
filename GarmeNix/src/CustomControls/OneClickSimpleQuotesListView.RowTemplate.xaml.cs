/*
 * Builds in code the visual tree for one row of the one-click quote list. The row is a rounded
 * frame holding a five-column grid: a favourite toggle, the bid price with a sell button, the
 * symbol name, the ask price with a buy or buy-fixing button, and a column of status icons with a
 * drag handle. LoadDataTemplate creates a fresh tree on every call and returns the frame as the
 * template root. Controls read the row item through bindings on Value.*, while their commands come
 * from the binding context of an enclosing list located by FindByName. FindByName and FindResource
 * both search parentValues, so that array must be assigned before LoadDataTemplate runs.
 */
namespace GarmeNix.CustomControls
{
    using FFImageLoading.Forms;
    using Syncfusion.ListView.XForms;
    using Syncfusion.XForms.Border;
    using Syncfusion.XForms.Buttons;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class OneClickSimpleQuotesListView : ContentView
    {
        private sealed partial class RowLoader
        {
            /// <summary>
            /// Objects around the template, searched in array order by FindByName and FindResource,
            /// where the first match wins. Both methods enumerate it with no null check, so a null
            /// array makes them throw.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a new Frame on each call, so every realized row gets its own controls. Rows
            /// share only what is looked up by key or by name through parentValues.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Frame frame = new Frame();
                // The row gets its own name scope, so names registered here stay apart from those
                // of other rows and of the host.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(frame, nameScope);
                ((INameScope)nameScope).RegisterName("frame1", frame);
                // Keeps any StyleId already present. On a new Frame it is normally null, so it
                // becomes the registered name.
                if (frame.StyleId == null)
                {
                    frame.StyleId = "frame1";
                }

                // The scope created above holds only frame1, so this lookup falls through to
                // parentValues and returns the first enclosing scope's match, or null when no
                // scope knows the name.
                object quoteList = FindByName(nameScope, "oneClickTradingQuoteList");

                frame.HasShadow = false;
                frame.Margin = new Thickness(0d);
                frame.Padding = new Thickness(5d, 10d);
                // Dynamic resources are resolved by key and reapplied whenever the resource under
                // that key is replaced, so colour changes reach rows already on screen.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "AdvFrmBgColor");
                frame.SetDynamicResource(Frame.BorderColorProperty, "AdvFrmBorderColor");
                frame.CornerRadius = 10f;
                frame.HorizontalOptions = LayoutOptions.FillAndExpand;
                frame.VerticalOptions = LayoutOptions.FillAndExpand;

                Grid grid = new Grid
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    ColumnSpacing = 5d,
                    RowSpacing = 0d
                };
                // Columns are 0 favourite, 1 sell, 2 name, 3 buy and 4 status. Auto columns take
                // their content's width and the three Star columns split the rest equally. For
                // example, a width of 340 less 20 for the four 5-unit gaps and 60 for the Auto
                // columns leaves 260, about 86.7 per Star column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Favourite toggle
                ImageButton favoriteButton = new ImageButton
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(4d),
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 27d,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "ic_star_transparant",
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = 27d
                };
                Grid.SetColumn(favoriteButton, 0);
                // The command is read from the list's BindingContext rather than from the row, so
                // one handler serves every row. The "." parameter binding passes the row's own
                // binding context, telling the handler which row was tapped.
                favoriteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.FavoriteButtonCommand", source: quoteList));
                favoriteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // Swaps the transparent star for the filled icon while the bound Value.IsFavorite
                // matches the trigger value. When the match ends, the trigger restores the
                // original Source.
                DataTrigger favoriteTrigger = new DataTrigger(typeof(ImageButton))
                {
                    Binding = new Binding("Value.IsFavorite"),
                    Value = "True"
                };
                favoriteTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("ic_start") });
                favoriteButton.Triggers.Add(favoriteTrigger);
                grid.Children.Add(favoriteButton);

                // Bid price and sell button
                StackLayout sellLayout = new StackLayout
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 7d
                };
                Grid.SetColumn(sellLayout, 1);

                Label bidLabel = new Label
                {
                    FontSize = 16d,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Text and colour both come from the row item, so the price and its colour follow
                // the item whenever it raises change notifications for these properties.
                bidLabel.SetBinding(Label.TextProperty, new Binding("Value.FormattedBidWithSpread"));
                bidLabel.SetBinding(Label.TextColorProperty, new Binding("Value.BidProMWBgColor"));
                sellLayout.Children.Add(bidLabel);

                // A height of 37 plus the 5-unit top and bottom margins gives the button a 47-unit
                // slot in the stack.
                SfButton sellButton = new SfButton
                {
                    Margin = new Thickness(0d, 5d),
                    HeightRequest = 37d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                sellButton.SetDynamicResource(SfButton.BackgroundColorProperty, "AdvBtnBuyerColor");
                sellButton.SetDynamicResource(SfButton.BorderColorProperty, "AdvBtnBuyerColor");
                sellButton.SetValue(SfButton.BorderWidthProperty, 0.5);
                sellButton.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.SellButtonCommand", source: quoteList));
                sellButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                // The corner radius is a Thickness holding one value per corner, so 7 on each
                // rounds all four corners equally.
                sellButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(7d));
                sellButton.SetValue(SfButton.HorizontalTextAlignmentProperty, TextAlignment.Center);
                // Enablement passes Value.SellButtonDisabled through the boolConverter resource
                // found by FindResource. If that key is missing or its value is not an
                // IValueConverter, the as-cast yields null and the raw value is bound with no
                // conversion.
                sellButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("Value.SellButtonDisabled", converter: FindResource("boolConverter") as IValueConverter));
                // TranslateExtension yields a binding rather than a string, so the caption is
                // bound to the localized text for the key SELL instead of being fixed when the row
                // is built.
                sellButton.SetBinding(SfButton.TextProperty, new TranslateExtension { Text = "SELL" }.ProvideValue(null));
                sellButton.SetDynamicResource(SfButton.TextColorProperty, "AdvBtnBuyerTextColor");
                sellButton.SetValue(SfButton.VerticalTextAlignmentProperty, TextAlignment.Center);
                sellLayout.Children.Add(sellButton);
                grid.Children.Add(sellLayout);

                // Symbol name
                StackLayout nameLayout = new StackLayout
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d, 5d, 0d, 0d),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 7d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(nameLayout, 2);

                Label nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13d,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Value.Name"));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "AdvCuruncyTextColor");
                nameLayout.Children.Add(nameLabel);
                grid.Children.Add(nameLayout);

                // Ask price and buy buttons
                StackLayout buyLayout = new StackLayout
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 7d
                };
                Grid.SetColumn(buyLayout, 3);

                Label askLabel = new Label
                {
                    FontSize = 16d,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                askLabel.SetBinding(Label.TextProperty, new Binding("Value.FormattedAskWithSpread"));
                askLabel.SetBinding(Label.TextColorProperty, new Binding("Value.AskProMWBgColor"));
                buyLayout.Children.Add(askLabel);

                SfButton buyButton = new SfButton
                {
                    Margin = new Thickness(0d, 5d),
                    HeightRequest = 37d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                buyButton.SetDynamicResource(SfButton.BackgroundColorProperty, "AdvBtnBuyerColor");
                buyButton.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.BuyButtonCommand", source: quoteList));
                buyButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                buyButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(7d));
                buyButton.SetValue(SfButton.HorizontalTextAlignmentProperty, TextAlignment.Center);
                buyButton.SetBinding(SfButton.TextProperty, new TranslateExtension { Text = "BUY" }.ProvideValue(null));
                buyButton.SetDynamicResource(SfButton.TextColorProperty, "AdvBtnBuyerTextColor");
                buyButton.SetValue(SfButton.VerticalTextAlignmentProperty, TextAlignment.Center);
                // The buy and buy-fixing buttons share one stack and hide each other through
                // Value.BuyText. "BuyFixing" hides this button and "BUY" hides the next one. Any
                // other value, including null, matches neither trigger, so both stay visible.
                DataTrigger buyTrigger = new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("Value.BuyText"),
                    Value = "BuyFixing"
                };
                buyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                buyButton.Triggers.Add(buyTrigger);
                buyLayout.Children.Add(buyButton);

                SfButton buyFixingButton = new SfButton
                {
                    Margin = new Thickness(0d, 5d),
                    HeightRequest = 37d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                buyFixingButton.SetDynamicResource(SfButton.BackgroundColorProperty, "AdvBtnBuyerColor");
                // Sends the same command and parameter as the plain buy button, so the handler
                // sees only the row item and cannot tell which of the two was tapped.
                buyFixingButton.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.BuyButtonCommand", source: quoteList));
                buyFixingButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                buyFixingButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(7d));
                buyFixingButton.SetValue(SfButton.HorizontalTextAlignmentProperty, TextAlignment.Center);
                buyFixingButton.SetBinding(SfButton.TextProperty, new TranslateExtension { Text = "BuyFixing" }.ProvideValue(null));
                buyFixingButton.SetDynamicResource(SfButton.TextColorProperty, "AdvBtnBuyerTextColor");
                buyFixingButton.SetValue(SfButton.VerticalTextAlignmentProperty, TextAlignment.Center);
                DataTrigger buyFixingTrigger = new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("Value.BuyText"),
                    Value = "BUY"
                };
                buyFixingTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                buyFixingButton.Triggers.Add(buyFixingTrigger);
                buyLayout.Children.Add(buyFixingButton);
                grid.Children.Add(buyLayout);

                // Status icons and drag handle
                Grid statusGrid = new Grid
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(5d, 0d),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 20d
                };
                Grid.SetColumn(statusGrid, 4);
                // Three rows: the closed icon on top, the ellipsis and drag handle sharing the
                // stretching middle row, and the locked icon at the bottom. A hidden image takes
                // no part in layout, so its Auto row collapses.
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                CachedImage closedImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 21d
                };
                Grid.SetRow(closedImage, 0);
                // Shown only while Value.SymbolIsClosed is true. The image is set through
                // SetDynamicResource, so ic_moon is a resource key.
                closedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value.SymbolIsClosed"));
                closedImage.SetDynamicResource(CachedImage.SourceProperty, "ic_moon");
                statusGrid.Children.Add(closedImage);

                CachedImage ellipsisImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 14d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 12d
                };
                Grid.SetRow(ellipsisImage, 1);
                // Appearance comes wholly from the icon_ellips style resource, and no Source is
                // set here.
                ellipsisImage.SetDynamicResource(VisualElement.StyleProperty, "icon_ellips");
                statusGrid.Children.Add(ellipsisImage);

                DragIndicatorView dragIndicator = new DragIndicatorView
                {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Shares row 1 with the ellipsis and, being added later, is layered above it.
                // Touches in the middle row therefore reach the drag handle, while the ellipsis
                // shows through its transparent background.
                Grid.SetRow(dragIndicator, 1);
                // Links the handle to the enclosing list so that dragging it acts on this row
                // within that list. The cast passes null through unchanged but throws
                // InvalidCastException if the named element is not an SfListView.
                dragIndicator.ListView = (SfListView)quoteList;
                dragIndicator.VerticalOptions = LayoutOptions.FillAndExpand;
                dragIndicator.WidthRequest = 20d;
                statusGrid.Children.Add(dragIndicator);

                CachedImage lockedImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 18d,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 19d
                };
                Grid.SetRow(lockedImage, 2);
                // Shown only while Value.SymbolIsLocked is true, and it works independently of the
                // closed icon, so both may show at once.
                lockedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value.SymbolIsLocked"));
                lockedImage.SetDynamicResource(CachedImage.SourceProperty, "ic_lock");
                statusGrid.Children.Add(lockedImage);
                grid.Children.Add(statusGrid);

                frame.Content = grid;
                // The frame is the template root, returned typed as object.
                return frame;
            }

            /// <summary>
            /// Looks up a name first in the given template scope, then in the name scope of each
            /// BindableObject in parentValues, in order, returning the first non-null hit. Entries
            /// that are not BindableObjects, or that have no scope, are skipped. A null result
            /// means no scope knows the name.
            /// </summary>
            private object FindByName(INameScope templateScope, string name)
            {
                object found = templateScope.FindByName(name);
                if (found != null)
                {
                    return found;
                }
                foreach (object value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        found = scope?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Looks up a resource key in the Resources of each VisualElement in parentValues, in
            /// order, then in the application's resources. The first hit wins, so a key defined on
            /// an enclosing element shadows an application-level one.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object resource))
                    {
                        return resource;
                    }
                }
                // The null-conditional access ends the search with null instead of throwing when
                // there is no current application or it has no resources.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appResource))
                {
                    return appResource;
                }
                // Reached when no dictionary holds the key, and callers must allow for a null
                // result.
                return null;
            }
        }
    }
}
