using GarmeNix.ViewsModels;
using GarmeNix.Responses;
using Xamarin.Forms;

namespace GarmeNix.Views
{
	public partial class EditAlertPage : ContentPage
	{
		public AlertViewModel alertsViewModel;
		public EditAlertPage(Alert alert)
		{
			alertsViewModel = new AlertViewModel(alert);
			// BindingContext is set before InitializeComponent so XAML bindings resolve against
			// the view model.
			this.BindingContext = alertsViewModel;
			InitializeComponent();
			alertsViewModel.PriceValue = alert.Value;
		}


		protected override void OnDisappearing()
		{

			// Detaches the handler from the current Symbol instance, so Symbol must still be the
			// object it was attached to. A page built without an alert has no view model.
			if (alertsViewModel != null)
				alertsViewModel.Symbol.PropertyChanged -= alertsViewModel.Symbol_PropertyChanged;
			base.OnDisappearing();
		}
	}
}
