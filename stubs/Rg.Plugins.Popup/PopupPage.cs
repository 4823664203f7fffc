// Stand-in for Rg.Plugins.Popup's PopupPage (Rg.Plugins.Popup.Pages): a page shown over the app
// by PopupNavigation.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown as a popup over the current page.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>
        /// Whether a tap outside the popup closes it.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }
    }
}
