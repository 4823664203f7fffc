/*
 * Registers the page and its view model with the shared VertexAppManager when constructed, and
 * sends back presses to the view model's home navigation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloomNewsPage : ContentPage
    {
        public Syncfusion.DataSource.DataSource DataSource
        {
            get
            {
                return this.listView.DataSource;
            }
        }

        /// <summary>
        /// Null when BindingContext is not a BloomNewsViewModel.
        /// </summary>
        public BloomNewsViewModel ViewModel => BindingContext as BloomNewsViewModel;

        public BloomNewsPage()
        {
            try
            {
                InitializeComponent();
                VertexAppManager.Instance.BloomNewsViewModel = ViewModel;
                // The chained assignment gives the manager and the view model the same page
                // reference.
                VertexAppManager.Instance.BloomNewsPage = ViewModel.BloomNewsPage = this;
            }
            catch (Exception ex)
            {
                var messag = ex.Message;
            }
        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            this.ViewModel.GoToHome(null);
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
