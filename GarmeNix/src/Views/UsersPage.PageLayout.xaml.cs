/*
 * Builds the page's visual tree in code: a header, an account summary card, a login-form popup and
 * a single-selection list, all bound to a new UsersViewModel.
 */
using System;
using System.ComponentModel;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.PopupLayout;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class UsersPage : ContentPage
    {
        internal SfPopupLayout popup;
        private CachedImage companyLogo;
        private Frame demoFrame;
        private Frame readOnlyFrame;
        private SfListView listView;

        /// <summary>
        /// Resolves a localization key through TranslateExtension and returns a binding, used the
        /// way the markup extension would be in XAML.
        /// </summary>
        private static BindingBase Translate(string key) =>
            ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);

        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.HideNavigationBarSeparatorProperty, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            SetDynamicResource(FlowDirectionProperty, "FlowDirction");
            BindingContext = new UsersViewModel();

            var rootGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var headerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(headerGrid, 0);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetBinding(Label.TextProperty, Translate("Users"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            headerGrid.Children.Add(titleLabel);

            var backBorder = new SfEffectsView
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TouchDownEffects = (SfEffects)1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            backBorder.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");

            var backButton = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = (SfEffects)4,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            backButton.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");
            backButton.SetBinding(SfEffectsView.TouchDownCommandProperty, "BackCommand");

            var backImage = new Image
            {
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 12
            };
            backImage.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            backButton.Content = backImage;
            backBorder.Content = backButton;
            headerGrid.Children.Add(backBorder);

            // The view model's AddClientCommand opens the add-login page; nothing else reaches it.
            var addClientButton = new Button { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand };
            addClientButton.SetBinding(Button.CommandProperty, "AddClientCommand");
            addClientButton.SetBinding(Button.TextProperty, Translate("AddClient"));
            headerGrid.Children.Add(addClientButton);
            rootGrid.Children.Add(headerGrid);

            var contentGrid = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(contentGrid, 1);

            var popupStyle = new PopupStyle
            {
                FooterBackgroundColor = Color.Transparent,
                BlurRadius = 100f,
                CornerRadius = 0,
                BorderThickness = 1,
                BorderColor = Color.Gray,
                OverlayColor = Color.Gray,
                OverlayOpacity = 0.7,
                HasShadow = true,
                AcceptButtonTextColor = Color.White,
                AcceptButtonBackgroundColor = Color.SkyBlue,
                DeclineButtonBackgroundColor = Color.Black,
                DeclineButtonTextColor = Color.Black
            };
            popupStyle.SetValue(Xamarin.CommunityToolkit.Effects.ShadowEffect.ColorProperty, Color.Black);
            popupStyle.SetValue(Xamarin.CommunityToolkit.Effects.ShadowEffect.OpacityProperty, 1d);

            var popupView = new PopupView
            {
                AppearanceMode = AppearanceMode.OneButton,
                ShowFooter = false,
                AnimationMode = AnimationMode.Zoom,
                ShowHeader = false,
                ShowCloseButton = false,
                WidthRequest = 380,
                HeightRequest = 420,
                PopupStyle = popupStyle
            };

            popup = new SfPopupLayout();

            var popupContentTemplate = new DataTemplate();
            var popupContentLoader = new LoginFormTemplate
            {
                parentValues = new object[] { popupContentTemplate, popupView, popup, contentGrid, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)popupContentTemplate).LoadTemplate = popupContentLoader.LoadDataTemplate;
            popupView.ContentTemplate = popupContentTemplate;
            popup.PopupView = popupView;
            contentGrid.Children.Add(popup);

            var accountFrame = new Frame
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                CornerRadius = 21,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            accountFrame.SetDynamicResource(BackgroundColorProperty, "mngFrmBgColor");
            accountFrame.SetDynamicResource(Frame.BorderColorProperty, "mngFrmBorderColor");

            var accountGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var logoView = new SfEffectsView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10, 0),
                CornerRadius = new Thickness(21),
                HeightRequest = 110,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = (SfEffects)1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 110
            };
            Grid.SetColumn(logoView, 0);
            logoView.SetDynamicResource(BackgroundColorProperty, "mngImgBgColor");

            companyLogo = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                CacheDuration = TimeSpan.FromDays(1),
                DownsampleToViewSize = true,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RetryCount = 3,
                RetryDelay = 1000,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60
            };
            companyLogo.SetBinding(CachedImage.ErrorPlaceholderProperty, "CompanyLogoBackup");
            companyLogo.SetBinding(CachedImage.LoadingPlaceholderProperty, "CompanyLogo");
            companyLogo.SetBinding(CachedImage.SourceProperty, "CompanyLogo");

            logoView.Content = companyLogo;
            accountGrid.Children.Add(logoView);

            var accountDetails = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Spacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(accountDetails, 1);

            var fullNameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            fullNameLabel.SetBinding(Label.TextProperty, "FullName");
            fullNameLabel.SetDynamicResource(Label.TextColorProperty, "mngContentHeaderTextColor");
            accountDetails.Children.Add(fullNameLabel);

            var serverNameLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            serverNameLabel.SetBinding(Label.TextProperty, "ServerName");
            serverNameLabel.SetDynamicResource(Label.TextColorProperty, "mngCompanyTextColor");
            accountDetails.Children.Add(serverNameLabel);

            var accountIdLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            accountIdLabel.SetBinding(Label.TextProperty, "AccountID");
            accountIdLabel.SetDynamicResource(Label.TextColorProperty, "mngCompanyTextColor");
            accountDetails.Children.Add(accountIdLabel);

            var badges = new StackLayout
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            demoFrame = new Frame
            {
                Margin = new Thickness(0, 0, 2, 0),
                Padding = new Thickness(5),
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                CornerRadius = 5
            };
            demoFrame.SetDynamicResource(Frame.BorderColorProperty, "mngCompanyTextColor");

            var demoLabel = new Label
            {
                FontSize = 11,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            demoLabel.SetBinding(Label.TextProperty, Translate("Demo"));
            demoLabel.SetDynamicResource(Label.TextColorProperty, "mngCompanyTextColor");
            demoFrame.Content = demoLabel;
            badges.Children.Add(demoFrame);

            var lightBackground = (Color)Application.Current.Resources["LightBackgroundColor"];
            var darkBackground = (Color)Application.Current.Resources["DarkBackgroundColor"];

            readOnlyFrame = new Frame
            {
                Margin = new Thickness(2, 0, 0, 0),
                Padding = new Thickness(5),
                BackgroundColor = Color.Transparent,
                CornerRadius = 5
            };
            readOnlyFrame.SetAppThemeColor(Frame.BorderColorProperty, lightBackground, darkBackground);

            var readOnlyLabel = new Label
            {
                FontSize = 11,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            readOnlyLabel.SetBinding(Label.TextProperty, Translate("ReadOnly"));
            readOnlyLabel.SetAppThemeColor(Label.TextColorProperty, lightBackground, darkBackground);
            readOnlyFrame.Content = readOnlyLabel;
            badges.Children.Add(readOnlyFrame);
            accountDetails.Children.Add(badges);

            var balanceLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            balanceLabel.SetBinding(Label.TextProperty, "CurrentUser.FormattedBalance");
            balanceLabel.SetDynamicResource(Label.TextColorProperty, "mngCompanyTextColor");
            accountDetails.Children.Add(balanceLabel);

            accountGrid.Children.Add(accountDetails);
            accountFrame.Content = accountGrid;
            contentGrid.Children.Add(accountFrame);

            var connectToLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(connectToLabel, 1);
            connectToLabel.SetBinding(Label.TextProperty, Translate("ConnectTo"));
            connectToLabel.SetDynamicResource(Label.TextColorProperty, "mngContentHeaderTextColor");
            contentGrid.Children.Add(connectToLabel);

            listView = new SfListView
            {
                Margin = new Thickness(10),
                AutoFitMode = AutoFitMode.DynamicHeight,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemSpacing = new Thickness(3),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(listView, 2);
            // Named as XAML's x:Name would, so the row template's delete button finds the list.
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
            Xamarin.Forms.Internals.NameScope.GetNameScope(this).RegisterName("listView", listView);
            listView.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
            listView.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            listView.SetBinding(SfListView.ItemsSourceProperty, "AllUserinfo");

            var selectionChangedBehavior = new EventToCommandBehavior { EventName = "SelectionChanged" };
            selectionChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ChangedUserCommand");
            selectionChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding(".", source: listView));
            listView.Behaviors.Add(selectionChangedBehavior);

            var userItemTemplate = new DataTemplate();
            var userItemLoader = new UserItemTemplate
            {
                parentValues = new object[] { userItemTemplate, listView, contentGrid, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)userItemTemplate).LoadTemplate = userItemLoader.LoadDataTemplate;
            listView.ItemTemplate = userItemTemplate;
            contentGrid.Children.Add(listView);

            rootGrid.Children.Add(contentGrid);
            Content = rootGrid;
        }
    }
}
