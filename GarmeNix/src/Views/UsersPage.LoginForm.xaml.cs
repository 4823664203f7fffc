/*
 * Builds the users page's login form in code: a vertical stack holding a logo, the selected user
 * name shown inside a styled input layout, a password entry, a remember-me switch and a login
 * button. Values move between these controls and the binding context the stack inherits through
 * string-path bindings, while colours use dynamic resource keys so they follow resource changes.
 * Each named control is registered in a name scope attached to the stack, so it can be found by
 * name from that layout. LoadDataTemplate creates new controls on every call and returns the root
 * stack.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class UsersPage : ContentPage
    {
        private sealed class LoginFormTemplate
        {
            internal object[] parentValues;
            internal UsersPage root;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor1");

                INameScope nameScope = new NameScope();
                // Attaching the scope to the root stack makes the names registered below
                // resolvable from the returned layout and its descendants.
                NameScope.SetNameScope(layout, nameScope);
                Register(nameScope, "layout", layout);

                layout.Children.Add(new Image
                {
                    Margin = new Thickness(20),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 70,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "iconlogin",
                    VerticalOptions = LayoutOptions.End
                });

                // User name field
                var txtun = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = "Calibrilight",
                    FontSize = 18,
                    Margin = new Thickness(0, 5),
                    HeightRequest = EntryHeight()
                };
                // The user name is shown by a Label, not an Entry, so the input layout displays
                // the bound selectedUserName but gives the user nothing to type into.
                txtun.SetBinding(Label.TextProperty, "selectedUserName");
                txtun.SetDynamicResource(Label.TextColorProperty, "SecoundaryColor");

                var username = new SfTextInputLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(5),
                    ErrorText = "Enter your password",
                    IsHintAlwaysFloated = false,
                    ContainerType = ContainerType.Filled,
                    LeadingViewPosition = ViewPosition.Inside,
                    OutlineCornerRadius = 12
                };
                username.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
                username.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");
                // The hint is a binding built from the "Username" key by Translate, not literal
                // text, so it follows whatever value that binding supplies.
                username.SetBinding(SfTextInputLayout.HintProperty, Translate("Username"));
                username.InputView = txtun;
                layout.Children.Add(username);
                Register(nameScope, "username", username);
                Register(nameScope, "txtun", txtun);

                // Password field
                var txtPW = new Entry
                {
                    ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                    FontFamily = "Calibrilight",
                    FontSize = 18,
                    IsPassword = true,
                    IsSpellCheckEnabled = false,
                    IsTextPredictionEnabled = false,
                    MaxLength = 200,
                    Style = (Style)Application.Current.Resources["EntryStyle"],
                    HeightRequest = EntryHeight()
                };
                // OneWayToSource pushes each typed character into PasswordString, but a change to
                // PasswordString on the context never updates the box. Unlike the colours, the
                // EntryStyle in the initializer is looked up once from application resources, so a
                // missing key throws here and later resource changes do not restyle the entry.
                txtPW.SetBinding(Entry.TextProperty, "PasswordString", BindingMode.OneWayToSource);
                txtPW.SetDynamicResource(Entry.TextColorProperty, "SecoundaryColor");

                var pwLayout = new SfTextInputLayout
                {
                    Margin = new Thickness(5),
                    ContainerType = ContainerType.Filled,
                    EnablePasswordVisibilityToggle = true,
                    FocusedStrokeWidth = 1,
                    OutlineCornerRadius = 12
                };
                pwLayout.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "TextBoxFocusColor");
                pwLayout.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "TextBoxUnFocusColor");
                pwLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("Password"));
                // The error state of the password layout is driven entirely by IsPWEmpty on the
                // binding context, not by the entry's own text.
                pwLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "IsPWEmpty");
                pwLayout.InputView = txtPW;
                layout.Children.Add(pwLayout);
                Register(nameScope, "pwLayout", pwLayout);
                Register(nameScope, "txtPW", txtPW);

                // Remember me
                var rememberMeRow = new StackLayout { Orientation = StackOrientation.Horizontal };

                var rememberMeLabel = new Label
                {
                    FontSize = 14,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    VerticalTextAlignment = TextAlignment.Center
                };
                rememberMeLabel.SetBinding(Label.TextProperty, Translate("RememberMe"));
                rememberMeLabel.SetDynamicResource(Label.TextColorProperty, "SecoundaryColor");
                rememberMeRow.Children.Add(rememberMeLabel);

                var checkBox = new SfSwitch
                {
                    HeightRequest = 25,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5)
                };
                // TwoWay keeps the switch and AutoLogin in step in both directions: a stored value
                // sets the switch on load, and a toggle writes back.
                checkBox.SetBinding(SfSwitch.IsOnProperty, "AutoLogin", BindingMode.TwoWay);
                rememberMeRow.Children.Add(checkBox);
                layout.Children.Add(rememberMeRow);
                Register(nameScope, "checkBox", checkBox);

                // Login button
                var LoginBtn = new Button
                {
                    Margin = new Thickness(5),
                    CornerRadius = 10,
                    FontFamily = "Calibrilight",
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill
                };
                LoginBtn.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                LoginBtn.SetBinding(Button.TextProperty, Translate("Login"));
                // Through the command binding, the button's enabled state follows the command's
                // CanExecute, and a tap runs whatever LoginCommand the context exposes.
                LoginBtn.SetBinding(Button.CommandProperty, "LoginCommand");
                LoginBtn.SetDynamicResource(Button.TextColorProperty, "TertiaryColor");
                layout.Children.Add(LoginBtn);
                Register(nameScope, "LoginBtn", LoginBtn);

                return layout;
            }

            /// <summary>
            /// Wraps TranslateExtension and calls ProvideValue with no service provider, returning
            /// the BindingBase it produces for the given key so it can be passed straight to
            /// SetBinding.
            /// </summary>
            private static BindingBase Translate(string key)
            {
                return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
            }

            private static double EntryHeight()
            {
                // The implicit conversion from OnPlatform picks the value for the running
                // platform: 30 on iOS, 55 on Android or "Windows". Any other platform matches no
                // entry and gets the unset default, 0.
                return new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new[] { Device.iOS }, Value = 30d },
                        new On { Platform = new[] { Device.Android, "Windows" }, Value = 55d }
                    }
                };
            }

            /// <summary>
            /// Registers the element under its name in the given scope; each name may be registered
            /// only once per scope, so reusing a name in LoadDataTemplate would fail.
            /// </summary>
            private static void Register(INameScope nameScope, string name, Element element)
            {
                nameScope.RegisterName(name, element);
                // StyleId is filled with the registered name only when nothing set it earlier, so
                // an existing StyleId is kept.
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }
        }
    }
}
