/*
 * Builds the statement page's controls in code, binding date fields and the cancelled-orders
 * checkbox to a new StatementsViewModel, and routes back taps, checkbox changes and the report
 * click to the page's handlers.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TextInputLayout;
using GarmeNix.CustomControls;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class StatementPage : ContentPage
    {
        private SfComboBox picker;
        /// <summary>
        /// Two-way bound to FDate, while ToDatePicker uses TDate's default mode; neither time
        /// picker is bound.
        /// </summary>
        private BorderlessDatePicker FromDatePicker;
        private BorderlessDatePicker ToDatePicker;
        private BorderlessTimePicker FromTimePicker;
        private BorderlessTimePicker ToTimePicker;
        private SfCheckBox CancelledCheckbox;
        private SfRadioGroup radioGroup;
        private SfRadioButton PDF;

        private void InitializeComponent()
        {
            BindingBase Translate(string text) =>
                ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);

            var backgroundDark = Color.FromHex("#171717");
            var localWhite = Color.FromHex("#FFFFFF");

            Resources = new ResourceDictionary
            {
                { "BackgroundDark", backgroundDark },
                { "componentDark", Color.FromHex("#23262B") },
                { "LocalWhite", localWhite },
                { "LocalBlackColor", Color.FromHex("#1F1B23") }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetDynamicResource(FlowDirectionProperty, "FlowDirction");
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new StatementsViewModel();

            var root = new StackLayout
            {
                Margin = new Thickness(10, 10),
                Spacing = 0
            };

            // Header with back button and title
            var header = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var backBorder = new SfEffectsView
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            Grid.SetColumn(backBorder, 0);
            backBorder.SetDynamicResource(VisualElement.BackgroundColorProperty, "BtnBackBorderColor");
            backBorder.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(30));
            backBorder.SetValue(SfEffectsView.TouchDownEffectsProperty, (SfEffects)1);
            var backBorderTap = new TapGestureRecognizer();
            backBorderTap.Tapped += TapGestureRecognizer_Tapped;
            backBorder.GestureRecognizers.Add(backBorderTap);

            var backButton = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            backButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BtnBackBgColor");
            backButton.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(30));
            backButton.SetValue(SfEffectsView.TouchDownEffectsProperty, (SfEffects)4);
            var backButtonTap = new TapGestureRecognizer();
            backButtonTap.Tapped += TapGestureRecognizer_Tapped;
            backButton.GestureRecognizers.Add(backButtonTap);

            var backIcon = new Image
            {
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 12
            };
            backIcon.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            backButton.Content = backIcon;
            backBorder.Content = backButton;
            header.Children.Add(backBorder);

            var title = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(title, 1);
            title.SetBinding(Label.TextProperty, Translate("Statement"));
            title.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            header.Children.Add(title);

            root.Children.Add(header);

            // Account
            var accountLayout = new SfTextInputLayout
            {
                Margin = new Thickness(6, 40, 2, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            accountLayout.SetValue(SfTextInputLayout.ContainerBackgroundColorProperty, Color.Transparent);
            accountLayout.SetValue(SfTextInputLayout.ContainerTypeProperty, (ContainerType)0);
            accountLayout.SetValue(SfTextInputLayout.EnableHintAnimationProperty, false);
            accountLayout.SetValue(SfTextInputLayout.FocusedColorProperty, Color.FromHex("#00A1F1"));
            accountLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("SelectedAccount"));
            accountLayout.SetValue(SfTextInputLayout.OutlineCornerRadiusProperty, 10d);
            accountLayout.SetValue(SfTextInputLayout.ShowHelperTextProperty, false);
            accountLayout.SetValue(SfTextInputLayout.UnfocusedColorProperty, Color.Gray);
            accountLayout.SetValue(SfTextInputLayout.LeadingViewProperty, new Image
            {
                Margin = new Thickness(0, 0, 5, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 22,
                Source = "username",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30
            });

            picker = new SfComboBox
            {
                IsEnabled = false
            };
            picker.SetValue(SfComboBox.ComboBoxModeProperty, (ComboBoxMode)0);
            picker.SetValue(SfComboBox.ShowClearButtonProperty, false);
            picker.SetValue(SfComboBox.DropDownBorderColorProperty, Color.Transparent);
            picker.SetBinding(SfComboBox.TextProperty, Translate("SelectedAccount"));
            picker.SetDynamicResource(SfComboBox.TextColorProperty, "PageTitleColor");
            accountLayout.SetValue(SfTextInputLayout.InputViewProperty, picker);
            root.Children.Add(accountLayout);

            // From date
            var fromLayout = new SfTextInputLayout
            {
                Margin = new Thickness(6, 10, 2, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            fromLayout.SetValue(SfTextInputLayout.ContainerBackgroundColorProperty, Color.Transparent);
            fromLayout.SetValue(SfTextInputLayout.ContainerTypeProperty, (ContainerType)0);
            fromLayout.SetValue(SfTextInputLayout.EnableHintAnimationProperty, false);
            fromLayout.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
            fromLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("FromDate"));
            fromLayout.SetValue(SfTextInputLayout.OutlineCornerRadiusProperty, 10d);
            fromLayout.SetValue(SfTextInputLayout.ShowHelperTextProperty, false);
            fromLayout.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");
            fromLayout.SetValue(SfTextInputLayout.LeadingViewProperty, new Image
            {
                Margin = new Thickness(0, 0, 5, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 22,
                Source = "date",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30
            });

            var fromStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3
            };

            FromDatePicker = new BorderlessDatePicker
            {
                BackgroundColor = Color.Transparent,
                Format = "dd/MM/yyyy",
                HorizontalOptions = LayoutOptions.Center
            };
            FromDatePicker.SetBinding(DatePicker.DateProperty, new Binding("FDate", BindingMode.TwoWay));
            FromDatePicker.SetDynamicResource(DatePicker.TextColorProperty, "PageTitleColor");
            fromStack.Children.Add(FromDatePicker);

            FromTimePicker = new BorderlessTimePicker
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Format = "HH:mm",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            FromTimePicker.SetDynamicResource(TimePicker.TextColorProperty, "PageTitleColor");
            fromStack.Children.Add(FromTimePicker);

            fromLayout.SetValue(SfTextInputLayout.InputViewProperty, fromStack);
            root.Children.Add(fromLayout);

            // To date
            var toLayout = new SfTextInputLayout
            {
                Margin = new Thickness(6, 10, 2, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            toLayout.SetValue(SfTextInputLayout.ContainerBackgroundColorProperty, Color.Transparent);
            toLayout.SetValue(SfTextInputLayout.ContainerTypeProperty, (ContainerType)0);
            toLayout.SetValue(SfTextInputLayout.EnableHintAnimationProperty, false);
            toLayout.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
            toLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("ToDate"));
            toLayout.SetValue(SfTextInputLayout.OutlineCornerRadiusProperty, 10d);
            toLayout.SetValue(SfTextInputLayout.ShowHelperTextProperty, false);
            toLayout.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");
            toLayout.SetValue(SfTextInputLayout.LeadingViewProperty, new Image
            {
                Margin = new Thickness(0, 0, 5, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 22,
                Source = "date",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30
            });

            var toStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3
            };

            ToDatePicker = new BorderlessDatePicker
            {
                BackgroundColor = Color.Transparent,
                Format = "dd/MM/yyyy",
                HorizontalOptions = LayoutOptions.Center
            };
            ToDatePicker.SetBinding(DatePicker.DateProperty, "TDate");
            ToDatePicker.SetDynamicResource(DatePicker.TextColorProperty, "PageTitleColor");
            toStack.Children.Add(ToDatePicker);

            ToTimePicker = new BorderlessTimePicker
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Format = "HH:mm",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ToTimePicker.SetDynamicResource(TimePicker.TextColorProperty, "PageTitleColor");
            toStack.Children.Add(ToTimePicker);

            toLayout.SetValue(SfTextInputLayout.InputViewProperty, toStack);
            root.Children.Add(toLayout);

            // Cancelled orders
            CancelledCheckbox = new SfCheckBox
            {
                Margin = new Thickness(5, 15, 5, 0)
            };
            CancelledCheckbox.SetDynamicResource(ToggleButton.CheckedColorProperty, "PageTitleColor");
            CancelledCheckbox.SetValue(ToggleButton.FontSizeProperty, 18d);
            CancelledCheckbox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("WithCanclledOrders", BindingMode.TwoWay));
            CancelledCheckbox.PropertyChanged += SfCheckBox_PropertyChanged;
            CancelledCheckbox.SetBinding(ToggleButton.TextProperty, Translate("Showcancelledorders"));
            CancelledCheckbox.SetDynamicResource(ToggleButton.TextColorProperty, "PageTitleColor");
            CancelledCheckbox.SetDynamicResource(ToggleButton.UncheckedColorProperty, "PageTitleColor");
            root.Children.Add(CancelledCheckbox);

            // Export format
            var exportLabel = new Label
            {
                Margin = new Thickness(10, 15, 5, 0),
                FontSize = 18
            };
            exportLabel.SetBinding(Label.TextProperty, Translate("ExportDataAs"));
            exportLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            root.Children.Add(exportLabel);

            radioGroup = new SfRadioGroup
            {
                Margin = new Thickness(30, 0, 5, 0)
            };

            PDF = new SfRadioButton
            {
                Margin = new Thickness(5, 0, 5, 0)
            };
            PDF.SetAppThemeColor(ToggleButton.CheckedColorProperty, backgroundDark, localWhite);
            PDF.SetValue(ToggleButton.FontSizeProperty, 15d);
            PDF.SetValue(ToggleButton.IsCheckedProperty, (bool?)true);
            PDF.SetBinding(ToggleButton.TextProperty, Translate("PDF"));
            PDF.SetDynamicResource(ToggleButton.TextColorProperty, "PageTitleColor");
            PDF.SetAppThemeColor(ToggleButton.UncheckedColorProperty, backgroundDark, localWhite);
            radioGroup.Children.Add(PDF);
            root.Children.Add(radioGroup);

            // Report button
            var reportButton = new Button
            {
                Margin = new Thickness(0, 10),
                CornerRadius = 10,
                FontSize = 22,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            reportButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
            reportButton.Clicked += Button_Clicked;
            reportButton.SetBinding(Button.TextProperty, Translate("Report"));
            reportButton.SetDynamicResource(Button.TextColorProperty, "TertiaryColor");
            root.Children.Add(reportButton);

            Content = root;
        }
    }
}
