/*
 * Builds the page's view tree in code: a header with back button and titles, a bid/ask price
 * panel, an amount spinner with a ticket picker, and a close button, binding each to context
 * properties by name and wiring change, selection and click events.
 */
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TextInputLayout;
using System;
using GarmeNix.CustomControls;
using GarmeNix.Models;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class CloseByHedgePage : ContentPage
    {
        private Label TitleText;
        private Label SubTitleText;
        private SfNumericUpDown txtAmount;
        private SfTextInputLayout Picker;
        private Xamarin.Forms.Picker PosPicker;
        private Button CloseBtn;

        /// <summary>
        /// Calls the translate markup extension directly and returns its binding, so localized
        /// texts are bound rather than set once.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            FlowDirection = FlowDirection.LeftToRight;
            this.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            mainGrid.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");

            // Header with back button and titles
            var headerGrid = new Grid
            {
                Padding = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            headerGrid.SetDynamicResource(FlowDirectionProperty, "FlowDirction");

            var backBorder = new SfEffectsView
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TouchDownEffects = SfEffects.Highlight
            };
            backBorder.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(10));
            backBorder.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");

            var backButton = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Scale
            };
            backButton.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(10));
            backButton.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");
            backButton.SetBinding(SfEffectsView.TouchDownCommandProperty, "BackCommand");

            var backImage = new Image
            {
                HeightRequest = 12,
                WidthRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            backImage.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            backButton.Content = backImage;
            backBorder.Content = backButton;
            Grid.SetColumn(backBorder, 0);
            headerGrid.Children.Add(backBorder);

            var titleStack = new StackLayout
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(titleStack, 1);

            TitleText = new Label
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 16,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(TitleText, 0);
            TitleText.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            titleStack.Children.Add(TitleText);

            SubTitleText = new Label
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 10,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(SubTitleText, 1);
            SubTitleText.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            titleStack.Children.Add(SubTitleText);

            headerGrid.Children.Add(titleStack);
            Grid.SetRow(headerGrid, 0);
            mainGrid.Children.Add(headerGrid);

            var separator = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#E1E4F4")
            };
            Grid.SetRow(separator, 1);
            mainGrid.Children.Add(separator);

            // Bid / ask prices
            var pricesGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                ColumnSpacing = 0,
                RowSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pricesGrid, 2);

            var pricesFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                CornerRadius = 11,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pricesFrame.SetDynamicResource(BackgroundColorProperty, "AlrtContentBgColor");
            pricesFrame.SetDynamicResource(Frame.BorderColorProperty, "AlrtContentBorderColor");

            var pricesContent = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FlowDirection = FlowDirection.LeftToRight,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var bidStack = new StackLayout
            {
                Padding = new Thickness(0, 20),
                BackgroundColor = Color.Transparent,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(bidStack, 0);

            var bidTitle = new Label
            {
                Padding = new Thickness(0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            bidTitle.SetBinding(Label.TextProperty, Translate("BID"));
            bidTitle.SetDynamicResource(Label.TextColorProperty, "AlrtBidTextColor");
            bidStack.Children.Add(bidTitle);

            var bidPrice = new Label
            {
                Padding = new Thickness(0),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            bidPrice.SetBinding(Label.TextProperty, "BidPrice");
            bidPrice.SetBinding(Label.TextColorProperty, "BidColor");
            bidStack.Children.Add(bidPrice);

            pricesContent.Children.Add(bidStack);

            var priceDivider = new BoxView
            {
                Margin = new Thickness(0),
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(priceDivider, 1);
            priceDivider.SetDynamicResource(BoxView.ColorProperty, "AlrtLineColor");
            pricesContent.Children.Add(priceDivider);

            var askStack = new StackLayout
            {
                Padding = new Thickness(0, 20),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(askStack, 2);

            var askTitle = new Label
            {
                Padding = new Thickness(0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            askTitle.SetBinding(Label.TextProperty, Translate("ASK"));
            askTitle.SetDynamicResource(Label.TextColorProperty, "AlrtBidTextColor");
            askStack.Children.Add(askTitle);

            var askPrice = new Label
            {
                Padding = new Thickness(0),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            askPrice.SetBinding(Label.TextProperty, "AskPrice");
            askPrice.SetBinding(Label.TextColorProperty, "AskColor");
            askStack.Children.Add(askPrice);

            pricesContent.Children.Add(askStack);
            pricesFrame.Content = pricesContent;
            pricesGrid.Children.Add(pricesFrame);
            mainGrid.Children.Add(pricesGrid);

            // Amount and ticket selection
            var inputFrame = new Frame
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                IsVisible = true,
                CornerRadius = 11,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(inputFrame, 3);
            inputFrame.SetDynamicResource(BackgroundColorProperty, "AlrtContentBgColor");
            inputFrame.SetDynamicResource(Frame.BorderColorProperty, "AlrtContentBorderColor");

            var inputOuterGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var inputGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowSpacing = 20,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var amountLayout = new SfTextInputLayout
            {
                ContainerType = ContainerType.Filled
            };
            Grid.SetColumn(amountLayout, 0);
            amountLayout.SetBinding(SfTextInputLayout.ErrorTextProperty, "AmountError");
            amountLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "AmountHasError");
            amountLayout.SetBinding(SfTextInputLayout.HelperTextProperty, "AmountHelperText");
            amountLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("Amount"));
            amountLayout.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
            amountLayout.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");

            txtAmount = new SfNumericUpDown
            {
                AllowNull = false,
                ParsingMode = ParsingMode.Double,
                SpinButtonAlignment = SpinButtonAlignment.Both,
                TextAlignment = TextAlignment.Center,
                ValueChangeMode = ValueChangeMode.OnLostFocus,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(txtAmount, 1);
            txtAmount.SetDynamicResource(SfNumericUpDown.TextColorProperty, "PageTitleColor");
            txtAmount.SetDynamicResource(StyleProperty, "SfNumericUpDownStyle");
            txtAmount.SetBinding(SfNumericUpDown.ValueProperty, "Amount", BindingMode.TwoWay);
            txtAmount.ValueChanged += txtAmount_ValueChanged;

            var incrementSettings = new UpDownButtonSettings
            {
                Margin = new Thickness(0),
                ButtonFontIcon = "▲",
                ButtonFontSize = 25,
                ButtonHeight = 50,
                ButtonWidth = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            incrementSettings.SetDynamicResource(UpDownButtonSettings.ButtonFontColorProperty, "AlrtBidTextColor");
            txtAmount.IncrementButtonSettings = incrementSettings;

            var decrementSettings = new UpDownButtonSettings
            {
                Margin = new Thickness(0),
                ButtonFontIcon = "▼",
                ButtonFontSize = 25,
                ButtonHeight = 50,
                ButtonWidth = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            decrementSettings.SetDynamicResource(UpDownButtonSettings.ButtonFontColorProperty, "AlrtBidTextColor");
            txtAmount.DecrementButtonSettings = decrementSettings;

            amountLayout.InputView = txtAmount;
            inputGrid.Children.Add(amountLayout);

            Picker = new SfTextInputLayout
            {
                ContainerType = ContainerType.Filled
            };
            Grid.SetRow(Picker, 1);
            Picker.SetBinding(SfTextInputLayout.HintProperty, Translate("SelectedTicketID"));
            Picker.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
            Picker.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");

            PosPicker = new Xamarin.Forms.Picker
            {
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                ItemDisplayBinding = new Binding("Id")
            };
            PosPicker.SetBinding(Xamarin.Forms.Picker.TitleProperty, Translate("SelectTicketTitle"));
            PosPicker.SetDynamicResource(Xamarin.Forms.Picker.TextColorProperty, "PageTitleColor");
            PosPicker.SetBinding(Xamarin.Forms.Picker.ItemsSourceProperty, "Positions");
            PosPicker.SelectedIndexChanged += PosPicker_SelectedIndexChanged;

            Picker.InputView = PosPicker;
            inputGrid.Children.Add(Picker);
            inputOuterGrid.Children.Add(inputGrid);
            inputFrame.Content = inputOuterGrid;
            mainGrid.Children.Add(inputFrame);

            CloseBtn = new Button
            {
                Margin = new Thickness(10),
                CornerRadius = 5,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(CloseBtn, 4);
            CloseBtn.SetDynamicResource(BackgroundColorProperty, "AdvBtnBuyerTextColor");
            CloseBtn.Clicked += Button_Clicked;
            CloseBtn.SetBinding(IsEnabledProperty, "isEnabled");
            CloseBtn.SetBinding(Button.TextProperty, Translate("CloseByHedge"));
            mainGrid.Children.Add(CloseBtn);

            Content = mainGrid;
        }
    }
}
