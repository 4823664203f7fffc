/*
 * Lets the user build a list of mail recipients and send one subject and message to all of them.
 * add_Clicked checks the recipient entry, either fully or for emptiness only, depending on which
 * of the validate/notValidate controls is selected. It then appends to recipientList, which the
 * other handlers share. sendButton_Clicked maps that list to DTO.MailRecipient values, calls
 * MailConnection.SendMail and clears the form on success. CreateRecipientItemView builds each row
 * with a checkbox bound to IsSelected and a label bound to Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.ObjectModel;
using Plugin.Connectivity;
using Xamarin.Essentials;
using GarmeNix.BaseView;
using MvvmHelpers;
using GarmeNix.ViewsModels;
using GarmeNix.Services;
using GarmeNix.CustomControls;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendMailPage : ContentPage
	{
        /// <summary>
        /// A plain List raises no change events, so every handler that changes it reassigns
        /// recipientsList.ItemsSource to make the view show the new contents.
        /// </summary>
        List<MailRecipient> recipientList;
        public SendMailPage ()
		{
			InitializeComponent ();
            recipientList = new List<MailRecipient>();
            // This is bound after InitializeComponent, because only then do the named controls
            // exist.
            recipientsList.ItemsSource = recipientList;
        }
		protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        private async void sendButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty list stops the send before any connection is made; the alert's title is
                // the configured app name.
                if (recipientList.Count == 0)
                {
                    await App.Instance.AlertAsync(GrammarChecking.FixGrammars("Recipient".i8()), ConfigHelper.GetValue(ConfigHelper.appName));
                    return;
                }
                // Only Email and Name are copied, so IsSelected plays no part in sending. The
                // null-conditional Trim passes null for an empty subject or message.
                var recs = recipientList.Select(r => new DTO.MailRecipient(r.Email, r.Name)).ToArray();
                var res = await new MailConnection().SendMail(subjectEntry.Text?.Trim(), messageEntry.Text?.Trim(), recs);
                // The entries and the list are reset only on success; after a failed result the
                // user's input stays for another try.
                if (res.Success)
                {
                    subjectEntry.Text = null;
                    messageEntry.Text = null;
                    recipientEntry.Text = null;
                    toEntry.Text = null;
                    recipientList.Clear();
                    // The same list instance, now empty, stays in recipientList, and the next
                    // add_Clicked binds it again.
                    recipientsList.ItemsSource = null;
                    await App.Instance.AlertAsync(GrammarChecking.FixGrammars("Email successfully sent.".i8()), ConfigHelper.GetValue(ConfigHelper.appName));
                } else
                {
                    await App.Instance.AlertAsync(GrammarChecking.FixGrammars("Failed to send email. Please try again.".i8()), ConfigHelper.GetValue(ConfigHelper.appName));
                }
            }
            catch (Exception)
            {
                // Any exception, from mapping or sending, shows the same alert as a failed result.
                await App.Instance.AlertAsync(GrammarChecking.FixGrammars("Failed to send email. Please try again.".i8()), ConfigHelper.GetValue(ConfigHelper.appName));
            }
        }
        private void validate_Clicked(object sender, EventArgs e)
        {
            // Each of these two handlers selects its own control and deselects the other, so after
            // either click exactly one option is active.
            validate.IsSelected = true;
            notValidate.IsSelected = false;
        }
        private void notvalidate_Clicked(object sender, EventArgs e)
        {
            notValidate.IsSelected = true;
            validate.IsSelected = false;
        }
        private void add_Clicked(object sender, EventArgs e)
        {
            // When validating is selected, recipientEntry must be non-empty and pass EmailValid.
            // Otherwise only recipientEntry has to be non-empty.
            if (validate.IsSelected)
            {
                // Trimming first means whitespace-only input counts as empty.
                if (string.IsNullOrEmpty(recipientEntry.Text?.Trim()))
                {
                    DisplayAlert(GrammarChecking.FixGrammars("Wrong Entry".i8()), GrammarChecking.FixGrammars("Please enter a value in email address field.".i8()), GrammarChecking.FixGrammars("Ok".i8()));
                    return;
                }
                // EmailValid is given the untrimmed entry text.
                if (!new EmailValid().IsValid(recipientEntry.Text))
                {
                    DisplayAlert(GrammarChecking.FixGrammars("Error".i8()), GrammarChecking.FixGrammars("Not a valid email address. Enter a valid email address to proceed".i8()), GrammarChecking.FixGrammars("Ok".i8()));
                    return;
                }
            } else
            {
                if (string.IsNullOrEmpty(recipientEntry.Text?.Trim()))
                {
                    DisplayAlert(GrammarChecking.FixGrammars("Wrong Entry".i8()), GrammarChecking.FixGrammars("Please enter a value in email address field.".i8()), GrammarChecking.FixGrammars("Ok".i8()));
                    return;
                }
            }
            if (recipientList.Any(rl => rl.Email == recipientEntry.Text?.Trim()))
            {
                DisplayAlert("Duplicate Entry", "Email address already entered.", GrammarChecking.FixGrammars("Ok".i8()));
                return;
            }
            // Name comes straight from toEntry and may be null when that field is left blank.
            recipientList.Add(new MailRecipient { Email = recipientEntry.Text, Name = toEntry.Text });
            recipientEntry.Text = null;
            toEntry.Text = null;
            // Setting null first makes the view rebuild its rows, since assigning the same
            // reference again would not count as a change.
            recipientsList.ItemsSource = null;
            recipientsList.ItemsSource = recipientList;
        }
        private void IsCheckedChanged(object sender, EventArgs e)
        {
            var checkbox = (CheckBox)sender;
            if ((bool)checkbox.IsChecked)
            {
                // ToList forces the lazy Select to run, which sets IsSelected on every recipient;
                // the list it produces is thrown away.
                recipientList.Select(a => a.IsSelected = true).ToList();
                CheckBox checkBox = new CheckBox();
                for (int i = 0; i < recipientList.Count; i++)
                {
                    CheckBoxGroup.Children.Remove(checkBox);
                    checkBox.IsChecked = true;
                    CheckBoxGroup.Children.Add(checkBox);
                }
            }
            else
            {
                // The binding is cleared here and restored after the loop, so the rows read
                // IsSelected again once the recipients are reset.
                recipientsList.ItemsSource = null;
                CheckBox checkBox = new CheckBox();
                for (int i = 0; i < recipientList.Count; i++)
                {
                    CheckBoxGroup.Children.Remove(checkBox);
                    recipientList.Select(a => a.IsSelected = false).ToList();
                    checkBox.IsChecked = false;
                    CheckBoxGroup.Children.Add(checkBox);
                }
                recipientsList.ItemsSource = recipientList;
            }
        }
        private void DeleteItem_Clicked(object sender, EventArgs e)
        {
            // The context menu item's BindingContext is the MailRecipient of the row that was
            // swiped or pressed.
            var toDoItem = (MailRecipient)(sender as MenuItem).BindingContext;
            recipientList.Remove(toDoItem);
            recipientsList.ItemsSource = null;
            recipientsList.ItemsSource = recipientList;
        }
        private DataTemplate CreateRecipientItemTemplate()
        {
            // The factory is called once per row, so each recipient gets its own view tree.
            return new DataTemplate(CreateRecipientItemView);
        }
        private object CreateRecipientItemView()
        {
            var itemLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };
            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill
            };
            var selectCheckBox = new CheckBox
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRowSpan(selectCheckBox, 2);
            Grid.SetColumn(selectCheckBox, 0);
            // A TwoWay binding means ticking a row's checkbox writes back to that recipient's
            // IsSelected.
            selectCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
            // The light and dark colours are looked up through FindResourceValue and are null if
            // neither dictionary has the key.
            selectCheckBox.SetOnAppTheme<object>(CheckBox.ColorProperty, FindResourceValue("LightOnBackgroundColor"), FindResourceValue("DarkOnBackgroundColor"));
            rowLayout.Children.Add(selectCheckBox);
            var nameLabel = new Label
            {
                FontFamily = "Calibrilight",
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            // A dynamic resource lets the label's colour follow later changes to the
            // PageTitleColor resource.
            nameLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            rowLayout.Children.Add(nameLabel);
            itemLayout.Children.Add(rowLayout);
            // A thin, faint grey line divides each row from the next.
            itemLayout.Children.Add(new BoxView
            {
                BackgroundColor = Color.Gray,
                HeightRequest = 0.5,
                Opacity = 0.2
            });
            return itemLayout;
        }
        private object FindResourceValue(string key)
        {
            // The page's own resources are checked before the application's, so a page-level key
            // overrides an app-level one with the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
