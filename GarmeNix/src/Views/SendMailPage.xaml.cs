/*
 * Code-behind for a mail composing page that loads the shared department list into its view model
 * and lets the user choose who receives the message. Focusing the recipients entry or tapping the
 * recipients area opens an action sheet. Choosing clients focuses the entry for typing. Choosing
 * departments clears the recipient text and shows a popup where each department picked is appended
 * to matching comma-separated name and ID strings.
 */
using System;
using GarmeNix.CustomControls;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using GarmeNix.Views;
using Acr.UserDialogs;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.Views
{
    public partial class SendMailPage : ContentPage
    {
        /// <summary>
        /// Holds the most recent action sheet choice; both handlers overwrite it on every call.
        /// </summary>
        string result;
        /// <summary>
        /// The as-cast yields null when the binding context is not a SendMailViewModel, and the
        /// constructors would then throw in their loops.
        /// </summary>
        public SendMailViewModel ViewModel => BindingContext as SendMailViewModel;
        public SendMailPage()
        {
            InitializeComponent();

            // Departments are copied in buffer order, so a picker index maps directly to this list
            // in pickerDepartment_SelectedIndexChanged.
            foreach (var department in VertexAppManager.Instance.DataBuffer.DepartmentsBuffer)
            {
                ViewModel.Departments.Add(department);
            }

        }

        /// <summary>
        /// After loading departments, prefills the recipient text and subject from the given
        /// values.
        /// </summary>
        public SendMailPage(string username, string subject)
        {
            InitializeComponent();


            foreach (var department in VertexAppManager.Instance.DataBuffer.DepartmentsBuffer)
            {
                ViewModel.Departments.Add(department);
            }

            ViewModel.SenderUsernames = username;
            ViewModel.Subject = subject;

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();


        }

        private void pickerDepartment_SelectedIndexChanged(object sender, EventArgs e)
        {

            var picker = (Picker)sender;

            // An index of -1 means nothing is selected, so there is nothing to append.
            if (picker.SelectedIndex != -1)
            {
                var selectedDepartment = ViewModel.Departments[picker.SelectedIndex];

                // Example: picking Sales (ID 3) and then HR (ID 7) gives "Sales, HR" and "3, 7",
                // keeping names and IDs in the same order.
                if (string.IsNullOrEmpty(ViewModel.SenderUsernames))
                {
                    ViewModel.SenderUsernames = selectedDepartment.Name;
                    ViewModel.DeptIds = selectedDepartment.ID.ToString();
                }
                else
                {
                    ViewModel.SenderUsernames += ", " + selectedDepartment.Name;
                    ViewModel.DeptIds += ", " + selectedDepartment.ID.ToString();
                }


            }
        }

        private void pickerSenderType_SelectedIndexChanged(object sender, EventArgs e)
        {

            var picker = (Picker)sender;

            // Index 0 leaves the current recipients alone; any other index clears them and opens
            // the department popup.
            if (picker.SelectedIndex != 0)
            {
                ViewModel.SenderUsernames = string.Empty;
                ViewModel.IsPopupVisible = true;
            }
                
        }


        public static void ShowKeyboard(View pView)
        {
        }

        private async void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            result = await UserDialogs.Instance.ActionSheetAsync(LocalizationResourceManager.Current.GetValue("SelectReceiversType"), LocalizationResourceManager.Current.GetValue("Cancel"), null, null, LocalizationResourceManager.Current.GetValue("Clients"), LocalizationResourceManager.Current.GetValue("Depts"));
            // The network check runs after the sheet closes, so when offline the user's choice is
            // discarded without any effect.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {

                return;
            }
            // Matching uses the same localized strings passed as button labels above, so both must
            // come from the same resource keys.
            if (result == LocalizationResourceManager.Current.GetValue("Clients"))
            {
                ViewModel.SelectedSenderType = LocalizationResourceManager.Current.GetValue("Clients");
                recievers.Focus();
            }
            else if (result == LocalizationResourceManager.Current.GetValue("Depts"))
            {
                ViewModel.IsPopupVisible = true;
                ViewModel.SelectedSenderType = LocalizationResourceManager.Current.GetValue("Depts");
                recievers.Unfocus();
                // Clearing here makes the next department pick start a fresh list through the
                // empty-string branch.
                ViewModel.SenderUsernames = string.Empty;
            }

        }

        /// <summary>
        /// Same flow as CustomEntry_Focused, started by a tap instead of focus.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            result = await UserDialogs.Instance.ActionSheetAsync(LocalizationResourceManager.Current.GetValue("SelectReceiversType"), LocalizationResourceManager.Current.GetValue("Cancel"), null, null, LocalizationResourceManager.Current.GetValue("Clients"), LocalizationResourceManager.Current.GetValue("Depts"));
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {

                return;
            }
            if (result == LocalizationResourceManager.Current.GetValue("Clients"))
            {
                ViewModel.SelectedSenderType = LocalizationResourceManager.Current.GetValue("Clients");
                recievers.Focus();
            }
            else if (result == LocalizationResourceManager.Current.GetValue("Depts"))
            {
                ViewModel.IsPopupVisible = true;
                ViewModel.SelectedSenderType = LocalizationResourceManager.Current.GetValue("Depts");
                recievers.Unfocus();
                ViewModel.SenderUsernames = string.Empty;
            }
        }
    }
}
