// Stand-in for Rg.Plugins.Popup's PopupNavigation (Rg.Plugins.Popup.Services): pushes a popup as a
// modal page over the app and pops the last one pushed.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Shows and closes popups.
    /// </summary>
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopupNavigation();
    }

    /// <summary>
    /// Shows each popup as a modal page of the app, on the main thread.
    /// </summary>
    class ModalPopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> popups = new List<PopupPage>();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                popups.Add(page);
                await Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
            });
        }

        /// <summary>
        /// Closes the last popup pushed, when it is the page on top.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var page = popups.LastOrDefault();
                var navigation = Application.Current.MainPage.Navigation;
                if (page != null && navigation.ModalStack.LastOrDefault() == page)
                {
                    popups.Remove(page);
                    await navigation.PopModalAsync(animate);
                }
            });
        }
    }
}
