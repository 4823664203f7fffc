/*
 * Builds the header row of the advanced-mode list in code: a square-cornered Frame holding a
 * five-column Grid with three bold, translated captions ("Symbol", "BID", "ASK") in the middle
 * columns. Colours come from dynamic resources, so they follow resource changes at runtime. A tap
 * anywhere on the grid is forwarded to root's TapGestureRecognizer_Tapped_1 handler.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarmeNix.CustomControls
{
    public partial class SimpleListViewAdvanceMode : ContentView
    {
	private sealed partial class HeaderLoader
	{
		/// <summary>
		/// Creates a new view tree on every call, so no header instance shares views with another;
		/// the result is returned as object.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var __dataTemplateRootObject = new Frame();
			// Gives the template root its own name scope, so element names inside it are resolved
			// apart from those of the page.
			NameScope.SetNameScope(__dataTemplateRootObject, new NameScope());
			{
				Grid _Grid_1 = new Grid{Margin = new Thickness(0),Padding = new Thickness(10)};
				// A dynamic resource rather than a fixed value, so the background updates when the
				// "AdvHorHeadBgColor" entry changes.
				_Grid_1.SetDynamicResource(VisualElement.BackgroundColorProperty, "AdvHorHeadBgColor");
				_Grid_1.ColumnSpacing = 5;
				    // Star total is 0.2+1+1+1+0.2 = 3.4, so each middle column gets 1/3.4 (about
				    // 29%) of the width left after the four 5-unit gaps, and each edge column gets
				    // about 6%.
				    _Grid_1.ColumnDefinitions.Add(new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.2*") });
					_Grid_1.ColumnDefinitions.Add(new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
					_Grid_1.ColumnDefinitions.Add(new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
					_Grid_1.ColumnDefinitions.Add(new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
					_Grid_1.ColumnDefinitions.Add(new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.2*") });
				var _TapGestureRecognizer_1 = new TapGestureRecognizer();
				// The recognizer sits on the whole grid, so taps on the empty edge columns and
				// padding also reach the handler.
				_TapGestureRecognizer_1.Tapped += 
				root.TapGestureRecognizer_Tapped_1;
				_Grid_1.GestureRecognizers.Add(_TapGestureRecognizer_1);
				{
					Label _Label_2 = new Label{FontAttributes = FontAttributes.Bold,FontSize = 16,HorizontalOptions = LayoutOptions.Start,HorizontalTextAlignment = TextAlignment.Start,VerticalOptions = LayoutOptions.CenterAndExpand,VerticalTextAlignment = TextAlignment.Center};
					// SetBinding needs a binding, so the translated caption is bound rather than
					// copied and can follow the current translation.
					_Label_2.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Symbol" }.ProvideValue(null));
					_Label_2.SetDynamicResource(Label.TextColorProperty, "AdvHorHeadTextColor");
					// Captions use columns 1 to 3; columns 0 and 4 stay empty as side gutters.
					_Label_2.SetValue(Grid.ColumnProperty, 1);
					_Grid_1.Children.Add(_Label_2);
				}
				{
					Label _Label_3 = new Label{FontAttributes = FontAttributes.Bold,FontSize = 16,HorizontalOptions = LayoutOptions.CenterAndExpand,HorizontalTextAlignment = TextAlignment.Center,VerticalOptions = LayoutOptions.Center,VerticalTextAlignment = TextAlignment.Center};
					_Label_3.SetBinding(Label.TextProperty, new TranslateExtension { Text = "BID" }.ProvideValue(null));
					_Label_3.SetDynamicResource(Label.TextColorProperty, "AdvHorHeadTextColor");
					_Label_3.SetValue(Grid.ColumnProperty, 2);
					_Grid_1.Children.Add(_Label_3);
				}
				{
					Label _Label_4 = new Label{FontAttributes = FontAttributes.Bold,FontSize = 16,HorizontalOptions = LayoutOptions.CenterAndExpand,HorizontalTextAlignment = TextAlignment.Center,VerticalOptions = LayoutOptions.CenterAndExpand,VerticalTextAlignment = TextAlignment.Center};
					_Label_4.SetBinding(Label.TextProperty, new TranslateExtension { Text = "ASK" }.ProvideValue(null));
					_Label_4.SetDynamicResource(Label.TextColorProperty, "AdvHorHeadTextColor");
					_Label_4.SetValue(Grid.ColumnProperty, 3);
					_Grid_1.Children.Add(_Label_4);
				}
				__dataTemplateRootObject.SetValue(ContentView.ContentProperty, _Grid_1);
			}
			// Zero radius, margin and padding leave the grid's 10-unit padding as the only inset
			// around the captions.
			__dataTemplateRootObject.SetValue(Frame.CornerRadiusProperty, 0.0f);
			__dataTemplateRootObject.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
			__dataTemplateRootObject.SetValue(View.MarginProperty, new Thickness (0));
			__dataTemplateRootObject.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
			__dataTemplateRootObject.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness (0));
			return __dataTemplateRootObject;
		}
	}
    }
}
