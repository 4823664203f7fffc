/*
 * Shows the buffered history analytics entries for one symbol. The constructor passes the symbol
 * to LoadData, which sets the title and binds the list to entries whose symbol name matches it;
 * tapping pops back to the previous page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class AnalyticsHistoryPage : ContentPage
    {
        public AnalyticsHistoryPage(string SelectedSymbol)
        {
            InitializeComponent();

            LoadData(SelectedSymbol);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            App.Current.MainPage.Navigation.PopAsync();
        }

        public void LoadData(string _Title)
        {
            try
            {
                TitleTex.Text = _Title;
                // With an empty buffer the items source is left as it was.
                if (VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Count > 0)
                {
                    // Where is deferred, so the match runs whenever the view enumerates it.
                    collectionView.ItemsSource =
                    VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Where(p => p.SymbolName == _Title);
                }
            }
            catch (Exception e)
            {
                // Errors are reported, not rethrown, so the page still opens.
                VertexAppManager.Instance.TrackError(e);
            }
        }
    }
}
