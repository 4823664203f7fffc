/*
 * Registers the page and its view model with a shared app manager, then on each appearance shows a
 * disclaimer popup until acceptance is saved. The popup's isRefresh event decides the outcome: a
 * true boolean sender stores acceptance, while false or a non-boolean sender stores false and pops
 * this page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsOptionPage : ContentPage
    {

        /// <summary>
        /// Null when BindingContext is not a NewsOptionViewModel.
        /// </summary>
        public NewsOptionViewModel ViewModel => BindingContext as NewsOptionViewModel;
        public NewsOptionPage()
        {
            // Loads the XAML first so any BindingContext it declares exists before ViewModel is
            // read.
            InitializeComponent();
            VertexAppManager.Instance.NewsOptionViewModel = ViewModel;
            // Chained assignment puts this page on both the manager and the view model.
            VertexAppManager.Instance.NewsOptionPage = ViewModel.NewsOptionPage = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Defaults to false, so the popup reappears on every appearance until acceptance is
            // stored.
            if (!(Xamarin.Essentials.Preferences.Get("isDesclaimer", false)))
            {
                DesclaimerPopup desclaimer = new DesclaimerPopup();
                desclaimer.isRefresh += async (se, ev) =>
                {
                    // The event's sender carries the user's choice rather than the popup itself.
                    if (se is Boolean)
                    {
                        bool bVal = (bool)se;
                        if (bVal)
                        {
                            Xamarin.Essentials.Preferences.Set("isDesclaimer", true);
                        }
                        else
                        {
                            Xamarin.Essentials.Preferences.Set("isDesclaimer", false);
                            await VertexAppManager.Instance.Navigation.PopAsync();                              
                        }
                    }
                    else
                    {
                        Xamarin.Essentials.Preferences.Set("isDesclaimer", false);
                        await VertexAppManager.Instance.Navigation.PopAsync();                       
                    }

                };
                // Not awaited, so OnAppearing returns while the popup is still showing.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(desclaimer);
            }
        }
    }
}
