/*
 * Builds one trade row in code as an Expander whose header is a rounded Frame holding a grid with
 * the symbol, the buy/sell text, a net hedge caption and value, the profit or loss, and an arrow
 * image. The symbol, side, net hedge and profit cells each get their own tap recognizer, which
 * runs ShowDetailsCommand from TradesView's binding context with the row's data item as the
 * parameter. Colors and the arrow image come from dynamic resources, so they follow later resource
 * changes. The expander body is deferred to a second DataTemplate, whose loader gets the parent
 * chain with the new template and expander put in front.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;

namespace GarmeNix
{
	public partial class NetTradeView : ContentView
	{
		private sealed partial class ab
		{
			/// <summary>
			/// Builds a fresh expander and control tree on every call. It reads the root and
			/// parentValues fields, so both must be set before the template loads.
			/// </summary>
			internal object LoadDataTemplate()
			{
				Expander expander = new Expander();
				// Looked up once and used as the explicit binding source below, so the command
				// comes from TradesView's context rather than from the row's own context.
				object tradesView = root.FindByName<object>("TradesView");

				// Returns a new recognizer on each call, so each tappable cell gets its own
				// instance instead of sharing one.
				TapGestureRecognizer CreateShowDetailsTap()
				{
					TapGestureRecognizer tap = new TapGestureRecognizer();
					tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowDetailsCommand", source: tradesView));
					// The "." path passes the row's whole data item as the command parameter.
					tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
					return tap;
				}

				Frame frame = new Frame
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0),
					HasShadow = false,
					CornerRadius = 11f,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				// Dynamic resources are looked up by key and re-applied when the resource under
				// that key changes.
				frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "NContentBgColor");
				frame.SetDynamicResource(Frame.BorderColorProperty, "NTContentBorderColor");

				// Two auto-height rows, then two equal star columns for text and an auto-width
				// third column that only the arrow uses. The right padding of 5 keeps the arrow
				// off the frame edge.
				Grid grid = new Grid
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0, 0.0, 5.0, 0.0),
					ColumnSpacing = 10.0,
					RowSpacing = 0.0,
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};

				Label symbolLabel = new Label
				{
					Padding = new Thickness(10.0),
					FontSize = 14.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(symbolLabel, 0);
				Grid.SetColumn(symbolLabel, 0);
				symbolLabel.SetBinding(Label.TextProperty, "SymbolName");
				symbolLabel.SetDynamicResource(Label.TextColorProperty, "NTCuruncyTextColor");
				symbolLabel.GestureRecognizers.Add(CreateShowDetailsTap());
				grid.Children.Add(symbolLabel);

				Label sideLabel = new Label
				{
					Padding = new Thickness(10.0),
					FontSize = 15.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(sideLabel, 0);
				Grid.SetColumn(sideLabel, 1);
				sideLabel.SetBinding(Label.TextProperty, "BuySellDesc");
				sideLabel.SetDynamicResource(Label.TextColorProperty, "NTStatusTextColor");
				sideLabel.GestureRecognizers.Add(CreateShowDetailsTap());
				grid.Children.Add(sideLabel);

				StackLayout netHedgeLayout = new StackLayout
				{
					Padding = new Thickness(10.0),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Orientation = StackOrientation.Horizontal,
					Spacing = 5.0
				};
				Grid.SetRow(netHedgeLayout, 1);
				Grid.SetColumn(netHedgeLayout, 0);
				// The tap is set on the stack layout and not on its two labels, so a tap anywhere
				// in the net hedge cell opens details.
				netHedgeLayout.GestureRecognizers.Add(CreateShowDetailsTap());

				Label netHedgeCaption = new Label
				{
					FontSize = 14.0,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				// The caption is the translated text for the key NetHedge. ProvideValue is given
				// no service provider, and its result is applied as a binding.
				netHedgeCaption.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "NetHedge" }).ProvideValue(null));
				netHedgeCaption.SetDynamicResource(Label.TextColorProperty, "NTNetWorthTextColor");
				netHedgeLayout.Children.Add(netHedgeCaption);

				Label netHedgeValue = new Label
				{
					FontSize = 14.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				netHedgeValue.SetBinding(Label.TextProperty, "NetHedge");
				netHedgeValue.SetDynamicResource(Label.TextColorProperty, "NTNetWorthValueTextColor");
				netHedgeLayout.Children.Add(netHedgeValue);
				grid.Children.Add(netHedgeLayout);

				object priceConverter;
				// Looks in the root view's resources first, then in the application's. If neither
				// holds the key, priceConverter stays null and the profit binding runs without a
				// converter. A value that is not an IValueConverter makes the cast below throw.
				if (!root.Resources.TryGetValue("priceConverter", out priceConverter))
				{
					Application.Current.Resources.TryGetValue("priceConverter", out priceConverter);
				}

				Label profitLabel = new Label
				{
					Padding = new Thickness(10.0),
					FontSize = 16.0,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(profitLabel, 1);
				Grid.SetColumn(profitLabel, 1);
				profitLabel.SetBinding(Label.TextProperty, new Binding("ProfitLoss", converter: (IValueConverter)priceConverter));
				// The text color is bound to the item itself, so it changes per row with the
				// item's ProfitColor.
				profitLabel.SetBinding(Label.TextColorProperty, "ProfitColor");
				profitLabel.GestureRecognizers.Add(CreateShowDetailsTap());
				grid.Children.Add(profitLabel);

				Image arrowImage = new Image
				{
					Margin = new Thickness(5.0, 0.0, 7.0, 0.0),
					Aspect = Aspect.AspectFit,
					BackgroundColor = Color.Transparent,
					HeightRequest = 16.0,
					WidthRequest = 15.0,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				Grid.SetRow(arrowImage, 0);
				// Spans both rows so the arrow is centred vertically beside both lines of text.
				Grid.SetRowSpan(arrowImage, 2);
				Grid.SetColumn(arrowImage, 2);
				arrowImage.SetDynamicResource(Image.SourceProperty, "ic_polygon");
				// Finds the nearest Expander ancestor and watches its IsExpanded. While it
				// matches, the arrow is rotated 180 degrees. When it stops matching, the setter is
				// undone and the rotation returns to its default.
				DataTrigger expandedTrigger = new DataTrigger(typeof(Image))
				{
					Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
					Value = "True"
				};
				expandedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.RotationProperty,
					Value = 180.0
				});
				arrowImage.Triggers.Add(expandedTrigger);
				grid.Children.Add(arrowImage);

				// A 1-wide bar pushed to the end of column 0 and spanning both rows draws the
				// vertical divider between the first two columns.
				BoxView firstColumnSeparator = new BoxView
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Opacity = 1.0,
					VerticalOptions = LayoutOptions.FillAndExpand,
					WidthRequest = 1.0
				};
				Grid.SetRow(firstColumnSeparator, 0);
				Grid.SetRowSpan(firstColumnSeparator, 2);
				Grid.SetColumn(firstColumnSeparator, 0);
				firstColumnSeparator.SetDynamicResource(BoxView.ColorProperty, "NTContentBorderColor");
				grid.Children.Add(firstColumnSeparator);

				BoxView secondColumnSeparator = new BoxView
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					WidthRequest = 1.0
				};
				Grid.SetRow(secondColumnSeparator, 0);
				Grid.SetRowSpan(secondColumnSeparator, 2);
				Grid.SetColumn(secondColumnSeparator, 1);
				secondColumnSeparator.SetDynamicResource(BoxView.ColorProperty, "NTContentBorderColor");
				grid.Children.Add(secondColumnSeparator);

				// Placed at the top of row 1 across columns 0 and 1 only, so the horizontal
				// divider stops short of the arrow column.
				BoxView rowSeparator = new BoxView
				{
					HeightRequest = 1.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(rowSeparator, 1);
				Grid.SetColumn(rowSeparator, 0);
				Grid.SetColumnSpan(rowSeparator, 2);
				rowSeparator.SetDynamicResource(BoxView.ColorProperty, "NTContentBorderColor");
				grid.Children.Add(rowSeparator);

				frame.Content = grid;
				expander.Header = frame;

				DataTemplate contentTemplate = new DataTemplate();
				// Builds the parent chain for the content loader. For example, three parent values
				// give an array of five: slots 2 to 4 take the copied values, slot 0 holds the
				// content template and slot 1 holds the expander.
				object[] templateParents = new object[parentValues.Length + 2];
				Array.Copy(parentValues, 0, templateParents, 2, parentValues.Length);
				templateParents[0] = contentTemplate;
				templateParents[1] = expander;
				// The second loader gets the extended chain and the same root. The content
				// template calls its LoadDataTemplate whenever content is needed.
				ac contentLoader = new ac();
				contentLoader.parentValues = templateParents;
				contentLoader.root = root;
				((IDataTemplate)contentTemplate).LoadTemplate = new Func<object>(contentLoader.LoadDataTemplate);
				// Only the header is built now; the body comes from this template.
				expander.ContentTemplate = contentTemplate;
				return expander;
			}
		}
	}
}
