/*
 * Swaps in a fresh web chart tab on leave if the "AppThemeMode" preference now differs
 * case-insensitively from the view model's FirstTimeValue and a chart page exists.
 */
using System;
using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkModePage : ContentPage
    {
        public DarkModeViewModel ViewModel => BindingContext as DarkModeViewModel;

        public DarkModePage()
        {
            InitializeComponent();
        }
        protected override void OnDisappearing()
        {
            if (!string.Equals(ViewModel.FirstTimeValue, App.ReadPreferences("AppThemeMode"), StringComparison.OrdinalIgnoreCase) && VertexAppManager.Instance.WebChartPage != null)
            {
                // Clears the stored chart page first, then replaces it; the main page must be a
                // MultiPage with at least two children.
                VertexAppManager.Instance.WebChartPage = null;
                ((MultiPage<Page>)VertexAppManager.Instance.MainPage).Children[1] = new WebChartPage();
            }
            base.OnDisappearing();
        }
    }
}
