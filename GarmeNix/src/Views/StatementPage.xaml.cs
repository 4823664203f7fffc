/*
 * Collects a statement period and account from the user, then starts the statement reports for it.
 * The constructor fills the account picker and sets default limits and times. The button handler
 * checks the period and opens the report grid page. It then clears the statement buffers, writes
 * the period and account details to the shared DataBuffer, and sends three report requests through
 * ClientService.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatementPage : ContentPage
    {
        /// <summary>
        /// The picker holds only the current account's id, selected at index 0. The start date
        /// cannot be later than now, and the default times cover a whole day, 00:00 to 23:59.
        /// </summary>
        public StatementPage()
        {
            InitializeComponent();

            ObservableCollection<string> AccountsCollection = new ObservableCollection<string>();
            AccountsCollection.Add(VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId.ToString());

            FromDatePicker.MaximumDate = DateTime.Now;

            FromTimePicker.Time = new TimeSpan(0, 0, 0);
            ToTimePicker.Time = new TimeSpan(23, 59, 0);

            picker.DataSource = AccountsCollection;
            picker.SelectedIndex = 0;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Each date is joined with its time before comparing, so only a strictly earlier end
            // is rejected. For example, 10:00 to 09:00 on the same day shows the toast, while
            // equal instants pass.
            var From = FromDatePicker.Date.Add(FromTimePicker.Time);
            var to = ToDatePicker.Date.Add(ToTimePicker.Time);
            if (to < From)
            {
                App.ToastMSG("Invalid Date", true, false);
                return;
            }
            

            // The grid page wraps the positions buffer and is shown modally on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                VertexAppManager.Instance.DataBuffer.ReportsPage = new GridPage(VertexAppManager.Instance.DataBuffer.StatementPositionsBuffer);
                VertexAppManager.Instance.Navigation.PushModalAsync(VertexAppManager.Instance.DataBuffer.ReportsPage);
            });

           
            // clear DataBuffer
            VertexAppManager.Instance.DataBuffer.StatementPositionsBuffer.Clear();
            VertexAppManager.Instance.DataBuffer.StatementTransBuffer.Clear();

            string toDateString;
            string fromDateString;

            // For Arabic, the thread's current culture formats the dates. Other languages use the
            // culture of the localization manager.
            if (VertexAppManager.Instance.SelectedLanguage.ToLower() == "ar")
            {
                toDateString = ToDatePicker.Date.ToString("dd/MM/yyy");
                fromDateString = FromDatePicker.Date.ToString("dd/MM/yyy");
            }
            else
            {
                toDateString = ToDatePicker.Date.ToString("dd/MM/yyy", LocalizationResourceManager.Current.CurrentCulture);
                fromDateString = FromDatePicker.Date.ToString("dd/MM/yyy", LocalizationResourceManager.Current.CurrentCulture);
            }

            // TimeSpan.ToString appends ".fffffff" only when there are fractional seconds. Cutting
            // at the dot turns "23:59:00.5000000" into "23:59:00".
            var t = ToTimePicker.Time.ToString();
            var point = t.IndexOf(".");
            if (point != -1)
            {
                t = t.Substring(0, t.IndexOf("."));
            }
            var toDate = toDateString + " " + t;

            VertexAppManager.Instance.DataBuffer.ReportTODate = toDate;

            var f = FromTimePicker.Time.ToString();
            point = f.IndexOf(".");
            if (point != -1)
            {
                f = f.Substring(0, point);
            }

            // Accounts with id 0 are left out of the statement's account list.
            var reportAccounts = VertexAppManager.Instance.DataBuffer.AccountsBuffer.Where(a => a.AccountId != 0).ToList();

           
            VertexAppManager.Instance.DataBuffer.StatementReportAccounts = reportAccounts;

            var fromDate = fromDateString + " " + f;

            VertexAppManager.Instance.DataBuffer.ReportFromDate = fromDate;

            var selectedAccount = picker.Text;
            // The picker text is matched against each buffered account id as a string. The first
            // match supplies the client id for the requests.
            var statementAccount = VertexAppManager.Instance.DataBuffer.AccountsBuffer.Where(a => a.AccountId.ToString() == selectedAccount).FirstOrDefault();
            VertexAppManager.Instance.ClientService.GetStatementReport(statementAccount.ClientId, selectedAccount, fromDate, toDate);
           
            VertexAppManager.Instance.DataBuffer.ReportAccount = statementAccount;
            VertexAppManager.Instance.DataBuffer.ReportSelectedAccount = selectedAccount;
            // All three requests share the same client, account and period strings.
            VertexAppManager.Instance.ClientService.GetTransStatementReport(statementAccount.ClientId, selectedAccount, fromDate, toDate);
            VertexAppManager.Instance.ClientService.GetPosStatementReport(statementAccount.ClientId, selectedAccount, fromDate, toDate);
           

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This pops the main page's navigation stack, not the modal grid page.
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void SfCheckBox_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // IsChecked is a nullable bool, so Value copies its current state into the
            // cancelled-orders flag.
            VertexAppManager.Instance.DataBuffer.ReportWithCancelledOrders = CancelledCheckbox.IsChecked.Value;
        }
    }
}
