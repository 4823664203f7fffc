/*
 * Shows a list of quote rows with buy, sell, favorite and swipe actions, and passes trades and
 * favorites to the shared QuoteViewModel. The constructor sets up a row template built in code and
 * the drag handler. Buy and sell either open the disclaimer page or call the view model. Dropping
 * a dragged row rewrites the stored order of every displayed symbol on a background task. Swipe
 * handlers keep the view model's SwipedSymbol in step with the row being swiped, and use a counter
 * so a late reset cannot clear a newer swipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static GarmeNix.SqliteDB;

namespace GarmeNix.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneClickSimpleQuotesListView : ContentView
    {
        /// <summary>
        /// Set once in the constructor and also used as the binding context; every handler below
        /// reads it.
        /// </summary>
        QuoteViewModel QuoteViewModel = null;
        /// <summary>
        /// Counts swipe starts so that a delayed reset can tell whether another swipe began after
        /// it was raised.
        /// </summary>
        private int swipeVersion = 0;

        public OneClickSimpleQuotesListView(QuoteViewModel quoteViewModel)
        {
            InitializeComponent();

            QuoteViewModel = quoteViewModel;
            BindingContext = QuoteViewModel;

            // The row template is built in code (RowLoader); it finds the list through this view's names.
            var rowLoader = new RowLoader();
            var rowTemplate = new DataTemplate(rowLoader.LoadDataTemplate);
            // parentValues is filled before the template is handed to the list on the next line.
            rowLoader.parentValues = new object[] { rowTemplate, oneClickTradingQuoteList, this };
            oneClickTradingQuoteList.ItemTemplate = rowTemplate;

            oneClickTradingQuoteList.ItemDragging += OneClickTradingQuoteList_ItemDragging;
        }

        private async void buyButton_Clicked(object sender, EventArgs e)
        {
            MWSymbol mWSymbol = (MWSymbol)((Button)sender).CommandParameter;
            // Only a stored value of "true", in any casing, opens the disclaimer page instead of
            // trading. Any other value, including a missing one, buys at once.
            if (string.Equals(App.ReadPreferences("FirstTimeOneClickTradingDisclaimer"), "true", StringComparison.OrdinalIgnoreCase))
            {
                await VertexAppManager.Instance.Navigation.PushAsync(new OneClickTradingDisclaimerPage());
            }
            else
            {
                QuoteViewModel.ExecuteBuy(mWSymbol);
            }

        }

        private async void sellButton_Clicked(object sender, EventArgs e)
        {
            MWSymbol mWSymbol = (MWSymbol)((Button)sender).CommandParameter;
            // Same rule as buy: the disclaimer page replaces the sell while the preference reads
            // "true".
            if (string.Equals(App.ReadPreferences("FirstTimeOneClickTradingDisclaimer"), "true", StringComparison.OrdinalIgnoreCase))
            {
                await VertexAppManager.Instance.Navigation.PushAsync(new OneClickTradingDisclaimerPage());
            }
            else
            {
                QuoteViewModel.ExecuteSell(mWSymbol);
            }
        }

        private void OneClickTradingQuoteList_ItemDragging(object sender, Syncfusion.ListView.XForms.ItemDraggingEventArgs e)
        {
            try
            {
                // Only the drop ends in a reorder; drag start and drag moves are ignored.
                if (e.Action == Syncfusion.ListView.XForms.DragAction.Drop)
                {
                    Task.Run(async () =>
                    {
                        // This flag is read before the delay and decides which of the three index
                        // fields the loop rewrites.
                        bool isFavGroupSelected = QuoteViewModel.IsGroupingListExist && QuoteViewModel.SymbolGroupCollection.Any(x => x.IsSelected && x.GroupID == 99999);
                        await Task.Delay(250);
                        // i counts every displayed item, even those with no database row, so
                        // stored indices follow display positions. With three items where the
                        // second has no row, the first gets 0 and the third gets 2.
                        int i = 0;
                        foreach (KeyValuePair<long, MWSymbol> x in OneClickTradingQuoteListDataSource.DisplayItems)
                        {
                            MWSymbol MWSymbol = x.Value;

                            SymbolDB symbolDB = VertexAppManager.Instance.DBConn.SelectSymbol(MWSymbol.Name);

                            if (symbolDB != null)
                            {
                                // The favorite index wins over the grouping index, and the
                                // grouping index wins over the plain index. The in-memory symbol
                                // and its database row get the same value.
                                if (isFavGroupSelected)
                                {
                                    MWSymbol.FavoritIndex = i;
                                    symbolDB.FavIndex = i;
                                }
                                else if (QuoteViewModel.IsGroupingListEnabled)
                                {
                                    MWSymbol.GroupingIndex = i;
                                    symbolDB.GroupingIndex = i;
                                }
                                else
                                {
                                    MWSymbol.AllIndex = i;
                                    symbolDB.Index = i;
                                }

                                VertexAppManager.Instance.DBConn.db.Update(symbolDB);
                            }

                            i++;
                        }

                        // A single commit follows all the row updates.
                        VertexAppManager.Instance.DBConn.db.Commit();
                    });
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised while starting the task reach here, not those thrown
                // inside the background task.
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        public Syncfusion.ListView.XForms.SfListView OneClickTradingQuoteList { get => oneClickTradingQuoteList; }
        public Syncfusion.DataSource.DataSource OneClickTradingQuoteListDataSource { get => oneClickTradingQuoteList.DataSource; }

        private void oneClickTradingQuoteList_Swiping(object sender, Syncfusion.ListView.XForms.SwipingEventArgs e)
        {
            // A left swipe opens wider (offset 270, threshold 140) than any other direction (90,
            // 45). In both cases the threshold is about half the offset.
            if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Left)
            {
                OneClickTradingQuoteList.SwipeOffset = 270;
                OneClickTradingQuoteList.SwipeThreshold = 140;
            }

            else
            {
                OneClickTradingQuoteList.SwipeOffset = 90;
                OneClickTradingQuoteList.SwipeThreshold = 45;
            }

        }

        private void oneClickTradingQuoteList_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
         
                 // The bump makes any pending reset from an earlier swipe see a changed version
                 // and leave SwipedSymbol alone.
                 System.Threading.Interlocked.Increment(ref swipeVersion);
                 QuoteViewModel.SwipedSymbol = (KeyValuePair<long, MWSymbol>)oneClickTradingQuoteList.DataSource.GetItemAt(e.ItemIndex);

        }

        private void oneClickTradingQuoteList_SwipeReset(object sender, Syncfusion.ListView.XForms.ResetSwipeEventArgs e)
        {

            // Example: a reset taken at version 3 waits 200 ms. If a swipe starts meanwhile and
            // raises the count to 4, the check fails and the new symbol is kept. Otherwise
            // SwipedSymbol becomes key -1 with a null symbol.
            int versionAtReset = System.Threading.Volatile.Read(ref swipeVersion);
            Task.Run(async () =>
           {
               await Task.Delay(200);
               if (System.Threading.Volatile.Read(ref swipeVersion) == versionAtReset)
                   QuoteViewModel.SwipedSymbol = new KeyValuePair<long, MWSymbol>(-1, null);
           });
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The button's CommandParameter must hold the row's key/symbol pair, which goes
            // unchanged to the favorite command.
            var symbol = (KeyValuePair<long, MWSymbol>)((Button)sender).CommandParameter;
            QuoteViewModel.AddSymbolToFavoriteCommand1.Execute(symbol);
        }

        private void oneClickTradingQuoteList_ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {

            // Only a drag scroll collapses the information box expander; other scroll states leave
            // it as it is.
            if (e.ScrollState == Syncfusion.ListView.XForms.ScrollState.Dragging)
            {
                QuoteViewModel.QuotePage.informationBox.MainExpander.IsExpanded = false;
            }
        }

    }
}
