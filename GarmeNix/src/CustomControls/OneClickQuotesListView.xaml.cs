/*
 * Shows quote symbols for one-click trading in a Syncfusion list bound to the QuoteViewModel given
 * to the constructor. Button handlers pass sell and favorite actions to that view model. After a
 * drag-and-drop, a background task writes each symbol's displayed position to the symbol and to
 * its database row. Swipe handlers keep the view model's SwipedSymbol set to the swiped row and
 * clear it shortly after a reset, unless a newer swipe has started.
 */
using System;
using Syncfusion.DataSource.Extensions;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using GarmeNix.ViewModels;
using GarmeNix.Responses;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using System.CodeDom.Compiler;
using GarmeNix.Views;
using static GarmeNix.SqliteDB;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
namespace GarmeNix.CustomControls
{
    public partial class OneClickQuotesListView : ContentView
    {
        QuoteViewModel QuoteViewModel;
        /// <summary>
        /// Counts swipe starts so that a delayed reset can tell whether another swipe began after
        /// it.
        /// </summary>
        private int swipeVersion = 0;
        public OneClickQuotesListView(QuoteViewModel quoteViewModel)
        {
            InitializeComponent();
            QuoteViewModel = quoteViewModel;
            BindingContext = QuoteViewModel;
            oneClickTradingQuoteList.ItemDragging += OneClickTradingQuoteList_ItemDragging;
        }

        private async void sellButton_Clicked(object sender, EventArgs e)
        {
            var b = (Button)sender;
            var m = (MWSymbol)b.CommandParameter;
            // Only a preference reading "true" (any case) opens the disclaimer page, and the sell
            // is not run on that click; any other value sells at once.
            if (string.Equals(App.ReadPreferences("FirstTimeOneClickTradingDisclaimer"), "true", StringComparison.OrdinalIgnoreCase))
            {
                await VertexAppManager.Instance.Navigation.PushAsync(new OneClickTradingDisclaimerPage());
            }
            else
            {
                QuoteViewModel.ExecuteSell(m);
            }
        }

        private void OneClickTradingQuoteList_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            try
            {
                if (e.Action == DragAction.Drop)
                {
                    Task.Run(async () =>
                    {
                        // Checked before the delay: the favorites case is chosen when grouping
                        // exists and the selected group has ID 99999.
                        var isFavGroupSelected = QuoteViewModel.IsGroupingListExist && QuoteViewModel.SymbolGroupCollection.Any(x => x.IsSelected && x.GroupID == 99999);
                        // DisplayItems is read only after a 250 ms pause, so the order saved is
                        // the order shown at that point.
                        await Task.Delay(250);
                        // The counter advances for every displayed item, even one without a
                        // database row. If the second row has none, the third still gets index 2,
                        // so indexes always match display positions.
                        int i = 0;
                        foreach (KeyValuePair<long, MWSymbol> item in OneClickTradingQuoteListDataSource.DisplayItems)
                        {
                            var m = item.Value;
                            var dataBaseItem = VertexAppManager.Instance.DBConn.SelectSymbol(m.Name);
                            if (dataBaseItem != null)
                            {
                                // Only one index kind is written per drop: the favorites index
                                // first, else the grouping index when grouping is enabled, else
                                // the overall index.
                                if (isFavGroupSelected)
                                {
                                    m.FavoritIndex = i;
                                    dataBaseItem.FavIndex = i;
                                }
                                else if (QuoteViewModel.IsGroupingListEnabled)
                                {
                                    m.GroupingIndex = i;
                                    dataBaseItem.GroupingIndex = i;
                                }
                                else
                                {
                                    m.AllIndex = i;
                                    dataBaseItem.Index = i;
                                }
                                VertexAppManager.Instance.DBConn.db.Update(dataBaseItem);
                            }
                            i++;
                        }
                        // All rows are updated first and committed together at the end.
                        VertexAppManager.Instance.DBConn.db.Commit();
                    });
                }
            }
            catch(Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        public SfListView OneClickTradingQuoteList => oneClickTradingQuoteList;
        public Syncfusion.DataSource.DataSource OneClickTradingQuoteListDataSource => oneClickTradingQuoteList.DataSource;

        private void oneClickTradingQuoteList_Swiping(object sender, SwipingEventArgs e)
        {
            if (e.SwipeDirection == SwipeDirection.Left)
            {
                // A left swipe uses a wider 270 offset with a 140 threshold; any other direction
                // uses 90 and 45. Each threshold is about half its offset.
                OneClickTradingQuoteList.SwipeOffset = 270;
                OneClickTradingQuoteList.SwipeThreshold = 140;
            }
            else
            {
                OneClickTradingQuoteList.SwipeOffset = 90;
                OneClickTradingQuoteList.SwipeThreshold = 45;
            }
        }

        private void oneClickTradingQuoteList_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            System.Threading.Interlocked.Increment(ref swipeVersion);
            // The item at the swiped index is cast to the same key/value pair type that the drop
            // handler reads from DisplayItems.
            QuoteViewModel.SwipedSymbol = (KeyValuePair<long, MWSymbol>)oneClickTradingQuoteList.DataSource.GetItemAt(e.ItemIndex);
        }

        private void oneClickTradingQuoteList_SwipeReset(object sender, ResetSwipeEventArgs e)
        {
            // For example, a reset reads version 3. If a new swipe raises it to 4 within the 200
            // ms, the clear is skipped. Otherwise SwipedSymbol becomes key -1 with a null symbol.
            int versionAtReset = System.Threading.Volatile.Read(ref swipeVersion);
            Task.Run(async () =>
            {
                await Task.Delay(200);
                if (System.Threading.Volatile.Read(ref swipeVersion) == versionAtReset)
                    QuoteViewModel.SwipedSymbol = new KeyValuePair<long, MWSymbol>(-1, null);
            });
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) { }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var m = (MWSymbol)((Button)sender).CommandParameter;
            // The symbol comes from the button's CommandParameter and goes to the view model's
            // favorites command.
            QuoteViewModel.AddSymbolToFavoriteCommand1.Execute(m);
        }

        private void oneClickTradingQuoteList_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            if (e.ScrollState == ScrollState.Dragging)
            {
                // Collapses the quote page's information box as soon as the user starts dragging
                // the list to scroll.
                QuoteViewModel.QuotePage.informationBox.MainExpander.IsExpanded = false;
            }
        }
    }
}
