/*
 * Builds the news page in code: a header whose transparent combo box covers the title and dropdown
 * button to pick the shown item, a search bar firing NewsSearchCommand after 500 ms idle, and a
 * list that swaps with a no-data label on IsListEmpty.
 */
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.EffectsView;
using GarmeNix.Converters;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace GarmeNix.Views.NewNews
{
    public partial class BloomNewsPage : ContentPage
    {
        private SfComboBox SymbolsCombo;
        private SearchBar filterText;
        private SfListView listView;

        private static BindingBase Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private void InitializeComponent()
        {
            var boolConverter = new InverseBoolConverter();
            Resources = new ResourceDictionary();
            Resources.Add("boolConverter", boolConverter);

            SetBinding(TitleProperty, Translate("MenuNews"));
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            SetDynamicResource(FlowDirectionProperty, "FlowDirction");
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new BloomNewsViewModel();

            var rootGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header
            var headerGrid = new Grid
            {
                Padding = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var backButtonBorder = new SfEffectsView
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
            Grid.SetColumn(backButtonBorder, 0);
            backButtonBorder.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");

            var backButton = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Scale,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            backButton.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");
            backButton.SetBinding(SfEffectsView.TouchDownCommandProperty, "BackToHomeCommand");

            var backImage = new Image
            {
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 12
            };
            backImage.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            backButton.Content = backImage;
            backButtonBorder.Content = backButton;
            headerGrid.Children.Add(backButtonBorder);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, "NewsDetail.NewsName");
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            headerGrid.Children.Add(titleLabel);

            var dropDownBorder = new SfEffectsView
            {
                Margin = new Thickness(5, 0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Highlight,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            Grid.SetColumn(dropDownBorder, 2);
            dropDownBorder.SetDynamicResource(BackgroundColorProperty, "AlrtAddBorderColor");

            var dropDownButton = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Scale,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dropDownButton.SetDynamicResource(BackgroundColorProperty, "AlrtAddBgColor");

            var dropDownImage = new Image
            {
                HeightRequest = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 13
            };
            dropDownImage.SetDynamicResource(Image.SourceProperty, "ic_down_polygon");

            dropDownButton.Content = dropDownImage;
            dropDownBorder.Content = dropDownButton;
            headerGrid.Children.Add(dropDownBorder);

            SymbolsCombo = new SfComboBox
            {
                StyleId = "SymbolsCombo",
                BorderColor = Color.Transparent,
                DisplayMemberPath = "NewsName",
                HeightRequest = 10,
                HighlightedTextColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IndicatorTextColor = Color.Red,
                SelectedDropDownItemColor = Color.Transparent,
                ShowClearButton = false,
                TextColor = Color.Transparent,
                TextSize = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WatermarkColor = Color.White,
                DropDownButtonSettings = new DropDownButtonSettings
                {
                    FontColor = Color.Transparent,
                    FontIcon = "▼"
                }
            };
            Grid.SetColumn(SymbolsCombo, 1);
            Grid.SetColumnSpan(SymbolsCombo, 2);
            SymbolsCombo.SetBinding(SfComboBox.DataSourceProperty, "NewsDetails");
            SymbolsCombo.SetDynamicResource(SfComboBox.DropDownBackgroundColorProperty, "PageBackgroundColor1");
            SymbolsCombo.SetDynamicResource(SfComboBox.DropDownTextColorProperty, "PageTitleColor");
            SymbolsCombo.SetBinding(SfComboBox.SelectedItemProperty, "NewsDetail");
            headerGrid.Children.Add(SymbolsCombo);

            rootGrid.Children.Add(headerGrid);

            // Body
            var contentGrid = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var searchFrame = new Frame
            {
                Margin = new Thickness(15, 0),
                Padding = new Thickness(10, 0),
                CornerRadius = 50,
                HasShadow = false,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(searchFrame, 0);
            searchFrame.SetDynamicResource(BackgroundColorProperty, "HstryFrmBgColor");
            searchFrame.SetDynamicResource(Frame.BorderColorProperty, "HstrySearchBorderColor");

            filterText = new SearchBar
            {
                StyleId = "filterText",
                Margin = new Thickness(10),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            filterText.SetDynamicResource(SearchBar.CancelButtonColorProperty, "AdvCuruncyTextColor");
            filterText.SetBinding(SearchBar.PlaceholderProperty, Translate("Search"));
            filterText.SetDynamicResource(SearchBar.PlaceholderColorProperty, "SearchBorderColor");
            filterText.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: filterText));
            filterText.Style = (Style)Application.Current.Resources["SearchBarStyle"];
            filterText.SetDynamicResource(SearchBar.TextColorProperty, "AdvCuruncyTextColor");

            var stoppedTypingBehavior = new UserStoppedTypingBehavior
            {
                MinimumLengthThreshold = 0,
                StoppedTypingTimeThreshold = 500
            };
            stoppedTypingBehavior.SetBinding(UserStoppedTypingBehavior.CommandProperty, "NewsSearchCommand");
            filterText.Behaviors.Add(stoppedTypingBehavior);

            searchFrame.Content = filterText;
            contentGrid.Children.Add(searchFrame);

            var noDataLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(noDataLabel, 1);
            noDataLabel.SetBinding(IsVisibleProperty, "IsListEmpty");
            noDataLabel.SetBinding(Label.TextProperty, Translate("NoData"));
            noDataLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            contentGrid.Children.Add(noDataLabel);

            listView = new SfListView
            {
                StyleId = "listView",
                Margin = new Thickness(0),
                ItemSize = 100,
                BackgroundColor = Color.Transparent,
                ItemSpacing = new Thickness(5),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple
            };
            listView.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(10));
            Grid.SetRow(listView, 1);
            listView.SetBinding(IsVisibleProperty, new Binding("IsListEmpty", converter: boolConverter));
            listView.SetBinding(SfListView.ItemsSourceProperty, "BloomNewsList");
            listView.SetBinding(SfListView.TapCommandProperty, "TapCommand");
            listView.ItemTemplate = new DataTemplate(new NewsItemTemplate().LoadDataTemplate);
            contentGrid.Children.Add(listView);

            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }
    }
}
