/*
 * Alerts screen code-behind that loads its XAML, follows a dynamic background resource and
 * registers itself and its view model on the shared VertexAppManager instance.
 */
using Syncfusion.DataSource;
using Syncfusion.SfNumericTextBox.XForms;
using GarmeNix.Models;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class AlertsPage : ContentPage
    {
        /// <summary>
        /// Null when BindingContext is unset or is not an AlertsViewModel.
        /// </summary>
        public AlertsViewModel ViewModel => BindingContext as AlertsViewModel;

        public DataSource DataSource => listView.DataSource;
        public AlertsPage()
        {
            InitializeComponent();
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
            Application.Current.Resources.TryGetValue("PageBackgroundColor1", out var myColor);
            VertexAppManager.Instance.AlertsPage = this;
            // ViewModel is read once here, so a BindingContext assigned after construction does
            // not reach the manager.
            VertexAppManager.Instance.AlertsViewModel = ViewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
