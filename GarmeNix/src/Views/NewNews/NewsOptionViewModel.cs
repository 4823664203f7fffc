/*
 * Backs a list of news sources by exposing the app manager's news details and a tap command.
 * Tapping an item serializes that NewsDetail to JSON, stores it in preferences under "newsdetail",
 * and then pushes a BloomNewsPage, so the preference is written before navigation starts.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using GarmeNix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace GarmeNix.Views.NewNews
{
    public class NewsOptionViewModel : BaseViewModel
    {
        public NewsOptionPage NewsOptionPage { get; internal set; }

        /// <summary>
        /// Read from the singleton on every get, not cached in this view model.
        /// </summary>
        public ObservableCollection<NewsDetail> NewsDetails => VertexAppManager.Instance.GetNewsDetails();
        public ICommand OpenNewsListCommand { get; private set; }

        public NewsOptionViewModel()
        {
            OpenNewsListCommand = new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>((query) =>
            {
                // The cast requires ItemData to be a NewsDetail; any other item type throws
                // InvalidCastException.
                OpenNewsListPage((NewsDetail)query.ItemData);
            });
        }

        private void OpenNewsListPage(NewsDetail newsdetail)
        {
            // A null selection does nothing: no preference is written and no page is pushed.
            if (newsdetail != null)
            {
                // All four properties are serialized, and each tap overwrites the previous stored
                // value.
                var keyString = JsonConvert.SerializeObject(newsdetail);
                Preferences.Set("newsdetail", keyString);
                // PushAsync is not awaited, so the method returns before navigation completes.
                VertexAppManager.Instance.Navigation.PushAsync(new BloomNewsPage());
            }
        }
        public override void OnCallBack()
        {

        }
    }

    public class NewsDetail
    {
        public string NewsName { get; set; }
        public string InternalName { get; set; }
        public string NewsLogo { get; set; }
        public string NewsUrl { get; set; }
    }
}
