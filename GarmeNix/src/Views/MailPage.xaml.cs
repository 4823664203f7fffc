/*
 * Registers this page and its view model with a shared app manager, then refreshes the empty-list
 * flag whenever the page appears.
 */
using Xamarin.Forms;
using GarmeNix.ViewsModels;
using Syncfusion.DataSource;
using GarmeNix.Responses;
using GarmeNix.Views;

namespace GarmeNix.Views
{
    public partial class MailPage : ContentPage
    {
        public DataSource DataSource { get => listView.DataSource; }
		public MailPage()
		{
			InitializeComponent();
			VertexAppManager.Instance.MailViewModel = ViewModel;
			VertexAppManager.Instance.MailPage = ViewModel.MailPage = this;
		}

        protected override void OnAppearing()
        {
			// Recomputed on each appearance so the flag tracks mails changed while the page was
			// hidden.
			ViewModel.IsListEmpty = ViewModel.Mails.Count == 0; 
			base.OnAppearing();
        }

		/// <summary>
		/// Null unless BindingContext is a MailViewModel.
		/// </summary>
		public MailViewModel ViewModel => BindingContext as MailViewModel;
    }
}
