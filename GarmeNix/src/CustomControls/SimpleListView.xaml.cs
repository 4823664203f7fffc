/*
 * Shows the quote symbols of a QuoteViewModel in a list, saves the order the user leaves after a
 * drag-and-drop, and reacts to swipes, button taps and scrolling. The constructor sets the view
 * model as binding context and subscribes the drag handler. On a drop, a background task walks the
 * displayed items in order and writes each item's position into one of three index pairs, on both
 * the in-memory symbol and its database row, then commits once. The remaining handlers set swipe
 * sizes, forward a button's item to the view model's favorite command, or collapse an expander.
 */
using Syncfusion.XForms.PopupLayout;
using System;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using System.Collections.Generic;
using GarmeNix.Responses;

namespace GarmeNix.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleListView : ContentView
    {
        /// <summary>
        /// Set once in the constructor and read by every handler below.
        /// </summary>
        private QuoteViewModel QuoteViewModel;
        public SimpleListView(QuoteViewModel quoteViewModel)
        {
            InitializeComponent();
            QuoteViewModel = quoteViewModel;
            BindingContext = QuoteViewModel;
            // Subscribed after InitializeComponent, because quoteList is only assigned there.
            quoteList.ItemDragging += QuoteList_ItemDragging;
        }

        private void QuoteList_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            try
            {
                // Other drag actions fall through and save nothing.
                if (e.Action == DragAction.Drop)
                {
                    // The task is not awaited, so the handler returns at once, and exceptions
                    // thrown inside the task are not reached by the catch below.
                    _ = Task.Run(async () =>
                    {
                        // Computed before the wait, so the index field is chosen from the
                        // selection at drop time.
                        var isFavGroupSelected = QuoteViewModel.IsGroupingListExist && QuoteViewModel.SymbolGroupCollection.Any(x => x.IsSelected && x.GroupID == 99999);
                        // DisplayItems is read only after this 250 ms wait.
                        await Task.Delay(250);

                        // Counts every displayed item, even ones with no database row, so stored
                        // positions follow display order: with three items and no row for the
                        // second, the first gets 0 and the third 2.
                        int index = 0;
                        foreach (var item in QuoteListDataSource.DisplayItems)
                        {
                            var keys = ((KeyValuePair<long, MWSymbol>)item);
                            MWSymbol symbol = keys.Value;
                           var symboldb= VertexAppManager.Instance.DBConn.SelectSymbol(symbol.Name);
                            if(symboldb != null)
                            {
                                // Exactly one pair is written, and a selected group with GroupID
                                // 99999 takes precedence over grouping being enabled.
                                if (isFavGroupSelected)
                                {
                                    symbol.FavoritIndex = index;
                                    symboldb.FavIndex = index;
                                }
                                else if (QuoteViewModel.IsGroupingListEnabled)
                                {
                                    symbol.GroupingIndex = index;
                                    symboldb.GroupingIndex = index;
                                }
                                else
                                {
                                    symbol.AllIndex = index;
                                    symboldb.Index = index;
                                }
                                VertexAppManager.Instance.DBConn.db.Update(symboldb);
                            }
                            index++;
                        }
                        // Rows are updated one by one in the loop and committed together here.
                        VertexAppManager.Instance.DBConn.db.Commit();
                    });

                }
            }
            catch(Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
            
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
        public SfListView QuoteList
        {
            get { return this.quoteList; }
        }

        /// <summary>
        /// Its DisplayItems supply the order that the drop handler saves.
        /// </summary>
        public Syncfusion.DataSource.DataSource QuoteListDataSource
        {
            get
            {
                return quoteList.DataSource;
            }
        }

        private void oneClickTradingQuoteList_Swiping(object sender, SwipingEventArgs e)
        {

            // A left swipe gets offset 270 and threshold 140; every other direction gets 90 and
            // 45.
            if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Left)
            {
                QuoteList.SwipeOffset = 270;
                QuoteList.SwipeThreshold = 140;
            }
            else
            {
                QuoteList.SwipeOffset = 90;
                QuoteList.SwipeThreshold = 45;
            }
        }

        private void oneClickTradingQuoteList_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
        }

        private void oneClickTradingQuoteList_SwipeReset(object sender, ResetSwipeEventArgs e)
        {
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The parameter is cast to the same KeyValuePair<long, MWSymbol> type the drop handler
            // reads from DisplayItems.
            var cmdParam = (KeyValuePair<long, MWSymbol>)((Button)sender)?.CommandParameter;
            this.QuoteViewModel.AddSymbolToFavoriteCommand1.Execute(cmdParam);
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }

        private void quoteList_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            // Only the Dragging state collapses the expander; other scroll states leave it
            // unchanged.
            if(e.ScrollState == Syncfusion.ListView.XForms.ScrollState.Dragging)
            {
                this.QuoteViewModel.QuotePage.informationBox.MainExpander.IsExpanded = false;
            }
        }
    }
}
