/*
 * Drives the trade screen's three lists (open positions, pending orders and fixing orders), which
 * are read live from the shared data buffer on VertexAppManager. Taps reach commands created in
 * the constructor. Each action shows an action sheet, matches the chosen localized label, checks
 * amounts against the symbol's per-deal limits, and then pushes a shared page or sends a
 * ClientService request. Bulk closes join parallel comma-separated lists so that one request
 * carries every position. Before sending, some actions store markers in the buffer, such as
 * InversePositions, isFixing, DeliveryOrder and DeliveryFixedOrder, so the reply can be matched to
 * its origin.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.Data;

namespace GarmeNix.ViewModels
{
    /// <summary>
    /// View model for the trade screen. It lists open positions, pending orders and fixing orders
    /// from the shared data buffer and sends close, hedge, inverse, double, manage, delivery and
    /// cancel requests through the client service.
    /// </summary>
    public class TradeViewModel : BaseViewModel
    {
        #region VARIABLES

        /// <summary>
        /// Holds the reference ask price of the last position appended by a bulk close, just before
        /// it is joined onto the list. After a close it still holds that value, and its public
        /// getter exposes it.
        /// </summary>
        public string TemprefAskPrices { get; private set; }
        /// <summary>
        /// Stores the label returned by the most recent action sheet. ShowFixedDetails,
        /// ShowOrderDetails and ShowDetails each overwrite it with their own sheet's result before
        /// comparing it, so one method's choice is not read by another.
        /// </summary>
        private string Result;

        /// <summary>
        /// Segment labels when fixing is enabled: Trade, Orders and Fixing. SegmantItemsCount is 3
        /// to match.
        /// </summary>
        public ObservableCollection<SfSegmentItem> segmantItemsWithFixed { get; set; }
        /// <summary>
        /// Segment labels when fixing is disabled: Trade and Orders. SegmantItemsCount is 2 to
        /// match.
        /// </summary>
        public ObservableCollection<SfSegmentItem> segmantItems { get; set; }

        /// <summary>
        /// The bid counterpart of TemprefAskPrices. It is filled the same way, one position at a
        /// time, and is then appended to the bid list.
        /// </summary>
        public string TemprefBidPrices { get; private set; }
        /// <summary>
        /// Comma-separated ids from the last bulk close or cancel request, kept after the request
        /// has been sent.
        /// </summary>
        public string TicketIDs, SelectedOrderIDs, SelectedManagedIDs;

        #region Properties

        /// <summary>
        /// This is the shared buffer itself, so changes to isChecked made here are visible wherever
        /// the buffer is bound.
        /// </summary>
        public ObservableCollection<OpenPosition> Positions => VertexAppManager.Instance.DataBuffer.PositionsBuffer;

        /// <summary>
        /// Starts as the localized SelectAll label. Within this class it is only ever set back to
        /// that same label, by CloseSelected.
        /// </summary>
        private string _selectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
        public string SelectUnselectText
        {
            get
            {
                return _selectUnselectText;
            }
            set
            {
                SetProperty(ref _selectUnselectText, value);
            }
        }
        private string _TradesWithCount;
        public string TradesWithCount
        {
            get
            {
                return _TradesWithCount;
            }
            set
            {
                SetProperty(ref _TradesWithCount, value);
            }
        }

        /// <summary>
        /// A long-typed backing field for the selected index. Nothing in this class reads it or
        /// sets it beyond the property itself.
        /// </summary>
        private long _selectedIndex;

        public long selectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                SetProperty(ref _selectedIndex, value);
            }
        }
        /// <summary>
        /// Starts as the localized SelectAll label. CancelSelected sets it back to that label after
        /// sending either cancel request.
        /// </summary>
        private string _ordersSelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
        public string OrdersSelectUnselectText
        {
            get
            {
                return _ordersSelectUnselectText;
            }
            set
            {
                SetProperty(ref _ordersSelectUnselectText, value);
            }
        }

        /// <summary>
        /// Like Positions, this returns the live buffer, not a copy. So OrderSelectAllCommand
        /// changes isChecked on the same objects that CancelSelected later reads through
        /// PendingOrdersBuffer.
        /// </summary>
        public ObservableCollection<PendingOrder> PendingOrders => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer;

        /// <summary>
        /// The live fixing-order buffer, exposed the same way as the two lists above, with no copy.
        /// </summary>
        public ObservableCollection<FixedOrder> FixedOrders => VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer;

        /// <summary>
        /// The default here is a literal string, not a value taken from LocalizationResourceManager
        /// like the other labels.
        /// </summary>
        private string _closeButtonText = "Close Selected";

        public string CloseButtonText
        {
            get
            {
                return _closeButtonText;
            }
            set
            {
                SetProperty(ref _closeButtonText, value);
            }
        }

        /// <summary>
        /// When no server is selected this returns true. Otherwise the server's DisableCloseAll
        /// flag hides the close-all actions.
        /// </summary>
        public bool EnableCloseAll
        {
            get
            {
                // This value is computed on every read from the selected server. No code in this
                // class raises a change notification for it, so a binding sees a new server's flag
                // only when it reads the property again.
                if (VertexAppManager.Instance.SelectedServer == null) return true;
                else
                    return !VertexAppManager.Instance.SelectedServer.DisableCloseAll;
            }
        }

        public OperationResult.Result<long, string> Res1 { get; private set; }

        private bool _isOrderListEmpty;

        public bool IsOrderListEmpty
        {
            get
            {
                return _isOrderListEmpty;
            }
            set
            {
                SetProperty(ref _isOrderListEmpty, value);
            }
        }
        private bool _isFixingEnabled;

        /// <summary>
        /// Setting this also sets SegmantItemsCount to 3 or 2, so the segment count always follows
        /// the fixing flag.
        /// </summary>
        public bool IsFixingEnabled 
        { 
            get 
            { 
                return _isFixingEnabled; 
            } 
            set 
            {
                // The segment count below is reassigned on every set, whether or not the flag
                // actually changed.
                SetProperty(ref _isFixingEnabled, value);
                if (value)
                {
                    // Three matches the three entries in segmantItemsWithFixed: Trade, Orders and
                    // Fixing.
                    SegmantItemsCount = 3;
                }
                else
                {
                    // Two matches the two entries in segmantItems: Trade and Orders.
                    SegmantItemsCount = 2;
                }
            }
        }

        /// <summary>
        /// Kept in step with IsFixingEnabled by that property's setter. The constructor sets it
        /// indirectly by assigning IsFixingEnabled.
        /// </summary>
        private int _segmantItemsCount;
        public int SegmantItemsCount
        {
            get
            {
                return _segmantItemsCount;
            }
            set
            {
                SetProperty(ref _segmantItemsCount, value);
            }
        }

        /// <summary>
        /// Decides which way the next SelectAllCommand toggle goes. Only SelectAllCommand and
        /// CloseSelected change it. Toggling a single row through SelectItemAsync leaves it as it
        /// is.
        /// </summary>
        private bool _IsAllPosSelected;

        public bool IsAllPosSelected
        {
            get
            {
                return _IsAllPosSelected;
            }
            set
            {
                SetProperty(ref _IsAllPosSelected, value);
            }
        }

        /// <summary>
        /// Decides which way the next OrderSelectAllCommand toggle goes. Only OrderSelectAllCommand
        /// changes it. CancelSelected resets OrdersSelectUnselectText but not this flag.
        /// </summary>
        private bool _IsAllOrdersSelected;

        public bool IsAllOrdersSelected
        {
            get
            {
                return _IsAllOrdersSelected;
            }
            set
            {
                SetProperty(ref _IsAllOrdersSelected, value);
            }
        }

        /// <summary>
        /// Set at construction from the buffer count, and afterwards by ExecuteTradeSearch from the
        /// filtered row count.
        /// </summary>
        private bool _isTradeListEmpty;

        public bool IsTradeListEmpty
        {
            get
            {
                return _isTradeListEmpty;
            }
            set
            {
                SetProperty(ref _isTradeListEmpty, value);
            }
        }

        /// <summary>
        /// CloseSelected sets this to true right before it sends the close request. The other bulk
        /// close paths do not touch it.
        /// </summary>
        private bool _busyIndicatorVisible;

        public bool BusyIndicatorVisible
        {
            get
            {
                return _busyIndicatorVisible;
            }
            set
            {
                SetProperty(ref _busyIndicatorVisible, value);
            }
        }

        /// <summary>
        /// CancelSelected sets this to true before sending a cancel request. It sets it back to
        /// false only on the paths where no request is sent.
        /// </summary>
        private bool _busyIndicatorOrdersVisible;

        public bool BusyIndicatorOrdersVisible
        {
            get
            {
                return _busyIndicatorOrdersVisible;
            }
            set
            {
                SetProperty(ref _busyIndicatorOrdersVisible, value);
            }
        }

        /// <summary>
        /// The last query typed for each list. Each is null until its first search, and the filters
        /// treat null and empty the same way: every row matches. The filter delegates read these
        /// fields every time their data source re-filters.
        /// </summary>
        private string tradesearch;
        private string orderSearch;
        private string fixsearch;

        #endregion
        #region Commands

        /// <summary>
        /// The three search commands are created once in the constructor. Each takes the query text
        /// as its command parameter.
        /// </summary>
        public Command TradeSearchCommand { get; private set; }

        /// <summary>
        /// Receives the tapped FixedOrder and awaits ShowFixedDetails for it.
        /// </summary>
        public Command ShowFixedDetailsCommand { get; private set; }

        public Command OrderSearchCommand { get; private set; }

        /// <summary>
        /// Runs SelectAllCommand, which checks or unchecks every position in the buffer together.
        /// </summary>
        public Command SelectAll { get; private set; }
        /// <summary>
        /// Runs CloseSelected with no parameter. It reads the check marks on the buffer positions,
        /// not a passed list.
        /// </summary>
        public Command CloseSelectedCommand { get; private set; }
        /// <summary>
        /// Receives an OpenPosition and awaits ShowDetails, which holds the whole per-position
        /// action menu.
        /// </summary>
        public Command ShowDetailsCommand { get; private set; }
        /// <summary>
        /// Receives a PendingOrder and awaits ShowOrderDetails, whose options depend on the order's
        /// TransType.
        /// </summary>
        public Command ShowOrderDetailsCommand { get; private set; }
        /// <summary>
        /// Runs CancelSelected, which reads isChecked on the pending-order buffer.
        /// </summary>
        public Command CancelSelectedCommand { get; private set; }

        /// <summary>
        /// Calls DoublePosition directly with the given position. The ClientService null check that
        /// ShowDetails does first is not repeated on this path.
        /// </summary>
        public Command DoublePositionCommand { get; private set; }

        /// <summary>
        /// Calls InversePosition directly with the given position. As with DoublePosition, this
        /// path does not check ClientService for null first.
        /// </summary>
        public Command InversePositionsCommand { get; private set; }

        /// <summary>
        /// Passes the query to ExecuteFixedSearch, which filters the page's fixing-order data
        /// source.
        /// </summary>
        public Command FixedSearchCommand { get; private set; }

        /// <summary>
        /// A new command instance is created on every get. Each one flips the isChecked flag of the
        /// position it receives.
        /// </summary>
        public Command SelectItemCommand
        {
            get
            {
                return new Command<OpenPosition>(SelectItemAsync);
            }
        }
        /// <summary>
        /// Like SelectItemCommand, this builds a new command on each read. The command flips
        /// isChecked on the pending order it receives.
        /// </summary>
        public Command SelectOrderItemCommand
        {
            get
            {
                return new Command<PendingOrder>(SelectOrderItemAsync);
            }
        }

        /// <summary>
        /// Builds a new command on each read. Each one runs OrderSelectAllCommand, which toggles
        /// all pending orders based on IsAllOrdersSelected.
        /// </summary>
        public Command OrdersSelectAll
        {
            get
            {
                return new Command(OrderSelectAllCommand);
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// SelectedServer is read without a null check, so a server must be selected before this
        /// view model is built.
        /// </summary>
        public TradeViewModel()
        {
            // The labels are fetched once, here. A segment's text stays in the language that was
            // current when this view model was built.
            segmantItemsWithFixed = new ObservableCollection<SfSegmentItem>()
            {
                new SfSegmentItem()
                {
                    Text = LocalizationResourceManager.Current.GetValue("Trade")
                },

                new SfSegmentItem()
                {
                    Text = LocalizationResourceManager.Current.GetValue("Orders")
                },

                 new SfSegmentItem()
                {
                    Text = LocalizationResourceManager.Current.GetValue("Fixing")
                }
            };
            // The same first two labels, without the Fixing segment. IsFixingEnabled picks which
            // set matches the count.
            segmantItems = new ObservableCollection<SfSegmentItem>()
            {
                new SfSegmentItem()
                {
                    Text = LocalizationResourceManager.Current.GetValue("Trade")
                },

                new SfSegmentItem()
                {
                    Text = LocalizationResourceManager.Current.GetValue("Orders")
                },
            };

            // The command parameter is the tapped fixing order. The lambda awaits
            // ShowFixedDetails, so its action sheet runs asynchronously.
            ShowFixedDetailsCommand = new Command<FixedOrder>(async (FixedOrder order) => await ShowFixedDetails(order));
            // The parameter is the raw search text. It may be null or empty, which FilterTrades
            // treats as matching every row.
            TradeSearchCommand = new Command<string>((string query) =>
            {
                ExecuteTradeSearch(query);
            });
            OrderSearchCommand = new Command<string>((string query) =>
            {
                ExecuteOrderSearch(query);
            });
            FixedSearchCommand = new Command<string>((string query) =>
            {
                ExecuteFixedSearch(query);
            });
            // Fixing follows the server's new-delivery mode. The setter also sets the segment
            // count.
            IsFixingEnabled = VertexAppManager.Instance.SelectedServer.isNewDelivery;
            // Created once here, unlike the selection commands, which are rebuilt on every
            // property read.
            SelectAll = new Command(SelectAllCommand);
            // DoublePosition is also reached through the ShowDetails menu. This command calls it
            // straight from a row with the tapped position.
            DoublePositionCommand = new Command<OpenPosition>((OpenPosition position) =>
            {
                DoublePosition(position);
            });
            InversePositionsCommand = new Command<OpenPosition>((OpenPosition position) =>
            {
                InversePosition(position);
            });

            // CloseSelected and CancelSelected take no parameter, because both work from the
            // isChecked flags already set on the buffer items.
            CloseSelectedCommand = new Command(CloseSelected);
            CancelSelectedCommand = new Command(CancelSelected);
            // The tapped position, named pos1111 here, is handed to ShowDetails, which shows its
            // action sheet.
            ShowDetailsCommand = new Command<OpenPosition>(async (OpenPosition pos1111) => await ShowDetails(pos1111));
            // The tapped pending order is handed to ShowOrderDetails.
            ShowOrderDetailsCommand = new Command<PendingOrder>(async (PendingOrder order) => await ShowOrderDetails(order));

            // The empty flags are set from the buffer counts at construction time. After that,
            // only the search methods update them.
            IsOrderListEmpty = PendingOrders.Count == 0;
            IsTradeListEmpty = Positions.Count == 0;
        }


        #region Methods
        /// <summary>
        /// Flips the check state. Despite the name, this method runs synchronously.
        /// </summary>
        public void SelectItemAsync(OpenPosition OpenPosition)
        {
            // isChecked lives on the buffer object itself. CloseSelected sees the new state the
            // next time it scans PositionsBuffer, with no extra bookkeeping here.
            OpenPosition.isChecked = !OpenPosition.isChecked;
        }
        public void SelectOrderItemAsync(PendingOrder order)
        {
            // The flag is read by CancelSelected when it gathers the ids to cancel.
            order.isChecked = !order.isChecked;
        }

        /// <summary>
        /// Fixing orders offer only the Delivery action, and only when the symbol allows delivery.
        /// The delivery items are requested, and the reply is expected to show the delivery screen,
        /// which is why the loading indicator is left on here.
        /// </summary>
        private async Task ShowFixedDetails(FixedOrder order)
        {
            // OrderSymbol must be set on the order, because its IsDelivery flag is read with no
            // null check. A symbol without delivery gets a toast, and no sheet is shown.
            if (!order.OrderSymbol.IsDelivery)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("DeliveryNotEnabled"));
                return;
            }
            // No destructive button and no cancellation token are passed. Besides Cancel, the only
            // button is the localized Delivery label.
            Result = await UserDialogs.Instance.ActionSheetAsync(order.SymbolName, LocalizationResourceManager.Current.GetValue("Cancel"), null, null, LocalizationResourceManager.Current.GetValue("Delivery"));

            // Choosing Cancel returns the Cancel label. It fails this comparison, and the method
            // ends without sending anything.
            if (Result == LocalizationResourceManager.Current.GetValue("Delivery"))
            {
                // With no client service the method returns before touching the buffer, so
                // DeliveryFixedOrder and isFixing keep their previous values.
                if (VertexAppManager.Instance.ClientService == null) return;

                // The fixed order and isFixing = true are stored first, so the delivery reply can
                // tell a fixing delivery from a position delivery (see the Delivery branch in
                // ShowDetails).
                VertexAppManager.Instance.DataBuffer.DeliveryFixedOrder = order;
                VertexAppManager.Instance.DataBuffer.isFixing = true;
                UserDialogs.Instance.ShowLoading("");
                // The request is keyed by the fixing order's Symbol id. The matching position path
                // in ShowDetails passes the position's SymbolId instead.
                VertexAppManager.Instance.ClientService.GetSymbolDeliveryItems(order.Symbol);
            }
        }

        /// <summary>
        /// An empty override. A callback on this view model has no effect.
        /// </summary>
        public override void OnCallBack()
        {

        }

        void ExecuteTradeSearch(string query)
        {
            tradesearch = query;
            // The filter is applied only when the page has created its data source. Otherwise the
            // query is stored and used once the filter is attached.
            if (VertexAppManager.Instance.TradePage.TradeListDataSource != null)
            {
                // Assigning Filter on every search means that a data source created after an
                // earlier search still gets FilterTrades on the next search.
                VertexAppManager.Instance.TradePage.TradeListDataSource.Filter = FilterTrades;
                // RefreshFilter re-runs FilterTrades over every item, so the new query takes
                // effect even when the same delegate was already attached.
                VertexAppManager.Instance.TradePage.TradeListDataSource.RefreshFilter();
                // DisplayItems counts the rows after filtering. The flag is therefore true both
                // when no positions exist and when none match the query.
                IsTradeListEmpty = VertexAppManager.Instance.TradePage.TradeListDataSource.DisplayItems.Count == 0;
            }
        }

        /// <summary>
        /// Matches the symbol name or the ticket id as a substring, ignoring case, using the
        /// current culture. An empty query matches every row.
        /// </summary>
        bool FilterTrades(object obj)
        {
            // A null query is treated like an empty one, so clearing the search box shows all
            // positions again.
            if (string.IsNullOrEmpty(this.tradesearch))
            {
                return true;
            }
            else
            {
                // The cast assumes the data source holds OpenPosition rows.
                OpenPosition trade = obj as OpenPosition;
                // Example: the query "eur" matches a symbol named "EURUSD" through the name check.
                // The query "123" matches ticket 41234 through its id text, because the id is
                // converted to a string before the search.
                if ((trade.SymbolName.IndexOf(this.tradesearch, StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    return true;
                }
                else if((trade.Id.ToString().IndexOf(this.tradesearch, StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Shows the action sheet for a pending order. TransType decides what is allowed: "LO" can
        /// be modified, cancelled or sent to market. "ST" can be modified or cancelled. "DL" and
        /// any other type only show an error toast.
        /// </summary>
        private async Task ShowOrderDetails(PendingOrder order)
        {
            // The four labels are read once, so the comparisons below use exactly the strings the
            // sheet displayed.
            string ModifyOrder = LocalizationResourceManager.Current.GetValue("ModifyOrder");
            string CancelOrder = LocalizationResourceManager.Current.GetValue("CancelOrder");
            string GoToMarket = LocalizationResourceManager.Current.GetValue("GoToMarket");
            string Cancel = LocalizationResourceManager.Current.GetValue("Cancel").ToString();
            // Only "LO" orders get the GoToMarket option.
            if (order.TransType == "LO")
            {
                // No destructive button and no cancellation token are passed. The buttons appear
                // in the order cancel, modify, go to market.
                Result = await UserDialogs.Instance.ActionSheetAsync(order.OrderDesc, Cancel, null, null, CancelOrder, ModifyOrder, GoToMarket);
            }
            else
            {
                Result = await UserDialogs.Instance.ActionSheetAsync(order.OrderDesc, Cancel, null, null, CancelOrder, ModifyOrder);
            }

            // The choice is compared with the localized labels, so each label must differ from the
            // others and from the Cancel label.
            if (Result.Equals(ModifyOrder))
            {
                // Modify only opens a page, yet it still returns early when no client service
                // exists. So no edit page opens while the service is missing.
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                if (order.TransType == "ST")
                {
                    // The modify page is a single shared instance that is refilled. If refilling
                    // throws, a new page is built and pushed instead.
                    if (VertexAppManager.Instance.ModifyManagePage == null)
                    {
                        // A new page receives the order through its constructor. Only the reuse
                        // path calls FillData.
                        VertexAppManager.Instance.ModifyManagePage = new ModifyManagePage(order);
                        await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.ModifyManagePage);
                    }
                    else
                    {
                        try
                        {
                            // FillData refills the existing page with this order before it is
                            // pushed again.
                            VertexAppManager.Instance.ModifyManagePage.FillData(order);
                            await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.ModifyManagePage);
                        }
                        catch (Exception)
                        {
                            // The failed page is replaced in VertexAppManager, so the next modify
                            // reuses this new instance.
                            VertexAppManager.Instance.ModifyManagePage = new ModifyManagePage(order);
                            await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.ModifyManagePage);
                        }
                    }
                }
                else if(order.TransType == "LO")
                {
                    // Both branches build a new ModifyOrderPage, so an "LO" modify always starts
                    // from a fresh page.
                    if (VertexAppManager.Instance.ModifyOrderPage == null)
                    {
                        VertexAppManager.Instance.ModifyOrderPage = new ModifyOrderPage(order);
                        await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.ModifyOrderPage);
                    }
                    else
                    {
                        VertexAppManager.Instance.ModifyOrderPage = new ModifyOrderPage(order);
                        await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.ModifyOrderPage);
                    }
                }
                else
                {
                    // Types other than LO and ST only get a toast. DL gets the delivery message,
                    // and every other type gets the market-order message.
                    if (order.TransType == "DL")
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("EditErrorOnDeliveryOrder"));
                    }
                    else
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("EditErrorOnMarketOrder"));
                    }
                }
            }
            else if (Result.Equals(CancelOrder))
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // A single id is sent here, in the same comma-joined id format that CancelSelected
                // uses for several ids.
                if (order.TransType == "LO")
                {
                    VertexAppManager.Instance.ClientService.CancelSelectedLimits((order.Id).ToString());
                }
                else if (order.TransType == "ST")
                {
                    // ST orders are cancelled through the manage route, not the limit route, just
                    // as CancelSelected splits them.
                    VertexAppManager.Instance.ClientService.CancelSelectedManages((order.Id).ToString());
                }
                else
                {
                    LocalizationResourceManager.Current.GetValue("CancelErrorOnMarketOrder");
                    if (order.TransType == "DL")
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("CancelErrorOnDeliveryOrder"));
                    }
                    else
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("CancelErrorOnMarketOrder"));
                    }
                }

            }
            else if (Result.Equals(GoToMarket))
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // Go to market cancels the limit order first and then sends a market order built
                // from the limit's symbol, amount and side. GoToMarketCall checks the amount before
                // it sends the cancel request, so an invalid amount leaves the limit in place.
                if (order.TransType == "LO")
                {
                    // Only the fields GoToMarketCall reads are filled: SymbolId, PosSymbol, Amount
                    // and BuySell. BuySell is cast to int from the order's own field.
                    OpenPosition pos = new OpenPosition
                    {
                        SymbolId = order.Symbol,
                        PosSymbol = order.OrderSymbol,
                        Amount = order.Amount,
                        BuySell = (int)order.BuySell
                    };
                    // The limit's own id is passed so that GoToMarketCall can cancel it once the
                    // amount has passed the checks.
                    GoToMarketCall(pos, order.Id);
                }
            }
        }
        /// <summary>
        /// Cancels the limit order limitId and places a market order for pos in its place. The
        /// amount, checked first, must lie within [MinAmountPerDeal, MaxAmountPerDeal] and be an
        /// exact multiple of MinAmountPerDeal. For example, with a minimum of 0.5, an amount of 1.5
        /// passes and 1.2 fails.
        /// </summary>
        void GoToMarketCall(OpenPosition pos, long limitId)
        {
            //Check if amount exceeds maxallowed amount or is less than the minallowed amount
            if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
            {
                // Each rejection clears IsLoading and returns before any request is sent, so the
                // limit order stays in place.
                IsLoading = false;
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                return;
            }

            //Check if amount is a multiple of the minamount per deal
            if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
            {
                IsLoading = false;
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                return;
            }
            // The cancel goes out without waiting for its reply. The margin figure and the new
            // order follow immediately.
            VertexAppManager.Instance.ClientService.CancelSelectedLimits(limitId.ToString());
            // Funds sent with the order. A margin account sends FreeMargin. Any other account
            // sends Balance + Credit − NetProfit; for example, 1000 + 200 − 50 = 1150.
            decimal megin = 0;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                megin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            else
                megin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
                        VertexAppManager.Instance.DataBuffer.AccountSummary.Credit -
                        VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;

            // BuySell values 1 and 2 are sent as buys. Every other value is sent as a sell.
            if (pos.BuySell == 1 || pos.BuySell == 2)
            {
                // Buys are priced at the symbol's AskWithSpread and sells at BidWithSpread. Both
                // calls also pass the buffer's LastTickTime and the symbol's LastQuoteTime, and
                // both leave the comment text empty.
                VertexAppManager.Instance.ClientService.NewBuyOrder(pos.SymbolId,
                    1,
                    pos.Amount,
                    pos.PosSymbol.AskWithSpread,
                    megin,
                    VertexAppManager.Instance.DataBuffer.LastTickTime,
                    pos.PosSymbol.LastQuoteTime,
                    "",
                    "",
                    "",
                    0,
                    -1, "", "");

            }
            else
            {
                // This call differs from the buy call only in the method used, the side value and
                // the price taken from the symbol.
                VertexAppManager.Instance.ClientService.newSellOrder(pos.SymbolId,
                    -1,
                    pos.Amount,
                    pos.PosSymbol.BidWithSpread,
                    megin,
                    VertexAppManager.Instance.DataBuffer.LastTickTime,
                    pos.PosSymbol.LastQuoteTime,
                    "",
                    "",
                    "",
                    0,
                    -1, "", "");
            }
        }
        /// <summary>
        /// Shows the action sheet for an open position. Its options depend on three things: a
        /// delivery-enabled buy adds Delivery, DisableCloseAll removes the profitable and
        /// unprofitable close-all items, and an invisible symbol removes Inverse and Double. Any
        /// exception is swallowed, so a failing action does nothing visible.
        /// </summary>
        private async Task ShowDetails(OpenPosition pos)
        {

            try
            {
                if (pos.PosSymbol.IsDelivery && pos.BuySell == 1)
                {
                    // In the DisableCloseAll menus for delivery buys, the labels are localized
                    // strings, matched below like those of the other menus.
                    if (VertexAppManager.Instance.SelectedServer.DisableCloseAll)
                    {
                        if (pos.PosSymbol.IsVisible)
                        {
                            // The CloseAllByHedge label carries the symbol name in parentheses.
                            // The matching branch further down rebuilds that exact text to
                            // recognise the choice.
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")", LocalizationResourceManager.Current.GetValue("InversePosition"), LocalizationResourceManager.Current.GetValue("DoublePosition"),
                                LocalizationResourceManager.Current.GetValue("ManagePosition"), LocalizationResourceManager.Current.GetValue("Delivery"));
                        }
                        else
                        {
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")", LocalizationResourceManager.Current.GetValue("ManagePosition"), LocalizationResourceManager.Current.GetValue("Delivery"));
                        }

                    }
                    else
                    {
                        if (pos.PosSymbol.IsVisible)
                        {
                            // Together, the eight calls cover every combination of delivery buy,
                            // DisableCloseAll and symbol visibility. Changing one menu usually
                            // means changing its siblings too.
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"),
                                LocalizationResourceManager.Current.GetValue("CloseByHedge"),
                                LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                                LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"),
                                LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"),
                                LocalizationResourceManager.Current.GetValue("InversePosition"),
                                LocalizationResourceManager.Current.GetValue("DoublePosition"),
                                LocalizationResourceManager.Current.GetValue("ManagePosition"),
                                LocalizationResourceManager.Current.GetValue("Delivery"));
                        }
                        else
                        {
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"),
                                LocalizationResourceManager.Current.GetValue("CloseByHedge"),
                                LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                                LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"),
                                LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"),
                                LocalizationResourceManager.Current.GetValue("ManagePosition"),
                                LocalizationResourceManager.Current.GetValue("Delivery"));
                        }
                    }
                }
                else
                {
                    if (VertexAppManager.Instance.SelectedServer.DisableCloseAll)
                    {
                        if (pos.PosSymbol.IsVisible)
                        {
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"),
                                LocalizationResourceManager.Current.GetValue("CloseByHedge"),
                                LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                                LocalizationResourceManager.Current.GetValue("InversePosition"), LocalizationResourceManager.Current.GetValue("DoublePosition"), LocalizationResourceManager.Current.GetValue("ManagePosition"));
                        }
                        else
                        {
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"),
                                LocalizationResourceManager.Current.GetValue("CloseByHedge"),
                                LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                                LocalizationResourceManager.Current.GetValue("ManagePosition"));
                        }
                    }
                    else
                    {
                        if (pos.PosSymbol.IsVisible)
                        {
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"),
                                LocalizationResourceManager.Current.GetValue("CloseByHedge"),
                                LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                                LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"),
                                LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"),
                                LocalizationResourceManager.Current.GetValue("InversePosition"),
                                LocalizationResourceManager.Current.GetValue("DoublePosition"),
                                LocalizationResourceManager.Current.GetValue("ManagePosition"));
                        }
                        else
                        {
                            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null,
                                null, LocalizationResourceManager.Current.GetValue("ClosePosition"),
                                LocalizationResourceManager.Current.GetValue("CloseByHedge"),
                                LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                                LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"),
                                LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"),
                                LocalizationResourceManager.Current.GetValue("ManagePosition"));
                        }
                    }
                }

                // Actions are matched by their localized label text, so every label must stay
                // unique.
                if (LocalizationResourceManager.Current.GetValue("ClosePosition") == Result)
                {
                    // Every branch below returns when no client service exists, even the branches
                    // that only push a page.
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    // The partial-close page is a single shared instance. When it already exists,
                    // its position and data are replaced before it is pushed again.
                    if (VertexAppManager.Instance.PartialClosePage == null)
                    {
                        // A new page receives pos through its constructor and also through
                        // FillData before it is pushed with animation.
                        VertexAppManager.Instance.PartialClosePage = new PartialClosePage(pos);
                        VertexAppManager.Instance.PartialClosePage.FillData(pos);
                        await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.PartialClosePage, true);
                    }
                    else
                    {
                        // PageVisible and the view model's Position are set before FillData, so
                        // the reused page reflects pos and not the previous position.
                        VertexAppManager.Instance.PartialClosePage.PageVisible = true;
                        VertexAppManager.Instance.PartialClosePage.PartialCloseViewModel.Position = pos;
                        VertexAppManager.Instance.PartialClosePage.FillData(pos);
                        await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.PartialClosePage, true);
                    }

                }
                else if (LocalizationResourceManager.Current.GetValue("CloseByHedge") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    // The page is opened only if at least one position exists on the same symbol
                    // on the opposite side.
                    var Options = new List<ActionSheetOption>();

                    // Any BuySell value different from pos's own counts as the opposite side. Only
                    // the count of Options matters here. CloseByHedgePage receives only pos.
                    VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(HPos =>
                    {
                        if (HPos.SymbolId == pos.SymbolId && HPos.BuySell != pos.BuySell)
                        {
                            Options.Add(new ActionSheetOption(HPos.ToString()));
                        }
                    });

                    if (Options.Count != 0)
                    {
                        await VertexAppManager.Instance.Navigation.PushAsync(new CloseByHedgePage(pos), true);
                    }
                    else
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoPairsFound"));
                        // The journal entry records the username and account id from
                        // LoginViewModel.UserInfo, so both must be available at this point.
                        App.SaveInJournal(string.Format("Cannot Hedge positions, No Pairs found for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                }
                else if (LocalizationResourceManager.Current.GetValue("ManagePosition") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    // The remaining amount is the position amount minus the sum of its manage
                    // orders. When nothing remains, a toast is shown instead of opening the page.
                    // For example, an amount of 10 with manage orders of 4 and 6 leaves 0.
                    decimal managedAmount = 0, res = 0;
                    pos.ManageOrders.ForEach(x => { managedAmount += x.Amount; });
                    res = (pos.Amount - managedAmount);
                    // The difference is compared as a double parsed from the decimal's invariant
                    // text.
                    if (double.Parse(res.ToString(), CultureInfo.InvariantCulture) == 0.0f)
                    {
                        // The fully-managed check runs before the freeze check. A frozen position
                        // whose amount is fully managed therefore reports AllAmountManaged, not
                        // PositionFreezed.
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("AllAmountManaged"));
                        App.SaveInJournal(string.Format("All amount are managed for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                    else if (pos.IsFreezed)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionFreezed"));
                        App.SaveInJournal(string.Format("Cannot Close position; position is freezed for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                    else
                    {
                        // The manage page is a single shared instance. If refilling throws, it is
                        // rebuilt.
                        if (VertexAppManager.Instance.ManagePage == null)
                        {
                            // A new page receives pos only through its constructor. The reuse path
                            // below refills both the page and its manageOrderViewModel.
                            VertexAppManager.Instance.ManagePage = new ManagePage(pos);                       
                            await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.ManagePage, true);
                        }
                        else
                        {
                            try
                            {
                                // If either FillData call throws, the catch below discards the
                                // shared page and pushes a fresh one built from pos.
                                VertexAppManager.Instance.ManagePage.FillData(pos);
                                VertexAppManager.Instance.ManagePage.manageOrderViewModel.FillData(pos);
                                await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.ManagePage, true);
                            }
                            catch (Exception)
                            {
                                VertexAppManager.Instance.ManagePage = new ManagePage(pos);
                               await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.ManagePage, true);
                            }
                        }
                    }

                }
                else if (LocalizationResourceManager.Current.GetValue("Delivery") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    // In new-delivery mode, isFixing = false and the stored position tell the
                    // delivery reply that this request comes from a position. Other modes open the
                    // cart page directly.
                    if (VertexAppManager.Instance.SelectedServer.isNewDelivery)
                    {
                        VertexAppManager.Instance.DataBuffer.isFixing = false;
                        VertexAppManager.Instance.DataBuffer.DeliveryOrder = pos;
                        // Only the request is sent here. No page is pushed and no loading
                        // indicator is shown, unlike in ShowFixedDetails.
                        VertexAppManager.Instance.ClientService.GetSymbolDeliveryItems(pos.SymbolId);
                    }
                    else
                    {
                        // The second argument turns off the push animation for the cart page,
                        // unlike the other pushes in this method.
                        await VertexAppManager.Instance.Navigation.PushAsync(new CartPage(pos), false);
                    }
                }
                else if (LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    // CloseProfitSelected selects positions by ProfitLoss, not by check marks, so
                    // rows the user has checked are neither included nor changed.
                    CloseProfitSelected();
                }
                else if (LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    CloseUnProfitSelected();
                }
                else if (LocalizationResourceManager.Current.GetValue("InversePosition") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    // InversePosition runs its own buy-only, freeze and amount checks before it
                    // closes the position.
                    InversePosition(pos);
                }
                else if (LocalizationResourceManager.Current.GetValue("DoublePosition") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    DoublePosition(pos);
                }
                else if ((LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")") == Result)
                {
                    if (VertexAppManager.Instance.ClientService == null)
                        return;

                    CloseAllByHedge(pos);
                }
            }
            catch(Exception)
            { }
        }

        /// <summary>
        /// Pairs all unfrozen buy and sell positions on pos's symbol. Each list is sorted by amount
        /// ascending and walked from the largest, so large buys are netted against large sells
        /// first. Each pair sends the smaller amount as the lot, and that amount is subtracted from
        /// both sides.
        /// </summary>
        private void CloseAllByHedge(OpenPosition pos)
        {
            string Lots = "", BuyTickets = "", SellTickets = "";

            List<HedgePosition> BuyLots = new List<HedgePosition>();

            List<HedgePosition> SellLots = new List<HedgePosition>();

            VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(position =>
            {
                // Positions are gathered for pos's symbol only, leaving out frozen ones. pos
                // itself is included unless it is frozen.
                if (pos.SymbolId == position.SymbolId && !position.IsFreezed)
                {
                    if (Lots == "")
                    {
                        Lots = position.Amount.ToString();
                    }
                    else
                    {
                        Lots = Lots + "," + position.FormattedAmount;
                    }
                    // BuySell == 1 is a buy. Any other value goes to the sell side.
                    if (position.BuySell == 1)
                    {
                        if (BuyTickets == "")
                        {
                            BuyTickets = position.Id.ToString();
                        }
                        else
                        {
                            BuyTickets = BuyTickets + "," + position.Id.ToString();
                        }

                        HedgePosition HedgePos = new HedgePosition
                        {
                            Amount = position.Amount,
                            TicketID = position.Id.ToString()
                        };

                        BuyLots.Add(HedgePos);
                    }
                    else
                    {
                        if (SellTickets == "")
                        {
                            SellTickets = position.Id.ToString();
                        }
                        else
                        {
                            SellTickets = SellTickets + "," + position.Id.ToString();
                        }

                        HedgePosition HedgePos = new HedgePosition
                        {
                            Amount = position.Amount,
                            TicketID = position.Id.ToString()
                        };

                        SellLots.Add(HedgePos);
                    }
                }
            });


            //Sorting Lots
            BuyLots.Sort((x, y) => x.Amount.CompareTo(y.Amount));
            // After this sort, index Count − 1 holds each side's largest amount, and the loops
            // below start from there.
            SellLots.Sort((x, y) => x.Amount.CompareTo(y.Amount));

            // The strings built in the first pass are cleared here. Only the pairs produced by the
            // matching loop below are sent.
            SellTickets = BuyTickets = Lots = "";

            // Example: buys of 5 and 3, sells of 4 and 2. Buy 5 meets sell 4, giving lot 4, buy
            // left 1, sell 0. It then meets sell 2, giving lot 1, buy 0, sell left 1. Buy 3 skips
            // the used-up sell 4, then meets sell 1, giving lot 1 and buy left 2. The sent lots
            // are "4,1,1". The buy tickets are 5's, 5's, 3's and the sell tickets 4's, 2's, 2's.
            // The remaining 2 stays open.
            for (int i = BuyLots.Count - 1; i >= 0; i--)
            {
                for (int l = SellLots.Count - 1; l >= 0; l--)
                {
                    // Lots that are already used up (amount 0) are skipped, so each pair nets only
                    // the amount that is still open.
                    if (BuyLots[i].Amount > 0 && SellLots[l].Amount > 0)
                    {

                        // A ticket appears once for every pair it joins, so the ticket and lot
                        // lists stay aligned position by position.
                        if (BuyTickets == "")
                        {
                            BuyTickets = BuyLots[i].TicketID;
                        }
                        else
                        {
                            BuyTickets = BuyTickets + "," + BuyLots[i].TicketID;
                        }

                        if (SellTickets == "")
                        {
                            SellTickets = SellLots[l].TicketID;
                        }
                        else
                        {
                            SellTickets = SellTickets + "," + SellLots[l].TicketID;
                        }

                        // With equal amounts this branch runs, and both sides drop to 0, so
                        // neither is used again.
                        if (BuyLots[i].Amount >= SellLots[l].Amount)
                        {
                            BuyLots[i].Amount -= SellLots[l].Amount;
                            if (Lots == "")
                            {
                                // Lots are written with the invariant culture, so a fractional
                                // amount such as 0.5 is sent with a dot, whatever the device's
                                // locale.
                                Lots = SellLots[l].Amount.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                Lots = Lots + "," + SellLots[l].Amount.ToString(CultureInfo.InvariantCulture);
                            }
                            SellLots[l].Amount = 0;
                        }
                        else
                        {
                            SellLots[l].Amount -= BuyLots[i].Amount;

                            if (Lots == "")
                            {
                                Lots = BuyLots[i].Amount.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                Lots = Lots + "," + BuyLots[i].Amount.ToString(CultureInfo.InvariantCulture);
                            }

                            // The buy is used up here, and the inner loop continues only over
                            // sells that still have an amount, since zero-amount sells fail the
                            // check above.
                            BuyLots[i].Amount = 0;
                        }
                    }
                }
            }

            // Both sides need at least one ticket before anything is sent.
            if (BuyTickets == "")
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoPairsFound"));
                App.SaveInJournal(string.Format("Cannot Hedge positions, No Pairs found for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            if (SellTickets == "")
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoPairsFound"));
                App.SaveInJournal(string.Format("Cannot Hedge positions, No Pairs found for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            // A missing reference symbol sends 1 for both of its prices, as the bulk close methods do.
            VertexAppManager.Instance.ClientService.CloseByHedge(BuyTickets, SellTickets, Lots, pos.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1, pos.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);
        }

        /// <summary>
        /// Inverting sends a full close for the position and records its id in InversePositions. A
        /// separate handler reads that list when the close reply arrives.
        /// </summary>
        private void InversePosition(OpenPosition pos)
        {
            // A buy-only symbol cannot be inverted, because the result would be a sell.
            if (pos.PosSymbol.BuyOnly)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("BuyOnly"));
                App.SaveInJournal(string.Format("Cannot place sell position, Symbol is on buy only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                // Each rejection clears IsLoading and returns before anything is added to
                // InversePositions, so a rejected inverse leaves no marker for the reply.
                IsLoading = false;
                return;
            }
            else if (pos.IsFreezed)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionFreezed"));
                App.SaveInJournal(string.Format("Cannot Close position; position is freezed for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                IsLoading = false;
                return;
            }

            //Check if amount exceeds maxallowed amount or is less than the minallowed amount
            if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                IsLoading = false;
                return;
            }

            //Check if amount is a multiple of the minamount per deal
            if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                IsLoading = false;
                return;
            }

            // The id is added before the close request is sent, so it is already listed when the
            // reply arrives.
            VertexAppManager.Instance.DataBuffer.InversePositions.Add(pos.Id);
            // The whole amount is closed under the buffer's SelectedAccount. The position id
            // identifies the ticket, and the last argument is an empty string.
            VertexAppManager.Instance.ClientService.CloseOrder(VertexAppManager.Instance.DataBuffer.SelectedAccount, pos.Amount.ToString(), pos.Id, "");
            // The loading dialog is hidden right after sending, not when the close reply arrives.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Doubling sends a new order with the same symbol, side and amount, and the comment
        /// "Double of position #id". Only BuySell 1 and -1 send an order; any other value does
        /// nothing.
        /// </summary>
        private void DoublePosition(OpenPosition pos)
        {
            //Check if amount exceeds maxallowed amount or is less than the minallowed amount
            if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
            {
                IsLoading = false;
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            //Check if amount is a multiple of the minamount per deal
            if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
            {
                IsLoading = false;
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            // The funds figure is computed as in GoToMarketCall: FreeMargin for margin accounts,
            // otherwise Balance + Credit − NetProfit.
            decimal megin = 0;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                megin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            else
                megin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
                        VertexAppManager.Instance.DataBuffer.AccountSummary.Credit -
                        VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;

            if (pos.BuySell == 1)
            {
                // Unlike GoToMarketCall, this buy call passes the doubling comment text in place
                // of an empty string.
                VertexAppManager.Instance.ClientService.NewBuyOrder(pos.SymbolId,
                    1,
                    pos.Amount,
                    pos.PosSymbol.AskWithSpread,
                    megin,
                    VertexAppManager.Instance.DataBuffer.LastTickTime,
                    pos.PosSymbol.LastQuoteTime,
                    "",
                    string.Format("Double of position #{0}", pos.Id),
                    "",
                    0,
                    -1, "", "");
            }
            // A separate if, not an else, so a BuySell of 2 or 0 sends nothing at all.
            if (pos.BuySell == -1)
            {
                VertexAppManager.Instance.ClientService.newSellOrder(pos.SymbolId,
                    -1,
                    pos.Amount,
                    pos.PosSymbol.BidWithSpread,
                    megin,
                    VertexAppManager.Instance.DataBuffer.LastTickTime,
                    pos.PosSymbol.LastQuoteTime,
                    "",
                    string.Format("Double of position #{0}", pos.Id),
                    "",
                    0,
                    -1, "", "");
            }


        }

        /// <summary>
        /// Toggles between checking and unchecking every position, based on IsAllPosSelected before
        /// the toggle.
        /// </summary>
        void SelectAllCommand()
        {
            // Example: with the flag false, every row is checked and the flag becomes true. The
            // next call unchecks every row and sets it back to false.
            if (IsAllPosSelected == false)
            {
                // With an empty buffer nothing is checked, but the flag still flips below.
                if (VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count > 0)
                {
                    foreach (var item in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                    {
                        item.isChecked = true;
                    }
                }
            }
            else
            {
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(x => { x.isChecked = false; });
            }
            IsAllPosSelected = !IsAllPosSelected;
        }

        /// <summary>
        /// Closes the checked, unfrozen positions in one request. First, any symbol whose total
        /// checked amount exceeds MaxAmountPerDeal has its positions unchecked. Then each remaining
        /// position must pass its own min, max and multiple checks.
        /// </summary>
        void CloseSelected()
        {
            try
            {

                // All seven strings grow together. An empty TicketIDsStr therefore marks the first
                // accepted position, which is written without a leading comma in every list.
                string TicketIDsStr = "";
                string lots = "";
                string ids = "";
                string prices = "";
                string refAskPrices = "";
                string refBidPrices = "";
                string timestamp = "";
                // Set when a per-position check rejects a row. It stops the "no selection" toast
                // from following the rejection toasts.
                bool displayMsg = false;

                // Grouping by symbol enforces the per-deal maximum on the sum. For example, with a
                // maximum of 10, checked amounts of 6 and 5 on one symbol (total 11) are all
                // rejected, even though each one is valid alone.
                var selectedPositions = VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(pos => pos.isChecked && !pos.IsFreezed)
                                        .GroupBy(t => t.PosSymbol)
                                        .Select(t => new { Symbol = t.Key, Amount = t.Sum(ta => ta.Amount), positions = t.ToList() }).ToList();

                // Becomes true as soon as one group fits its symbol's maximum. One fitting group
                // is enough to go on to the per-position pass.
                bool validamount = false;

                // With nothing checked and unfrozen, the method toasts and returns.
                // IsAllPosSelected and the label are left as they were.
                if (selectedPositions.Count == 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSelectedTrades"));
                    return;
                }
                for (int i = 0; i < selectedPositions.Count; i++)
                {
                    var item = selectedPositions[i];
                    if (item.Amount > item.Symbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount") + " " + item.Symbol.Name);
                        App.SaveInJournal(string.Format("Cannot place order, invalid Amount {2} for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID, item.Symbol.Name));
                        // Unchecking the group's positions here keeps the per-position pass below
                        // from picking them up again.
                        item.positions.ForEach(pos => { pos.isChecked = false; });
                        continue;
                    }
                    else
                    {
                        validamount = true;
                    }

                }

                // Every group was over the limit, so nothing is sent.
                if (!validamount)
                {
                    SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                    return;
                }

                // This pass reads isChecked again. Frozen positions were left out of the grouping
                // but not unchecked, so this pass skips them as well.
                foreach (var pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {

                    if (pos.isChecked && !pos.IsFreezed)
                    {

                        // Each position is checked alone. A rejected position is unchecked and
                        // left out, while the other positions on the same symbol can still be
                        // sent.
                        if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            displayMsg = true;
                            pos.isChecked = false;
                        }
                        else if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            displayMsg = true;
                            pos.isChecked = false;
                        }
                        else if (TicketIDsStr == "")
                        {
                            TicketIDsStr = pos.Id.ToString();
                            // Lots and prices use the invariant culture, so the service always
                            // receives dot-separated decimals.
                            lots = pos.Amount.ToString(CultureInfo.InvariantCulture);
                            ids = pos.SymbolId.ToString();
                            prices = pos.CurrentPrice.ToString(CultureInfo.InvariantCulture);

                            // A missing reference symbol sends "1" for both of its prices, so
                            // every list keeps one entry per ticket.
                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                refAskPrices = "1";
                                refBidPrices = "1";
                            }
                            else
                            {
                                refAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                refBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }

                            // The symbol's LastQuoteTime string is used as is, one entry per
                            // ticket.
                            timestamp = pos.PosSymbol.LastQuoteTime;
                        }
                        else
                        {
                            TicketIDsStr = TicketIDsStr + "," + pos.Id.ToString();
                            lots = lots + "," + pos.Amount.ToString(CultureInfo.InvariantCulture);
                            ids = ids + "," + pos.SymbolId.ToString();
                            prices = prices + "," + pos.CurrentPrice.ToString(CultureInfo.InvariantCulture);

                            // The Temp properties hold this position's reference prices just
                            // before they are appended to the joined lists.
                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                TemprefAskPrices = "1";
                                TemprefBidPrices = "1";
                            }
                            else
                            {
                                TemprefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                TemprefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }
                            // The ticket, lot, symbol id, price, reference price and timestamp
                            // lists are parallel, comma-joined and in buffer order. The service
                            // pairs them by position in the list.
                            refAskPrices = refAskPrices + "," + TemprefAskPrices;
                            refBidPrices = refBidPrices + "," + TemprefBidPrices;
                            timestamp = timestamp + "," + pos.PosSymbol.LastQuoteTime;
                        }
                    }
                }

                if (TicketIDsStr != "")
                {
                    char[] delimiters = new char[] { ',' };
                    string[] strArray = TicketIDsStr.Split(delimiters);
                    TicketIDs = TicketIDsStr;
                    // The busy indicator is turned on only when a request is actually sent.
                    BusyIndicatorVisible = true;
                    // The empty string is sent in the seventh argument, between the timestamps and
                    // the reference bid prices.
                    VertexAppManager.Instance.ClientService.CloseSelectedOrders(TicketIDsStr, ids, prices, refAskPrices, lots, timestamp, "", refBidPrices);
                }
                else
                {
                    // When some positions were rejected with a toast, the "no selection" toast is
                    // not shown as well.
                    if (displayMsg)
                        return;
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSelectedPositions"));
                    App.SaveInJournal(string.Format("Cannot Close positions, no selected positions for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                }

                // This reset runs after a send, or after the no-selection toast. The early returns
                // above skip it, apart from the label reset done when every group is rejected.
                SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                IsAllPosSelected = false;
            }
            catch (Exception)
            { 
            }
        }
        /// <summary>
        /// Closes every unfrozen position with ProfitLoss &gt; 0 without using the check marks.
        /// Symbols whose total profitable amount exceeds MaxAmountPerDeal are reported and skipped.
        /// </summary>
        void CloseProfitSelected()
        {
            try
            {

                string TicketIDsStr = "";
                string lots = "";
                string ids = "";
                string prices = "";
                string refAskPrices = "";
                string refBidPrices = "";
                string timestamp = "";
                bool displayMsg = false;

                // ProfitLoss is read when the call is made. A position with ProfitLoss of exactly
                // 0 is taken neither here nor by CloseUnProfitSelected.
                var selectedPositions = VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(pos => pos.ProfitLoss > 0 && !pos.IsFreezed)
                                                                                        .GroupBy(t => t.PosSymbol)
                                                                                        .Select(t => new { Symbol = t.Key, Amount = t.Sum(ta => ta.Amount), positions = t.ToList() }).ToList();

                for (int i = 0; i < selectedPositions.Count; i++)
                {
                    var item = selectedPositions[i];
                    // Unlike CloseSelected, an over-limit group is only reported here and nothing
                    // is unchecked. The loop below skips its positions through the same total.
                    if (item.Amount > item.Symbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount") + " " + item.Symbol.Name);
                        App.SaveInJournal(string.Format("Cannot place order, invalid Amount {2} for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID, item.Symbol.Name));
                        
                    }
                }

                foreach (var pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {

                    if (pos.ProfitLoss > 0 && !pos.IsFreezed)
                    {

                        // Groups are matched by symbol name. A position with no group is
                        // skipped.
                        var orderVarified = selectedPositions.FirstOrDefault(a => a.Symbol.Name == pos.PosSymbol.Name);

                        // FirstOrDefault takes the first group with that symbol name. That group's
                        // total decides for every position whose symbol has the same name.
                        if (orderVarified == null || orderVarified.Amount > pos.PosSymbol.MaxAmountPerDeal)
                        {
                            continue;
                        }

                        // A rejected position only produces a toast and a journal entry. Check
                        // marks play no part in this method.
                        if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            displayMsg = true;
                        }
                        else if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            displayMsg = true;
                        }
                        else if (TicketIDsStr == "")
                        {
                            TicketIDsStr = pos.Id.ToString();
                            lots = pos.Amount.ToString(CultureInfo.InvariantCulture);
                            ids = pos.SymbolId.ToString();
                            prices = pos.CurrentPrice.ToString(CultureInfo.InvariantCulture);

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                refAskPrices = "1";
                                refBidPrices = "1";
                            }
                            else
                            {
                                refAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                refBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }           

                            timestamp = pos.PosSymbol.LastQuoteTime;
                        }
                        else
                        {
                            TicketIDsStr = TicketIDsStr + "," + pos.Id.ToString();
                            lots = lots + "," + pos.Amount.ToString(CultureInfo.InvariantCulture);
                            ids = ids + "," + pos.SymbolId.ToString();
                            prices = prices + "," + pos.CurrentPrice.ToString(CultureInfo.InvariantCulture);

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                TemprefAskPrices = "1";
                                TemprefBidPrices = "1";
                            }
                            else
                            {
                                TemprefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                TemprefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }
                            refAskPrices = refAskPrices + "," + TemprefAskPrices;
                            refBidPrices = refBidPrices + "," + TemprefBidPrices;
                            timestamp = timestamp + "," + pos.PosSymbol.LastQuoteTime;
                        }
                    }
                }

                if (TicketIDsStr != "")
                {
                    // No busy indicator is set and TicketIDs is not stored, unlike in
                    // CloseSelected.
                    VertexAppManager.Instance.ClientService.CloseSelectedOrders(TicketIDsStr, ids, prices, refAskPrices, lots, timestamp, "", refBidPrices);
                }
                else
                {
                    // When positions were rejected, their toasts stand alone. Otherwise an empty
                    // result means no profitable, unfrozen position passed.
                    if (!displayMsg)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSelectedPositions"));
                        App.SaveInJournal(string.Format("Cannot Close positions, no selected positions for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as CloseProfitSelected, but for positions with ProfitLoss &lt; 0.
        /// </summary>
        void CloseUnProfitSelected()
        {
            try
            {

                string TicketIDsStr = "";
                string lots = "";
                string ids = "";
                string prices = "";
                string refAskPrices = "";
                string refBidPrices = "";
                string timestamp = "";
                bool displayMsg = false;

                // Only ProfitLoss below 0 qualifies, so a flat position stays open.
                var selectedPositions = VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(pos => pos.ProfitLoss < 0 && !pos.IsFreezed)
                                                                                        .GroupBy(t => t.PosSymbol)
                                                                                        .Select(t => new { Symbol = t.Key, Amount = t.Sum(ta => ta.Amount), positions = t.ToList() }).ToList();

                for (int i = 0; i < selectedPositions.Count; i++)
                {
                    var item = selectedPositions[i];
                    if (item.Amount > item.Symbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount") + " " + item.Symbol.Name);
                        App.SaveInJournal(string.Format("Cannot place order, invalid Amount {2} for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID, item.Symbol.Name));
                        
                    }              
                }
                

                foreach (var pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {

                    if (pos.ProfitLoss < 0 && !pos.IsFreezed)
                    {

                        // Groups are matched by symbol name, as in CloseProfitSelected, and a
                        // position with no matching group is skipped.
                        var orderVarified = selectedPositions.FirstOrDefault(a => a.Symbol.Name == pos.PosSymbol.Name);

                        if (orderVarified == null || orderVarified.Amount > pos.PosSymbol.MaxAmountPerDeal)
                        {
                            continue;
                        }

                        // These are the same per-position checks as in CloseProfitSelected. A
                        // rejection only produces a toast, and the loop moves on.
                        if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            displayMsg = true;
                        }
                        else if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                            App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                            displayMsg = true;
                        }
                        else if (TicketIDsStr == "")
                        {
                            TicketIDsStr = pos.Id.ToString();
                            lots = pos.Amount.ToString(CultureInfo.InvariantCulture);
                            ids = pos.SymbolId.ToString();
                            prices = pos.CurrentPrice.ToString(CultureInfo.InvariantCulture);

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                refAskPrices = "1";
                                refBidPrices = "1";
                            }
                            else
                            {
                                refAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                refBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }

                            timestamp = pos.PosSymbol.LastQuoteTime;
                        }
                        else
                        {
                            TicketIDsStr = TicketIDsStr + "," + pos.Id.ToString();
                            lots = lots + "," + pos.Amount.ToString(CultureInfo.InvariantCulture);
                            ids = ids + "," + pos.SymbolId.ToString();
                            prices = prices + "," + pos.CurrentPrice.ToString(CultureInfo.InvariantCulture);

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                TemprefAskPrices = "1";
                                TemprefBidPrices = "1";
                            }
                            else
                            {
                                TemprefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(CultureInfo.InvariantCulture);
                                TemprefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString(CultureInfo.InvariantCulture);
                            }
                            refAskPrices = refAskPrices + "," + TemprefAskPrices;
                            refBidPrices = refBidPrices + "," + TemprefBidPrices;
                            timestamp = timestamp + "," + pos.PosSymbol.LastQuoteTime;
                        }
                    }
                }

                if (TicketIDsStr != "")
                {
                    // A single request carries every accepted losing position, with the same list
                    // layout as the other bulk closes.
                    VertexAppManager.Instance.ClientService.CloseSelectedOrders(TicketIDsStr, ids, prices, refAskPrices, lots, timestamp, "", refBidPrices);
                }
                else
                {
                    if (!displayMsg)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSelectedPositions"));
                        App.SaveInJournal(string.Format("Cannot Close positions, no selected positions for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the profitable, unfrozen positions and passes them to CloseSelected. Positions
        /// that were already checked stay checked and are closed too.
        /// </summary>
        void CloseProfitablePositions()
        {
            try
            {
                foreach (var pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    // Positions the user had already checked stay checked, and CloseSelected
                    // closes them along with the profitable ones.
                    if (pos.ProfitLoss > 0 && !pos.IsFreezed)
                    {
                        pos.isChecked = true;
                    }
                }
                // CloseSelected then applies its group and per-position checks, and afterwards
                // resets the label and IsAllPosSelected.
                CloseSelected();
            }
            catch (Exception ex)
            {
                // CloseSelected swallows its own exceptions, so this handler only sees failures
                // that happen while marking positions.
                VertexAppManager.Instance.TrackError(ex);
            }

        }

        /// <summary>
        /// Checks every losing position, frozen ones included. CloseSelected leaves frozen
        /// positions out of the grouping.
        /// </summary>
        void CloseUnProfitablePositions()
        {
            try
            {
                foreach (var pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    if (pos.ProfitLoss < 0)
                    {
                        // Frozen losing positions get checked here but are not closed.
                        // CloseSelected leaves them out of the grouping.
                        pos.isChecked = true;
                    }
                }
                // Every losing position is checked before the call, so positions the user had
                // already checked go out in the same request.
                CloseSelected();
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }


        void ExecuteOrderSearch(string query)
        {
            // The query is saved before the data source check, so a later search can apply it once
            // the source exists.
            orderSearch = query;
            if (VertexAppManager.Instance.TradePage.OrderListDataSource != null)
            {
                // Reassigning the filter and refreshing it re-runs FilterPendingOrders over all
                // rows, as the trade search does.
                VertexAppManager.Instance.TradePage.OrderListDataSource.Filter = FilterPendingOrders;
                VertexAppManager.Instance.TradePage.OrderListDataSource.RefreshFilter();
                // Only the trade and order searches update their empty flags. The fixed search
                // does not.
                IsOrderListEmpty = VertexAppManager.Instance.TradePage.OrderListDataSource.DisplayItems.Count == 0;
            }            
        }

        void ExecuteFixedSearch(string query)
        {
            fixsearch = query;
            if (VertexAppManager.Instance.TradePage.FixedOrderListDataSource != null)
            {
                VertexAppManager.Instance.TradePage.FixedOrderListDataSource.Filter = FilterFixed;
                // RefreshFilter re-runs FilterFixed with the new query. IsOrderListEmpty and
                // IsTradeListEmpty are not affected.
                VertexAppManager.Instance.TradePage.FixedOrderListDataSource.RefreshFilter();
            }
        }

        bool FilterPendingOrders(object obj)
        {
            // A null or empty query matches every pending order.
            if (string.IsNullOrEmpty(this.orderSearch))
            {
                return true;
            }
            else
            {
                // The cast assumes OrderListDataSource holds PendingOrder rows. The symbol name is
                // checked first, then the id text, both ignoring case in the current culture.
                var group = obj as PendingOrder;
                if ((group.SymbolName.IndexOf(this.orderSearch, StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    return true;
                }
                else if ((group.Id.ToString().IndexOf(this.orderSearch, StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Matches with invariant lower-casing, whereas the other two filters use current-culture,
        /// case-insensitive matching.
        /// </summary>
        bool FilterFixed(object obj)
        {
            if (string.IsNullOrEmpty(this.fixsearch))
            {
                return true;
            }
            else
            {
                FixedOrder order = obj as FixedOrder;
                // Example: the query "Gold" is lower-cased to "gold" and matches a symbol named
                // "XGOLD", because both sides are lower-cased with invariant rules before
                // Contains.
                if ((order.SymbolName.ToLowerInvariant().Contains(this.fixsearch.ToLowerInvariant())))
                {
                    return true;
                }
                else if ((order.Id.ToString().ToLowerInvariant().Contains(this.fixsearch.ToLowerInvariant())))
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Toggles the check state of all pending orders, based on IsAllOrdersSelected.
        /// </summary>
        void OrderSelectAllCommand()
        {
            // The flag records whether the last call checked or unchecked everything, so repeated
            // calls alternate.
            if (IsAllOrdersSelected == false)
            {
                if (PendingOrders != null)
                {
                    if (PendingOrders.Count > 0)
                    {
                        // The check is applied to every order, whatever its TransType.
                        // CancelSelected sorts the orders by type afterwards.
                        PendingOrders.ForEach(x => { x.isChecked = true; });
                    }
                }
            }
            else
            {
                PendingOrders.ForEach(x => { x.isChecked = false; });
            }
            IsAllOrdersSelected = !IsAllOrdersSelected;
        }

        /// <summary>
        /// Cancels checked orders in two requests: "LO" ids are sent as limits and "ST" ids as
        /// manages. Other types are counted but not sent.
        /// </summary>
        void CancelSelected()
        {
            try
            {
                // TicketIDsStr gathers LO order ids and ManagedAmounts gathers ST order ids, each
                // joined with commas in buffer order.
                var TicketIDsStr = "";
                var ManagedAmounts = "";

                // Counts every checked order of any type. It only picks the toast shown when no
                // request goes out.
                int selectCount = 0;

                foreach (var order in VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer)
                {
                    if (order.isChecked)
                    {
                        selectCount++;
                        if (order.TransType == "LO")
                        {
                            if (TicketIDsStr == "")
                            {
                                TicketIDsStr = order.Id.ToString();
                            }
                            else
                            {
                                TicketIDsStr = TicketIDsStr + "," + order.Id.ToString();
                            }
                        }
                        else if (order.TransType == "ST")
                        {
                            if (ManagedAmounts == "")
                            {
                                ManagedAmounts = order.Id.ToString();
                            }
                            else
                            {
                                ManagedAmounts = ManagedAmounts + "," + order.Id.ToString();
                            }
                        }
                    }
                }

                // When both LO and ST orders are checked, both requests go out in one call, one
                // after the other.
                if (TicketIDsStr != "")
                {
                    BusyIndicatorOrdersVisible = true;
                    // The sent LO ids are kept on the view model after the request.
                    SelectedOrderIDs = TicketIDsStr;
                    VertexAppManager.Instance.ClientService.CancelSelectedLimits(TicketIDsStr);
                    OrdersSelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                }

                if (ManagedAmounts != "")
                {
                    BusyIndicatorOrdersVisible = true;
                    // The sent ST ids are kept in SelectedManagedIDs, apart from the LO ids.
                    SelectedManagedIDs = ManagedAmounts;
                    VertexAppManager.Instance.ClientService.CancelSelectedManages(ManagedAmounts);
                    OrdersSelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                }

                var len1 = selectCount;
                var len2 = VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Count;

                // When nothing was sent, a non-zero count means only other types, such as market
                // or delivery orders, were checked.
                if (TicketIDsStr == "" && ManagedAmounts == "")
                {
                    // Example: with only one DL order checked, the count is 1 and both lists are
                    // empty, so the market or delivery message is shown.
                    if (len1 != 0)
                    {
                        BusyIndicatorOrdersVisible = false;
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("CancelErrorOnMarketDeliveryOrders"));
                        App.SaveInJournal(string.Format("You cannot cancel market orders Or delivery Orders for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                    else
                    {
                        BusyIndicatorOrdersVisible = false;
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSelectedOrders"));
                        App.SaveInJournal(string.Format("Cannot Cancel orders, No selected orders for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are passed to TrackError, not swallowed silently as in
                // CloseSelected.
                VertexAppManager.Instance.TrackError(ex);
            }
        }
        #endregion
        /// <summary>
        /// A mutable copy of a position's amount. CloseAllByHedge reduces it while pairing, so the
        /// positions themselves are never changed.
        /// </summary>
        private class HedgePosition
        {
            /// <summary>
            /// Starts as the position's amount and drops toward 0 as pairs are formed. At 0 the lot
            /// is skipped by the matching loop.
            /// </summary>
            public decimal Amount;
            /// <summary>
            /// The position's id as a string. It is appended once for every pair this lot joins.
            /// </summary>
            public string TicketID;
        }
    }
}
