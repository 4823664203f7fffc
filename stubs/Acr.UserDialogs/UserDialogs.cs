// Stand-in for Acr.UserDialogs' UserDialogs (Acr.UserDialogs): each dialog is shown through the
// current page's DisplayAlert, DisplayActionSheet or DisplayPromptAsync on the main thread, and
// answers what the page got; a toast is shown text, which PhoneHost prints.
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PhoneHost;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The dialogs the app shows.
    /// </summary>
    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        void Alert(AlertConfig config);

        void Alert(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PageDialogs();
    }

    /// <summary>
    /// Shows each dialog on the page the user sees.
    /// </summary>
    class PageDialogs : IUserDialogs
    {
        /// <summary>
        /// The loading mask draws nothing on this phone.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
        }

        public void HideLoading()
        {
        }

        public void Alert(AlertConfig config)
        {
            Alert(config.Message, config.Title, config.OkText);
        }

        public void Alert(string message, string title = null, string okText = null)
        {
            Device.InvokeOnMainThreadAsync(() => TopPage().DisplayAlert(title, message, okText ?? "Ok"));
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText, cancelToken);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return Answer(Device.InvokeOnMainThreadAsync(() => TopPage().DisplayAlert(title, message,
                okText ?? "Ok", cancelText)), cancelToken);
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var text = await Answer(Device.InvokeOnMainThreadAsync(() => TopPage().DisplayPromptAsync(config.Title, config.Message,
                config.OkText, config.CancelText)), cancelToken);
            return new PromptResult(text != null, text);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            return Answer(Device.InvokeOnMainThreadAsync(() => TopPage().DisplayActionSheet(title, cancel, destructive, buttons)), cancelToken);
        }

        public void Toast(ToastConfig config)
        {
            Phone.Print("toast: " + config.Message + (config.Action != null ? " [" + config.Action.Text + "]" : ""));
        }

        /// <summary>
        /// The page on top: the last modal page, else the main page, followed down through
        /// navigation, flyout and tabbed pages.
        /// </summary>
        static Page TopPage()
        {
            var page = Application.Current.MainPage;
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        page = flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        /// <summary>
        /// The page's answer, or a cancelled task when cancelToken fires first.
        /// </summary>
        static async Task<T> Answer<T>(Task<T> dialog, CancellationToken? cancelToken)
        {
            if (cancelToken == null)
            {
                return await dialog;
            }
            var cancelled = new TaskCompletionSource<T>();
            using (cancelToken.Value.Register(() => cancelled.TrySetCanceled()))
            {
                return await await Task.WhenAny(cancelled.Task, dialog);
            }
        }
    }
}
