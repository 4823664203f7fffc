/*
 * Builds the change-password page entirely in code: a header with a translated title and a back
 * button bound to BackCommand, a lock image, three masked password fields, and a confirm button
 * bound to ChangePWCommand and isEnabled. InitializeComponent first sets a new ChangePWViewmodel
 * as the BindingContext and then creates the views. Each field's text binds to OldPW, NewPW or
 * ConfirmedNewPW, and every text change calls checkPW on that view model. The old and confirm
 * fields take their error text and error state from view-model properties. The three layouts are
 * kept in fields so the focus handlers can swap their styles, and the old-password layout also
 * supplies the icon colour for every field.
 */
using Acr.UserDialogs;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TextInputLayout;
using System;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Entry = Xamarin.Forms.Entry;
using Label = Xamarin.Forms.Label;

namespace GarmeNix.Views
{
    public partial class ChangePWpage : ContentPage
    {
        bool isOld_PW_Verified = false;

        /// <summary>
        /// Holds the old-password layout, which both Entry_focused and Entry_Unfocused restyle and
        /// which is the binding source for every field's icon colour.
        /// </summary>
        SfTextInputLayout pwLayout;
        /// <summary>
        /// Held in fields, like pwLayout, so the focus handlers can reach the layouts after
        /// InitializeComponent returns.
        /// </summary>
        SfTextInputLayout Newpw;
        SfTextInputLayout ConfirmNewpw;

        public ChangePWpage()
        {
            // Builds the whole view tree and sets the BindingContext, so no binding on this page
            // resolves until this call has run.
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// BindingContext is set before any binding is created, so every path here resolves against
        /// ChangePWViewmodel.
        /// </summary>
        private void InitializeComponent()
        {
            On<iOS>().SetUseSafeArea(true);
            this.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            this.SetDynamicResource(FlowDirectionProperty, "FlowDirction");
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new ChangePWViewmodel();

            // Header: title and back button
            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetBinding(Label.TextProperty, Translate("ChangePassword"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");

            var backIcon = new Image
            {
                HeightRequest = 12,
                WidthRequest = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            backIcon.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

            var backInner = new SfEffectsView
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TouchDownEffects = SfEffects.Scale,
                Content = backIcon
            };
            backInner.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");
            backInner.SetBinding(SfEffectsView.TouchDownCommandProperty, "BackCommand");

            var backOuter = new SfEffectsView
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(21),
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TouchDownEffects = SfEffects.Ripple,
                Content = backInner
            };
            backOuter.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");

            var headerGrid = new Grid
            {
                Padding = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.Children.Add(titleLabel);
            headerGrid.Children.Add(backOuter);

            // Separator and lock image
            var separator = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromRgb(225, 228, 244)
            };
            Grid.SetRow(separator, 0);

            var lockImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 143,
                WidthRequest = 133,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "ic_pass_lock"
            };
            Grid.SetRow(lockImage, 1);

            // Password fields
            pwLayout = CreateInputLayout("pwLayout", "OldPassword");
            pwLayout.Margin = new Thickness(5, 0, 5, 0);
            pwLayout.ContainerBackgroundColor = Color.Transparent;
            pwLayout.SetBinding(SfTextInputLayout.ErrorTextProperty, "OldPWError");
            pwLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "OldPWHasError");
            pwLayout.LeadingView = CreateIconLabel();
            pwLayout.InputView = CreatePasswordEntry("OldPW");

            Newpw = CreateInputLayout("Newpw", "NewPassword");
            Newpw.Margin = new Thickness(5, 0, 5, 0);
            Newpw.ContainerBackgroundColor = Color.Transparent;
            Newpw.HorizontalOptions = LayoutOptions.FillAndExpand;
            Newpw.LeadingView = CreateIconLabel();
            Newpw.InputView = CreatePasswordEntry("NewPW");

            ConfirmNewpw = CreateInputLayout("ConfirmNewpw", "ConfirmPassword");
            ConfirmNewpw.Margin = new Thickness(5, 0, 5, 20);
            ConfirmNewpw.HorizontalOptions = LayoutOptions.FillAndExpand;
            ConfirmNewpw.SetBinding(SfTextInputLayout.ErrorTextProperty, "NewPWError");
            ConfirmNewpw.SetBinding(SfTextInputLayout.HasErrorProperty, "NewPWHasError");
            ConfirmNewpw.LeadingView = CreateIconLabel();
            ConfirmNewpw.InputView = CreatePasswordEntry("ConfirmedNewPW");

            var fieldsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10
            };
            fieldsStack.Children.Add(pwLayout);
            fieldsStack.Children.Add(Newpw);
            fieldsStack.Children.Add(ConfirmNewpw);

            var fieldsFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(20),
                CornerRadius = 11,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = fieldsStack
            };
            fieldsFrame.SetDynamicResource(BackgroundColorProperty, "AlrtContentBgColor");
            fieldsFrame.SetDynamicResource(Frame.BorderColorProperty, "AlrtContentBorderColor");

            var fieldsGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                ColumnSpacing = 0,
                RowSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(fieldsGrid, 2);
            fieldsGrid.Children.Add(fieldsFrame);

            // Confirm button
            var confirmButton = new Button
            {
                Margin = new Thickness(10),
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.White
            };
            Grid.SetRow(confirmButton, 3);
            confirmButton.SetDynamicResource(BackgroundColorProperty, "AdvBtnBuyerTextColor");
            confirmButton.SetBinding(Button.CommandProperty, "ChangePWCommand");
            confirmButton.SetBinding(IsEnabledProperty, "isEnabled");
            confirmButton.SetBinding(Button.TextProperty, Translate("Confirm"));

            var bodyGrid = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.Children.Add(separator);
            bodyGrid.Children.Add(lockImage);
            bodyGrid.Children.Add(fieldsGrid);
            bodyGrid.Children.Add(confirmButton);

            var rootGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 20, 0, 0),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.Children.Add(headerGrid);
            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// ProvideValue is called with a null service provider, so TranslateExtension must build
        /// its binding without looking anything up.
        /// </summary>
        private static BindingBase Translate(string text)
        {
            // The cast gives the typed ProvideValue, so the result can be passed straight to
            // SetBinding for a title, button text or hint.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// StyleId is set on the layout, not on the entry placed inside it.
        /// </summary>
        private SfTextInputLayout CreateInputLayout(string name, string hint)
        {
            // Each field gets a filled container with a show/hide toggle, so the user can reveal a
            // masked password.
            var layout = new SfTextInputLayout
            {
                StyleId = name,
                ContainerType = ContainerType.Filled,
                EnablePasswordVisibilityToggle = true,
                IsHintAlwaysFloated = false,
                LeadingViewPosition = ViewPosition.Inside,
                HintLabelStyle = new LabelStyle { FontSize = 16 },
                HelperLabelStyle = new LabelStyle { FontSize = 12 },
                ErrorLabelStyle = new LabelStyle { FontSize = 12 }
            };
            layout.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
            layout.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");
            // Focused and unfocused colours are set directly on the layout, and local values take
            // precedence over style setters, so this style cannot change them.
            layout.SetDynamicResource(StyleProperty, "LoginSfTextInputLayoutStyle");
            // The hint is bound through Translate rather than set as fixed text, so it follows
            // whatever the translation binding yields.
            layout.SetBinding(SfTextInputLayout.HintProperty, Translate(hint));
            return layout;
        }

        /// <summary>
        /// A new label is made on each call because a view can have only one parent, so each of the
        /// three layouts needs its own icon.
        /// </summary>
        private Label CreateIconLabel()
        {
            var label = new Label
            {
                FontSize = 18,
                Text = "K",
                VerticalTextAlignment = TextAlignment.Center
            };
            // The InputLayoutIcons font is applied only on iOS and Android. Other platforms render
            // the literal "K".
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                label.FontFamily = "InputLayoutIcons";
            // The binding source is the pwLayout object at call time, so pwLayout must be assigned
            // before this runs. Every icon, including those in the new and confirm fields, takes
            // its colour from the old-password layout.
            label.SetBinding(Label.TextColorProperty, new Binding("CurrentActiveColor", source: pwLayout));
            return label;
        }

        /// <summary>
        /// textPath names the view-model property that receives the typed text, since an Entry's
        /// Text binds two-way by default.
        /// </summary>
        private Entry CreatePasswordEntry(string textPath)
        {
            var entry = new Entry
            {
                IsPassword = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            entry.Focused += Entry_focused;
            entry.SetBinding(Entry.TextProperty, textPath);
            // The cast assumes the BindingContext is still the ChangePWViewmodel set in
            // InitializeComponent, and any other type would throw on the first keystroke.
            entry.TextChanged += (sender, e) => ((ChangePWViewmodel)BindingContext).checkPW();
            entry.SetDynamicResource(Entry.TextColorProperty, "PageTitleColor");
            entry.Unfocused += Entry_Unfocused;
            return entry;
        }

        public void Entry_focused(object sender, EventArgs e)
        {
            // This handler is attached to every password entry, so the sender's StyleId decides
            // which layout is restyled.
            Entry view = sender as Entry;

            string Name = view.StyleId;
            // With no StyleId, the entry's layout keeps its current style.
            if (Name == null)
                return;

            switch (Name)
            {
                case "Oldpw":
                    {
                        // The "as Style" cast yields null if the resource is not a Style, and
                        // assigning null clears the layout's style.
                        pwLayout.Style = Resources["TextBoxFocusColor"] as Style;
                        break;
                    }
                case "Newpw":
                    {
                        Newpw.Style = Resources["TextBoxFocusColor"] as Style;
                        break;
                    }
                case "ConfirmNewpw":
                    {
                        ConfirmNewpw.Style = Resources["TextBoxFocusColor"] as Style;
                        break;
                    }
            }
        }
        /// <summary>
        /// Mirrors Entry_focused: the unfocused style is applied to the layout that matches the
        /// sender's StyleId.
        /// </summary>
        public void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Entry view = sender as Entry;

            string Name = view.StyleId;
            if (Name == null)
                return;

            // Any name not listed falls through with no change.
            switch (Name)
            {

                case "Oldpw":
                    {
                        pwLayout.Style = Resources["TextBoxUnFocusColor"] as Style;
                        break;
                    }
                case "Newpw":
                    {
                        Newpw.Style = Resources["TextBoxUnFocusColor"] as Style;
                        break;
                    }
                case "ConfirmNewpw":
                    {
                        ConfirmNewpw.Style = Resources["TextBoxUnFocusColor"] as Style;
                        break;
                    }
            }
        }

    }
}
