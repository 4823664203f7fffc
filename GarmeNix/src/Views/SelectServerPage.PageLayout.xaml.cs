/*
 * Builds the server selection page in code and binds the search bar, server list, empty-state
 * label, back button and version text to a new SelectServerViewModel. The search command runs once
 * typing pauses for 500 ms, and the list and empty label swap visibility on IsListEmpty.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.EffectsView;
using GarmeNix.Converters;
using GarmeNix.Helper;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectServerPage : ContentPage
    {
        private SearchBar searchBar;
        private SfListView list;

        private void InitializeComponent()
        {
            var converter = new InverseBoolConverter();
            Resources = new ResourceDictionary();
            Resources.Add("converter", converter);

            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetAppThemeColor(BackgroundColorProperty, StaticColor("DefaulLighttGreyColor"), StaticColor("DefaultGreyColor"));
            SetDynamicResource(FlowDirectionProperty, "FlowDirction");
            BindingContext = new SelectServerViewModel();

            var root = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Title bar with back button
            var header = new Grid
            {
                Padding = new Thickness(10, 10),
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(header, 0);
            header.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var backIcon = new Image
            {
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 12
            };
            backIcon.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            var backButtonInner = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Selection,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            backButtonInner.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");
            backButtonInner.SetBinding(SfEffectsView.TouchDownCommandProperty, "BackCommand");
            backButtonInner.Content = backIcon;

            var backButton = new SfEffectsView
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Highlight,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            Grid.SetColumn(backButton, 0);
            backButton.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");
            backButton.Content = backButtonInner;
            header.Children.Add(backButton);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, Translate("SelectBroker"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            header.Children.Add(titleLabel);
            root.Children.Add(header);

            // Banner with hint text
            var banner = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            banner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var bannerBackground = new BoxView { HeightRequest = 270 };
            Grid.SetRow(bannerBackground, 0);
            bannerBackground.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            bannerBackground.SetDynamicResource(BoxView.ColorProperty, "PageBackgroundColor1");
            banner.Children.Add(bannerBackground);

            var hintStack = new StackLayout
            {
                Margin = new Thickness(0, 30, 0, 0),
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(hintStack, 0);

            var hintLabel = new Label
            {
                FontFamily = "Calibrilight",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                MaxLines = 1,
                VerticalOptions = LayoutOptions.Center
            };
            hintLabel.SetBinding(Label.TextProperty, Translate("SelectBrokerHint"));
            hintLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            hintStack.Children.Add(hintLabel);
            banner.Children.Add(hintStack);
            root.Children.Add(banner);

            // Server list card, find button and version
            var content = new Grid
            {
                Margin = new Thickness(20, -190, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var card = new Frame
            {
                CornerRadius = 10f,
                HasShadow = false
            };
            Grid.SetRow(card, 0);
            card.SetAppThemeColor(BackgroundColorProperty, StaticColor("DefaultWhiteColor"), StaticColor("DefaulLighttGreyColor"));

            var cardGrid = new Grid();
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(43) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            searchBar = new SearchBar
            {
                StyleId = "searchBar",
                Margin = new Thickness(0),
                Opacity = 1,
                BackgroundColor = Color.Transparent,
                PlaceholderColor = Color.Black,
                Style = (Style)FindStaticResource("SearchBarStyle"),
                TextColor = Color.Black
            };
            Grid.SetRow(searchBar, 0);
            searchBar.SetAppThemeColor(SearchBar.CancelButtonColorProperty, StaticColor("DefaultGreyColor"), StaticColor("DefaultBlackColor"));
            searchBar.SetBinding(SearchBar.PlaceholderProperty, Translate("Broker"));
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            var stoppedTypingBehavior = new UserStoppedTypingBehavior
            {
                MinimumLengthThreshold = 0,
                StoppedTypingTimeThreshold = 500
            };
            stoppedTypingBehavior.SetBinding(UserStoppedTypingBehavior.CommandProperty, "SearchCommand");
            searchBar.Behaviors.Add(stoppedTypingBehavior);
            cardGrid.Children.Add(searchBar);

            var separator = new BoxView
            {
                Margin = new Thickness(0, 2, 0, 10),
                HeightRequest = 1,
                Color = StaticColor("DefaultGreyColor")
            };
            Grid.SetRow(separator, 1);
            cardGrid.Children.Add(separator);

            var emptyStack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 520,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(emptyStack, 2);
            emptyStack.SetBinding(IsVisibleProperty, "IsListEmpty");

            var emptyLabel = new Label
            {
                FontFamily = "Calibrilight",
                TextColor = Color.Black
            };
            emptyLabel.SetBinding(Label.TextProperty, Translate("NoBroker"));
            emptyStack.Children.Add(emptyLabel);
            cardGrid.Children.Add(emptyStack);

            list = new SfListView
            {
                StyleId = "list",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsStickyGroupHeader = true,
                IsStickyHeader = true,
                ItemSpacing = new Thickness(6),
                SelectionGesture = TouchGesture.Tap,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(list, 2);
            list.SetBinding(IsVisibleProperty, new Binding("IsListEmpty", converter: converter));
            list.SetBinding(SfListView.ItemsSourceProperty, "Servers");
            list.SelectionChanged += list_SelectionChanged;
            list.GroupHeaderTemplate = CreateServerItemTemplate();
            list.ItemTemplate = new DataTemplate(CreateServerItemCell);
            cardGrid.Children.Add(list);

            card.Content = cardGrid;
            content.Children.Add(card);

            var findBrokerButton = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            findBrokerButton.Clicked += Button_Clicked;
            findBrokerButton.SetBinding(Button.TextProperty, Translate("FindUrBroker"));
            findBrokerButton.SetDynamicResource(Button.TextColorProperty, "PrimaryColor");
            content.Children.Add(findBrokerButton);

            var versionLabel = new Label
            {
                Margin = new Thickness(2, 5, 2, 5),
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("SmallLabelStyle"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(versionLabel, 1);
            versionLabel.SetBinding(Label.TextProperty, "Version");
            versionLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            content.Children.Add(versionLabel);
            root.Children.Add(content);

            Content = root;
        }

        /// <summary>
        /// Checks the page's own resources first, then falls back to the application's resources.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private Color StaticColor(string key)
        {
            return (Color)FindStaticResource(key);
        }

        /// <summary>
        /// Turns the translation key into a binding that can be set on any text property.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
