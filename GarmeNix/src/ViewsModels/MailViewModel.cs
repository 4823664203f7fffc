using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace GarmeNix.ViewsModels
{
    /// <summary>
    /// Binding context of the mail page: the received mails, a search over sender and subject,
    /// opening a mail and writing a new one.
    /// </summary>
    public class MailViewModel : BaseViewModel
    {
        private bool isListEmpty;
        private string searchText;

        public MailPage MailPage { get; set; }

        /// <summary>
        /// The mails of the session, as the mail handlers keep them.
        /// </summary>
        public ObservableCollection<Mail> Mails => VertexAppManager.Instance.DataBuffer.MailsBuffers;

        public bool IsListEmpty
        {
            get { return isListEmpty; }
            set { SetProperty(ref isListEmpty, value); }
        }

        /// <summary>
        /// Opens the tapped mail; the list passes its ItemTappedEventArgs.
        /// </summary>
        public ICommand TapCommand { get; }

        public ICommand OpenNewMailCommand { get; }

        /// <summary>
        /// Shows only the mails whose sender or subject holds the search text.
        /// </summary>
        public ICommand MailSearchCommand { get; }

        public MailViewModel()
        {
            TapCommand = new Command<ItemTappedEventArgs>(async e =>
            {
                if (e.ItemData is Mail mail)
                {
                    await VertexAppManager.Instance.Navigation.PushAsync(new MailDetailsPage(mail), true);
                }
            });
            OpenNewMailCommand = new Command(async () => await VertexAppManager.Instance.Navigation.PushAsync(new SendMailPage(), true));
            MailSearchCommand = new Command<string>(text =>
            {
                searchText = text;
                MailPage.DataSource.Filter = FilterSearch;
                MailPage.DataSource.RefreshFilter();
                IsListEmpty = MailPage.DataSource.DisplayItems.Count == 0;
            });
        }

        private bool FilterSearch(object obj)
        {
            var mail = obj as Mail;
            return string.IsNullOrEmpty(searchText)
                || (mail.SenderName ?? "").IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                || (mail.Subject ?? "").IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public override void OnCallBack()
        {
        }
    }
}
