/*
 * Code-behind for the login page that drives an organization picker and an optional OTP step. When
 * the autocomplete control reports it has loaded, the page sets the demo badge, clears the
 * credential fields, may switch into OTP mode, and then asks the view model to load organizations.
 * Tapping an organization stores it in Preferences and swaps the list for a filled-in editor. The
 * login button writes a "Junicode" preference chosen from the selected organization index, then
 * calls viewModel.Submit. A template builder creates username rows whose delete glyph invokes a
 * command taken from the txtUN element's binding context.
 */
using System;
using GarmeNix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // Builds the XAML-declared controls such as imageDemo, editorUsername, OtpGrid and
            // viewModel, which every handler below uses, so it must run first.
            InitializeComponent();
        }

        /// <summary>
        /// The steps run in order inside one try, so an exception at any step skips the rest,
        /// including GetOrganizations, and is then discarded.
        /// </summary>
        private void LoginPage_Loaded(object sender, Syncfusion.SfAutoComplete.XForms.AutoCompleteLoadedEventArgs e)
        {
            try
            {
                if (Connections.Connection.Instance.IsDemo == true)
                {
                    imageDemo.IsVisible = true;
                }
                else
                {
                    imageDemo.IsVisible = false;
                }
                // Both branches clear the username, but only the else branch clears the password:
                // IsQuickTeller true with IsMastercard false keeps the password text.
                if (Connections.Connection.IsQuickTeller == true && Connections.Connection.IsMastercard == false)
                {
                    editorUsername.Text = "";
                }
                else
                {
                    editorUsername.Text = "";
                    editorPassword.Text = "";
                }
                // A null or empty devicecode fails the test, so the OTP layout shows only
                // when a device code is set and IsMastercard is false.
                if ((Users.devicecode != null && Users.devicecode != "") && Connections.Connection.IsMastercard == false)
                {

                    // OTP mode relabels the button as SUBMIT, shows the OTP grid and hides the
                    // organization tree.
                    LoginButton.Text = "SUBMIT";
                    OtpGrid.IsVisible = true;
                    treeView.IsVisible = false;
                }
                // The organization load is started last, after the visible layout has been
                // settled.
                viewModel.GetOrganizations();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Leaf nodes get no expander arrow; a null argument is ignored, but e.Node itself is used
        /// without a check.
        /// </summary>
        private void treeView_TreeViewNodeDrawn(object sender, Syncfusion.SfTreeView.XForms.TreeViewNodeDrawnEventArgs e)
        {
            if(e != null)
            {
                if(e.Node.HasChildNodes == false)
                {
                    e.ShowExpanderView = false;
                }
            }
        }

        /// <summary>
        /// An empty CheckCode means the Junicode preference is recomputed before submitting;
        /// otherwise the stored Junicode stays as it was and Submit runs directly.
        /// </summary>
        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(CheckCode.Text) || CheckCode.Text == null)
            {
                // The branches are tested top to bottom, so if several codeIndex values equal
                // OrganizationIndex the first wins; for example, a match on codeIndexA3 with
                // organization text present stores "3". Every branch ends in Submit, after the
                // preference has been written.
                if(viewModel.OrganizationIndex == Users.codeIndexA1 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "1"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA2 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "2"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA3 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "3"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA4 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "4"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA5 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "5"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA6 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "6"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA7 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "7"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA8 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "8"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA9 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "9"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA10 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "10"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA11 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "11"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexA12 && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", "12"); viewModel.Submit();
                }
                else if (viewModel.OrganizationIndex == Users.codeIndexANot && !string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", ""); viewModel.Submit();
                }
                else if (string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", ""); viewModel.Submit();
                }
                else if (!string.IsNullOrEmpty(editorOrganization.Text))
                {
                    Preferences.Set("Junicode", ""); viewModel.Submit();
                }    
            }
            else viewModel.Submit();
        }

        private void ListView_ItemTapped(object sender, Syncfusion.SfListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                // The tapped item's ToString text is the stored value; a null ItemData throws here
                // and is swallowed, leaving the list visible.
                Preferences.Set("organization", @e.ItemData.ToString());
                editorOrganization.IsVisible = true;
                // The same value is passed as the default, so the editor shows the tapped item's
                // text.
                editorOrganization.Text = Preferences.Get("organization", @e.ItemData.ToString());
                ListOrganization.IsVisible = false;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each row is a two-column grid: a star-width column for the username and a fixed 40-unit
        /// column for the delete glyph.
        /// </summary>
        private DataTemplate CreateUsernameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid();
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var usernameLabel = new Label
                {
                    Margin = new Thickness(20, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(usernameLabel, 0);
                Grid.SetColumn(usernameLabel, 0);
                // The path is resolved against each row's item, so items need a Username property.
                usernameLabel.SetBinding(Label.TextProperty, new Binding("Username"));
                // A dynamic resource keeps the color in step with later changes to the
                // "SecoundaryColor" resource; the key must match that spelling.
                usernameLabel.SetDynamicResource(Label.TextColorProperty, "SecoundaryColor");
                itemGrid.Children.Add(usernameLabel);

                var deleteLabel = new Label
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    FontSize = 25,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = "⨯",
                    VerticalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deleteLabel, 0);
                Grid.SetColumn(deleteLabel, 1);
                deleteLabel.SetDynamicResource(Label.TextColorProperty, "SecoundaryColor");

                var deleteTap = new TapGestureRecognizer();
                // The command source is the txtUN element, looked up when the template is built,
                // and the command is read from that element's BindingContext. The parameter "."
                // passes the row's own item to DeleteButtonCommand.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteButtonCommand", source: this.FindByName<Element>("txtUN")));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteLabel.GestureRecognizers.Add(deleteTap);
                itemGrid.Children.Add(deleteLabel);

                return itemGrid;
            });
        }
    }
}
