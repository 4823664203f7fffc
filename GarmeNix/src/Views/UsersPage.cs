/*
 * Builds, in code, the visual tree for one user entry: a rounded frame holding a three-column grid
 * with a company logo, two stacked labels and a delete button. Data comes from bindings against
 * each item's binding context (ServerName, Username, CompanyLogo, CompanyLogoBackup), and colors
 * come from dynamic resources, so theme changes update existing items. The delete button's command
 * lives on the binding context of an element named "listView", which FindByName locates through
 * the name scopes of parentValues. parentValues must therefore be set before LoadDataTemplate is
 * called.
 */
using FFImageLoading.Forms;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarmeNix.Views
{
    public partial class UsersPage
    {
        private sealed partial class UserItemTemplate
        {
            /// <summary>
            /// Ancestor objects whose name scopes FindByName searches in array order; must be
            /// non-null when LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;
            internal UsersPage root;

            /// <summary>
            /// Called once per realized item; every call returns a new, independent element tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // Gives each created frame a fresh name scope of its own rather than sharing an
                // ancestor's.
                NameScope.SetNameScope(frame, new NameScope());
                Grid.SetRow(frame, 1);
                // Dynamic resources are resolved by key from the resource hierarchy and re-applied
                // if the resource is replaced later.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "mngFrmBgColor");
                frame.SetDynamicResource(Frame.BorderColorProperty, "mngFrmContentBorderColor");

                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(10),
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // Columns are auto, star and auto. The text column takes whatever is left. For
                // example, a 300-wide grid minus 20 of padding, a 40-wide logo, a 26-wide delete
                // button and two 10-unit column gaps leaves 194.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var logoEffectsView = new SfEffectsView
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(10, 0),
                    CornerRadius = new Thickness(21),
                    HeightRequest = 55,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TouchDownEffects = SfEffects.Highlight,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 40,
                };
                Grid.SetColumn(logoEffectsView, 0);
                logoEffectsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "mngImgBgColor");

                var logoImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                };
                Grid.SetRow(logoImage, 0);
                Grid.SetColumn(logoImage, 0);
                // If CompanyLogo fails to load, CompanyLogoBackup is shown instead; while loading,
                // the placeholder points at the same CompanyLogo source.
                logoImage.SetBinding(CachedImage.ErrorPlaceholderProperty, "CompanyLogoBackup");
                logoImage.SetBinding(CachedImage.LoadingPlaceholderProperty, "CompanyLogo");
                logoImage.SetBinding(CachedImage.SourceProperty, "CompanyLogo");
                logoEffectsView.Content = logoImage;
                grid.Children.Add(logoEffectsView);

                var textStack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                Grid.SetColumn(textStack, 1);

                var serverNameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                serverNameLabel.SetBinding(Label.TextProperty, "ServerName");
                serverNameLabel.SetDynamicResource(Label.TextColorProperty, "mngContentHeaderTextColor");
                textStack.Children.Add(serverNameLabel);

                var usernameLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                usernameLabel.SetBinding(Label.TextProperty, "Username");
                usernameLabel.SetDynamicResource(Label.TextColorProperty, "mngCompanyTextColor");
                textStack.Children.Add(usernameLabel);
                grid.Children.Add(textStack);

                // The outer view is 26 by 26, and the inner view sits inside it with a 1-unit
                // margin. The outer FilterDefaultColor background therefore shows as a 1-unit ring
                // around the inner 24 by 24 FilterBgColor area.
                var deleteOuterEffectsView = new SfEffectsView
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    CornerRadius = new Thickness(10),
                    HeightRequest = 26,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TouchDownEffects = SfEffects.Highlight,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 26,
                };
                Grid.SetColumn(deleteOuterEffectsView, 2);
                deleteOuterEffectsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "FilterDefaultColor");

                var deleteEffectsView = new SfEffectsView
                {
                    Margin = new Thickness(1),
                    Padding = new Thickness(0),
                    CornerRadius = new Thickness(21),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TouchDownEffects = SfEffects.Scale,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                deleteEffectsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "FilterBgColor");
                // The source element is looked up once, when the template is built. The path reads
                // DeleteUserCommand from that element's binding context, the list's view model,
                // rather than from the item, whose context is the user.
                deleteEffectsView.SetBinding(SfEffectsView.TouchDownCommandProperty, new Binding("BindingContext.DeleteUserCommand", source: FindByName("listView")));
                // A "." path passes the item's whole binding context, the user object, as the
                // command parameter.
                deleteEffectsView.SetBinding(SfEffectsView.TouchDownCommandParameterProperty, ".");

                var crossImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 10,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = ImageSource.FromFile("ic_cross"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 10,
                };
                deleteEffectsView.Content = crossImage;
                deleteOuterEffectsView.Content = deleteEffectsView;
                grid.Children.Add(deleteOuterEffectsView);

                frame.Content = grid;
                return frame;
            }

            /// <summary>
            /// Checks each entry of parentValues in order. Entries that are not BindableObjects, or
            /// that have no name scope, are skipped. The first non-null match wins, so an earlier
            /// parent shadows a later one with the same name. Returns null when nothing matches.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
