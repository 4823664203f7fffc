/*
 * Backs a searchable news list. It exposes the shared news buffer and filters the Syncfusion
 * list's data source by title as the user types. It keeps IsListEmpty in step with the rows shown
 * and opens a details page for a tapped item. NewsPage must be assigned before a search runs,
 * because ExecuteNewsSearch reads its DataSource.
 */
using Syncfusion.ListView.XForms;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarmeNix.ViewsModels
{
    public class NewsViewModel : BaseViewModel
	{
		private bool _isListEmpty;
		private string searchText;

        public ICommand NewsSearchCommand { get; private set; }
        public ICommand TapCommand { get; private set; }

        public bool IsListEmpty { get => _isListEmpty; set => SetProperty(ref _isListEmpty, value); }

        public NewsPage NewsPage { get; internal set; }

        /// <summary>
        /// Returns the shared buffer itself, so items added to it elsewhere show up here.
        /// </summary>
        public ObservableCollection<News> News => VertexAppManager.Instance.DataBuffer.NewsBuffer;

        public NewsViewModel()
		{
			NewsSearchCommand = new Command<string>((string query) => { ExecuteNewsSearch(query); });
			TapCommand = new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>((Syncfusion.ListView.XForms.ItemTappedEventArgs query) =>
			{
                // ItemData that is not a News becomes null, and NavigateToNews then does nothing.
                NavigateToNews(query.ItemData as News);
			});
			// Set once here from the full buffer; after that, only a search updates it.
			IsListEmpty = News.Count == 0;
		}

		void NavigateToNews(News news)
		{
			if (news != null)
				_ = VertexAppManager.Instance.Navigation.PushAsync(new NewsDetailsPage(news));
		}

		private void ExecuteNewsSearch(string query)
		{
			searchText = query;

            if (NewsPage.DataSource != null)
            {
                NewsPage.DataSource.Filter = FilterNews;
                NewsPage.DataSource.RefreshFilter();
                // Read after RefreshFilter, so the count covers only the rows that passed the
                // filter.
                IsListEmpty = NewsPage.DataSource.DisplayItems.Count == 0;
            }
		}

		private bool FilterNews(object obj)
		{
			// A null or empty query lets every item through, which in effect clears the filter.
			if (string.IsNullOrEmpty(searchText)) { return true; }

			// Case-insensitive substring match on Title, e.g. "rate" matches "Interest Rates".
			if ((obj as News).Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
				return true;
			else
				return false;
		}


        #region CallBack handling
        public override void OnCallBack()
        {
        }
        #endregion
    }
}
