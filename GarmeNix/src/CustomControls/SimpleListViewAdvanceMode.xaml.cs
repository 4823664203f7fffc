/*
 * Shows quotes in a drag-reorderable list and, after each drop, writes every row's position to
 * both the in-memory symbol and its database record. Which index it writes is chosen by the view
 * model's grouping state. InitializeComponent builds the list, colour and converter resources,
 * header and item templates, and a data source sorted by Value.AllIndex. The constructor then
 * swaps in the caller's view model and hooks drag events. Swipe handlers size the swipe panel by
 * direction, a user scroll collapses the quote page's information panel, and the button handler
 * forwards a quote to the view model's favourite command.
 */
using System;
using System.Collections.Generic;
using Syncfusion.ListView.XForms;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using static GarmeNix.SqliteDB;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms;
using Syncfusion.DataSource;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using Button = Xamarin.Forms.Button;

namespace GarmeNix.CustomControls
{
    public partial class SimpleListViewAdvanceMode : ContentView
    {
        /// <summary>
        /// Read by the drop, button and scroll handlers, so it must be set before any of them can
        /// fire.
        /// </summary>
        QuoteViewModel QuoteViewModel;
        private SfListView quoteList;

        /// <summary>
        /// Replaces the BindingContext that InitializeComponent assigns with the supplied view
        /// model.
        /// </summary>
        public SimpleListViewAdvanceMode(QuoteViewModel quoteViewModel)
        {
            InitializeComponent();
            QuoteViewModel = quoteViewModel;
            BindingContext = QuoteViewModel;
            // quoteList exists only after InitializeComponent has run, so subscribing before that
            // call would throw a NullReferenceException.
            quoteList.ItemDragging += QuoteList_ItemDragging;
        }

        private void QuoteList_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            try
            {
                // Other drag actions are ignored, so the database is written once per completed
                // drag rather than on every movement step.
                if (e.Action == Syncfusion.ListView.XForms.DragAction.Drop)
                {
                    // Runs off the UI thread and is not awaited, so exceptions inside it are not
                    // caught by the surrounding try block.
                    _ = Task.Run(async () =>
                    {
                        // Computed once per drop: while the Watchlist tab is the selected one,
                        // the drop saves favourite indexes, otherwise grouping or full-list
                        // indexes.
                        var isFavGroupSelected = QuoteViewModel.IsGroupingListExist && QuoteViewModel.SymbolGroupCollection.Any(x => x.IsSelected && x.GroupID == 99999);
                        // Waits briefly after the drop so DisplayItems reflects the new order
                        // before indexes are read; with UpdateSource set the source changes too,
                        // so reading at once could persist the old order.
                        await Task.Delay(250);
                        var i = 0;

                        // Positions run from 0 in display order; a symbol missing from the
                        // database still consumes its index, so saved indexes can have gaps, e.g.
                        // 0, 2, 3.
                        foreach (var item in QuoteListDataSource.DisplayItems)
                        {
                            // Display items must be KeyValuePair<long, MWSymbol>; any other item
                            // type makes this cast throw inside the task.
                            var quote = ((KeyValuePair<long, MWSymbol>)item).Value;
                            // One lookup by symbol name for each row; rows with no record are
                            // skipped below.
                            var symboldb = VertexAppManager.Instance.DBConn.SelectSymbol(quote.Name);
                            if (symboldb != null)
                            {
                                // The same position goes to the quote and its record, so the
                                // on-screen order and the stored order agree.
                                if (isFavGroupSelected)
                                {
                                    quote.FavoritIndex = i;
                                    symboldb.FavIndex = i;
                                }
                                else if (QuoteViewModel.IsGroupingListEnabled)
                                {
                                    quote.GroupingIndex = i;
                                    symboldb.GroupingIndex = i;
                                }
                                else
                                {
                                    quote.AllIndex = i;
                                    symboldb.Index = i;
                                }
                                VertexAppManager.Instance.DBConn.db.Update(symboldb);
                            }
                            i++;
                        }

                        // Commit runs once after all row updates, not per row.
                        VertexAppManager.Instance.DBConn.db.Commit();
                    });
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        private void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
        }

        public SfListView QuoteList => quoteList;
        /// <summary>
        /// The drop handler reads DisplayItems from here to get the order after sorting and
        /// dragging.
        /// </summary>
        public Syncfusion.DataSource.DataSource QuoteListDataSource => quoteList.DataSource;

        private void oneClickTradingQuoteList_Swiping(object sender, SwipingEventArgs e)
        {
            // Right swipes reveal a wider panel (offset 270, threshold 140); other directions use
            // 90 and 45, each threshold about half its offset.
            if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Right)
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

        private void oneClickTradingQuoteList_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
        }

        private void oneClickTradingQuoteList_SwipeReset(object sender, ResetSwipeEventArgs e)
        {
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The button's CommandParameter must be a KeyValuePair<long, MWSymbol>, or the cast
            // throws.
            var quote = (KeyValuePair<long, MWSymbol>)((Button)sender).CommandParameter;
            QuoteViewModel.AddSymbolToFavoriteCommand1.Execute(quote);
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }

        void quoteList_ScrollStateChanged(System.Object sender, ScrollStateChangedEventArgs e)
        {
            // Collapses the information panel only when the user starts dragging, not during
            // programmatic or fling scrolling.
            if (e.ScrollState == ScrollState.Dragging)
            {
                // Needs QuoteViewModel.QuotePage and its informationBox to be set, or this line
                // throws.
                QuoteViewModel.QuotePage.informationBox.MainExpander.IsExpanded = false;
            }
        }

        /// <summary>
        /// The QuoteViewModel set here as BindingContext is replaced by the constructor. Each
        /// loader gets root so its template's handlers reach this instance. With UpdateSource true,
        /// a drop also moves the item in the underlying source.
        /// </summary>
        private void InitializeComponent()
        {
            quoteList = new SfListView
            {
                Margin = new Thickness(0),
                AllowSwiping = false,
                AutoFitMode = AutoFitMode.None,
                ItemSize = 100,
                SwipeOffset = 270,
                DragStartMode = DragStartMode.OnHold | DragStartMode.OnDragIndicator,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsScrollBarVisible = false,
                IsScrollingEnabled = true,
                ItemSpacing = new Thickness(1),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Resources = new ResourceDictionary
            {
                { "LocalOrangeColor", Color.FromHex("#FE5A00") },
                { "LocalGreyColor", Color.FromHex("#5E5E5E") },
                { "LocalYellowColor", Color.FromHex("#FEC200") },
                { "LocalBlueColor", Color.FromHex("#0092FE") },
                { "decimaltostring", new GarmeNix.Converters.AmountsConverter() },
                { "commissiontostring", new GarmeNix.Converters.CommisionToString() },
                { "priceConverter", new GarmeNix.Converters.PriceConverter() },
                { "boolConverter", new GarmeNix.Converters.InverseBoolConverter() }
            };
            FlowDirection = FlowDirection.LeftToRight;
            BindingContext = new QuoteViewModel();

            quoteList.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
            quoteList.SetValue(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ListView.IsFastScrollEnabledProperty, false);
            quoteList.SetDynamicResource(SfListView.FocusBorderColorProperty, "TransparentColor");
            quoteList.ScrollStateChanged += quoteList_ScrollStateChanged;
            quoteList.SetValue(Grid.RowSpacingProperty, 0d);
            quoteList.SetDynamicResource(SfListView.SelectionBackgroundColorProperty, "TransparentColor");
            quoteList.SetBinding(SfListView.TapCommandProperty, "QuotesTapCommand");

            var headerLoader = new HeaderLoader { root = this };
            var headerTemplate = new DataTemplate(headerLoader.LoadDataTemplate);
            headerLoader.parentValues = new object[] { headerTemplate, quoteList, this };
            quoteList.HeaderTemplate = headerTemplate;

            var itemLoader = new ItemLoader { root = this };
            var itemTemplate = new DataTemplate(itemLoader.LoadDataTemplate);
            itemLoader.parentValues = new object[] { itemTemplate, quoteList, this };
            quoteList.ItemTemplate = itemTemplate;

            var dataSource = new Syncfusion.DataSource.DataSource();
            dataSource.SortDescriptors.Add(new SortDescriptor
            {
                Direction = Syncfusion.DataSource.ListSortDirection.Ascending,
                PropertyName = "Value.AllIndex"
            });
            quoteList.DataSource = dataSource;
            quoteList.DragDropController = new DragDropController { UpdateSource = true };

            Content = quoteList;
        }

        private sealed partial class HeaderLoader
        {
            /// <summary>
            /// Holds the template, the list and this control, in that order.
            /// </summary>
            internal object[] parentValues;
            internal SimpleListViewAdvanceMode root;
        }
    }
}
