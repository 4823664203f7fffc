/*
 * Builds the quotes list in code. It registers colors, converters and a button style whose normal
 * colors follow the light or dark theme and whose disabled state turns gray, then shows a
 * multi-select SfListView sorted by Value.AllIndex, with a new QuoteViewModel as context.
 */
using System.Reflection;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using GarmeNix.Converters;
using GarmeNix.ViewModels;

namespace GarmeNix.CustomControls
{
	public partial class OneClickQuotesListView : ContentView
	{
		public OneClickQuotesListView ()
		{
			InitializeComponent ();
		}

		private void InitializeComponent()
		{
			var quoteViewModel = new QuoteViewModel();

			var resources = new ResourceDictionary();
			Resources = resources;
			resources.Add("LocalOrangeColor", Color.FromRgb(254, 90, 0));
			resources.Add("LocalGreyColor", Color.FromRgb(94, 94, 94));
			resources.Add("LocalYellowColor", Color.FromRgb(254, 194, 0));
			resources.Add("LocalBlueColor", Color.FromRgb(0, 146, 254));
			resources.Add("decimaltostring", new AmountsConverter());
			resources.Add("commissiontostring", new CommisionToString());
			resources.Add("priceConverter", new PriceConverter());
			resources.Add("boolConverter", new InverseBoolConverter());

			var normalState = new VisualState { Name = "Normal" };
			var normalBackground = new Setter { Property = VisualElement.BackgroundColorProperty };
			normalBackground.Value = CreateThemeBinding(normalBackground, "LightBackgroundColor", "DarkBackgroundColor");
			normalState.Setters.Add(normalBackground);
			var normalText = new Setter { Property = Button.TextColorProperty };
			normalText.Value = CreateThemeBinding(normalText, "DefaultBlackColor", "DefaultWhiteColor");
			normalState.Setters.Add(normalText);

			var disabledState = new VisualState { Name = "Disabled" };
			disabledState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			disabledState.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.Gray });
			disabledState.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Gray });

			var commonStates = new VisualStateGroup { Name = "CommonStates" };
			commonStates.States.Add(normalState);
			commonStates.States.Add(disabledState);

			var buttonStyle = new Style(typeof(Button));
			buttonStyle.Setters.Add(new Setter
			{
				Property = VisualStateManager.VisualStateGroupsProperty,
				Value = new VisualStateGroupList { commonStates }
			});
			resources.Add(buttonStyle);

			FlowDirection = FlowDirection.LeftToRight;
			BindingContext = quoteViewModel;

			oneClickTradingQuoteList = new SfListView
			{
				StyleId = "oneClickTradingQuoteList",
				AutoFitMode = AutoFitMode.None,
				SwipeOffset = 290,
				SwipeThreshold = 140,
				AllowSwiping = false,
				ItemSize = 160,
				DragStartMode = DragStartMode.OnHold | DragStartMode.OnDragIndicator,
				IsScrollBarVisible = false,
				IsScrollingEnabled = true,
				ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.CreateNewTemplate,
				ItemsSourceChangeCachingStrategy = ItemsSourceChangeCachingStrategy.ReloadItems,
				BackgroundColor = Color.FromRgba(128, 128, 128, 51),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ItemSpacing = new Thickness(6),
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			oneClickTradingQuoteList.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
			oneClickTradingQuoteList.SetValue(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ListView.IsFastScrollEnabledProperty, false);
			oneClickTradingQuoteList.SwipeReset += oneClickTradingQuoteList_SwipeReset;
			oneClickTradingQuoteList.SwipeStarted += oneClickTradingQuoteList_SwipeStarted;
			oneClickTradingQuoteList.ScrollStateChanged += oneClickTradingQuoteList_ScrollStateChanged;
			oneClickTradingQuoteList.SetDynamicResource(SfListView.SelectionBackgroundColorProperty, "TransparentColor");
			oneClickTradingQuoteList.SetBinding(SfListView.TapCommandProperty, "QuotesTapCommand");
			oneClickTradingQuoteList.ItemTemplate = new DataTemplate(LoadDataTemplate);

			var dataSource = new Syncfusion.DataSource.DataSource();
			dataSource.SortDescriptors.Add(new SortDescriptor
			{
				PropertyName = "Value.AllIndex",
				Direction = ListSortDirection.Ascending
			});
			oneClickTradingQuoteList.DataSource = dataSource;

			oneClickTradingQuoteList.DragDropController = new DragDropController { UpdateSource = true };

			Content = oneClickTradingQuoteList;
		}

		private static BindingBase CreateThemeBinding(Setter setter, string lightKey, string darkKey)
		{
			var serviceProvider = new XamlServiceProvider();
			// The setter and its Value property are the target, so the produced binding is built
			// for that setter.
			serviceProvider.Add(typeof(IProvideValueTarget),
				new SimpleValueTargetProvider(new object[] { setter }, typeof(Setter).GetRuntimeProperty("Value"), new NameScope()));

			// Both keys must already exist in the application's resources.
			var themeBinding = new AppThemeBindingExtension
			{
				Light = Application.Current.Resources[lightKey],
				Dark = Application.Current.Resources[darkKey]
			};
			return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
		}
	}
}
