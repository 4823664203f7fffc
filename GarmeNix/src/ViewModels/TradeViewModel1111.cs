/*
 * Backs the trade screen's three lists, which are open positions, pending orders and fixed orders.
 * It reads them straight from VertexAppManager.Instance.DataBuffer and turns user commands into
 * navigation or ClientService requests. The constructor builds the commands. Search commands store
 * a query and install a filter predicate on the matching TradePage data source. Detail commands
 * show an action sheet whose returned text is compared against the same labels to pick a branch,
 * and every such branch returns early when ClientService is null. Selection lives on each item's
 * isChecked flag, which the toggles write and the close and cancel methods read into comma-joined
 * lists that must stay aligned entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeNix.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GarmeNix.Views;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using OperationResult;
using Xamarin.Essentials;
using System.Security.Cryptography.X509Certificates;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ViewModels
{
    /// <summary>
    /// Exposes the shared position and order buffers to the view and holds only UI state of its
    /// own: selection flags, search texts, button texts and the last action-sheet answer. Requests
    /// go out through VertexAppManager.Instance.ClientService, and pages are pushed through either
    /// Application.Current.MainPage.Navigation or VertexAppManager.Instance.Navigation, depending
    /// on the branch.
    /// </summary>
    public class TradeViewModel1111 : BaseViewModel
    {
        /// <summary>
        /// Each holds one position's reference price as text, or "1" when the symbol has no
        /// ReferenceSymbol, and is appended to the matching RefAskPrices or RefBidPrices list. The
        /// first position of a bulk close writes the local lists directly and never sets these
        /// properties.
        /// </summary>
        public string TemprefAskPrices { get; private set; }
        public string TemprefBidPrices { get; private set; }

        /// <summary>
        /// Bound text for the positions select-all control. It starts as the localized "SelectAll"
        /// text, and CloseSelected sets it back to that value after sending or after the
        /// no-positions message. SelectAllCommand never changes it.
        /// </summary>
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
        /// Bound text for the orders select-all control. CancelSelected resets it to the localized
        /// "SelectAll" text after each cancel request it sends. OrderSelectAllCommand leaves it
        /// unchanged.
        /// </summary>
        public string OrdersSelectUnselectText {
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
        /// Has no setter or backing field, so every get reads PositionsBuffer from the shared
        /// DataBuffer again. SelectAllCommand and the close methods go to DataBuffer directly
        /// instead of through this property.
        /// </summary>
        public ObservableCollection<OpenPosition> Positions
        {
            get { return VertexAppManager.Instance.DataBuffer.PositionsBuffer; }

        }
        /// <summary>
        /// Starts as the fixed English "Close Selected", unlike the two select texts, which are
        /// looked up through LocalizationResourceManager. Nothing in this class changes it after
        /// construction.
        /// </summary>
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
        /// Read from DataBuffer on every access. The constructor's initial IsOrderListEmpty value
        /// and OrderSelectAllCommand go through this property, while CancelSelected walks
        /// PendingOrdersBuffer directly.
        /// </summary>
        public ObservableCollection<PendingOrder> PendingOrders
        {
            get { return VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer; }
        }

        /// <summary>
        /// Read from DataBuffer on every get. Fixed-order searches filter
        /// TradePage.FixedOrderListDataSource, not this collection.
        /// </summary>
        public ObservableCollection<FixedOrder> FixedOrders
        {
            get { return VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer; }
        }
        /// <summary>
        /// With no selected server, close-all stays enabled.
        /// </summary>
        public bool EnableCloseAll
        {
            // Apart from the null case, the result is true exactly when the server's
            // DisableCloseAll is false. The server is read again on every get, and no change
            // notification is raised from this class.
            get
            {
                if (VertexAppManager.Instance.SelectedServer == null)
                    return true;
                return !VertexAppManager.Instance.SelectedServer.DisableCloseAll;
            }
        }

        public Result<long, string> Res1 { get; private set; }

        /// <summary>
        /// Field initializers run once per instance, so both select texts take the language that is
        /// current at construction. They change only when a method assigns them again.
        /// </summary>
        string _selectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
        string _ordersSelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
        string _closeButtonText = "Close Selected";
        /// <summary>
        /// Holds the text of the last action-sheet choice. ShowFixedDetails, ShowOrderDetails and
        /// ShowDetails all share it, and each one compares it right after its own await.
        /// </summary>
        string Result;
        private long _selectedIndex;
        private bool _isOrderListEmpty;

        /// <summary>
        /// Set first by the constructor from PendingOrders.Count. After that, only
        /// ExecuteOrderSearch sets it, from the rows the filtered source shows. Fixed-order
        /// searches never touch it.
        /// </summary>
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
        /// The segment count follows the flag: three tabs with fixed orders, two without.
        /// </summary>
        public bool IsFixingEnabled 
        {
            get
            {
                return _isFixingEnabled;
            }
            set
            {
                SetProperty(ref _isFixingEnabled, value);
                // The count is reassigned on every set, even when SetProperty finds the flag
                // unchanged.
                if (value)
                    SegmantItemsCount = 3;
                else
                    SegmantItemsCount = 2;
            }
        }
        /// <summary>
        /// Remains 0 until IsFixingEnabled is first set. The constructor sets it, so a finished
        /// instance holds 2 or 3.
        /// </summary>
        private int _segmantItemsCount;

        /// <summary>
        /// Bound segment count with a public setter, so a binding can overwrite the value
        /// IsFixingEnabled chose until the flag is set again.
        /// </summary>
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
        /// Both start false, so the first select-all call on either list checks the items rather
        /// than unchecking them.
        /// </summary>
        bool _IsAllPosSelected = false;
        bool _IsAllOrdersSelected = false;
        private bool _isTradeListEmpty;

        /// <summary>
        /// Records the last SelectAllCommand toggle, not the real state of the items. Checking or
        /// unchecking single positions through SelectItemCommand, or the unchecking done by
        /// CloseSelected, leaves it as it was.
        /// </summary>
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
        /// Same toggle record for OrderSelectAllCommand. CancelSelected does not reset it after
        /// cancelling.
        /// </summary>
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
        /// Set once from Positions.Count in the constructor. After that, ExecuteTradeSearch sets it
        /// from the filtered DisplayItems count, so it describes what the list shows, not the
        /// buffer size.
        /// </summary>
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
        /// All assigned once in the constructor. The private setters keep the view from swapping
        /// them, and none of them has a CanExecute predicate.
        /// </summary>
        public ICommand TradeSearchCommand { private set; get; }
        public ICommand ShowFixedDetailsCommand { private set; get; }
        public ICommand OrderSearchCommand { private set; get; }
        public ICommand SelectAll { private set; get; }
        public ICommand CloseSelectedCommand { private set; get; }
        public ICommand ShowDetailsCommand { private set; get; }
        public ICommand ShowOrderDetailsCommand { private set; get; }
        public ICommand CancelSelectedCommand { private set; get; }
        public ICommand DoublePositionCommand { private set; get; }
        public ICommand InversePositionsCommand { private set; get; }
        public ICommand FixedSearchCommand { private set; get; }

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new Command. The handler works
        /// only on the position the binding passes as the parameter.
        /// </summary>
        public ICommand SelectItemCommand => new Command<OpenPosition>(SelectItemAsync);
        /// <summary>
        /// Also returns a new Command on every get, unlike SelectAll, which is built once in the
        /// constructor and then reused.
        /// </summary>
        public ICommand OrdersSelectAll 
        {
            get
            {
                return new Command(OrderSelectAllCommand);
            }
        }
        /// <summary>
        /// Builds every command, takes IsFixingEnabled from the selected server (which also fixes
        /// SegmantItemsCount), and sets the two empty-list flags from the current buffer counts.
        /// Commands and flags are ready once the constructor returns.
        /// </summary>
        public TradeViewModel1111() 
        {
            // Command takes an Action, so this async lambda runs fire-and-forget. The command
            // returns to the caller before the user answers the action sheet.
            ShowFixedDetailsCommand = new Command<FixedOrder>( async (FixedOrder order) => 
            {
                await ShowFixedDetails(order);
            });
            // Each search command passes its query string unchanged to its Execute method. That
            // method stores the query in a field before refreshing, because the filter predicates
            // read those fields, not the command parameter.
            TradeSearchCommand = new Command<string>((string query) =>
            {
                ExecuteTradeSearch(query);
            });

            OrderSearchCommand = new Command<string>((string query) => 
            {
                 ExecuteOrderSearch(query);
            } );

            FixedSearchCommand = new Command<string>((string query) =>
            {
                ExecuteFixedSearch(query);
            });

           // SelectedServer is read here with no null check, while EnableCloseAll treats a null
           // server as allowed.
           IsFixingEnabled = VertexAppManager.Instance.SelectedServer.isNewDelivery;
            
            // SelectAll, CloseSelectedCommand and CancelSelectedCommand take no parameter and act
            // on whatever items are checked when they run. The double and inverse commands take
            // the position from the command parameter.
            SelectAll = new Command(SelectAllCommand);
            DoublePositionCommand = new Command<OpenPosition>((OpenPosition position) => {
                DoublePosition(position);
            });
            InversePositionsCommand = new Command<OpenPosition>((OpenPosition position) => {
                InversePosition(position);
            });
            CloseSelectedCommand = new Command(CloseSelected);
            CancelSelectedCommand = new Command(CancelSelected);
            ShowDetailsCommand = new Command<OpenPosition>(async (OpenPosition pos1111)=> await ShowDetails(pos1111));
            ShowOrderDetailsCommand = new Command<PendingOrder>(async(PendingOrder order) => await ShowOrderDetails(order));
            // Set once from the buffers. Afterwards these flags change only when a search runs.
            IsOrderListEmpty = PendingOrders.Count == 0;
            IsTradeListEmpty = Positions.Count == 0;
        }
        /// <summary>
        /// Flips the check mark. A null position throws.
        /// </summary>
        public void SelectItemAsync(OpenPosition OpenPosition)
        {
                // Runs synchronously and awaits nothing. The flag it flips is the same isChecked
                // that CloseSelected reads when it builds its request.
                OpenPosition.isChecked = !OpenPosition.isChecked;
            
        }
        /// <summary>
        /// Only delivery symbols offer an action. Setting DeliveryFixedOrder and isFixing to true
        /// before the request marks the delivery as coming from a fixed order.
        /// </summary>
        async Task ShowFixedDetails (FixedOrder order)
        {
            // A fixed order whose OrderSymbol is not a delivery symbol gets no sheet, and the
            // command ends without any message.
            if (!order.OrderSymbol.IsDelivery)
                return;

            // The sheet offers only "Delivery" next to the cancel button. Both button texts are
            // fixed English rather than localized lookups, and the answer is matched against the
            // same literal.
            Result = await UserDialogs.Instance.ActionSheetAsync(order.SymbolName, "Cancel", null, null, "Delivery");
            if (Result == "Delivery")
            {
                // A null ClientService ends the method before DataBuffer is touched, so
                // DeliveryFixedOrder and isFixing keep their previous values.
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                VertexAppManager.Instance.DataBuffer.DeliveryFixedOrder = order;
                VertexAppManager.Instance.DataBuffer.isFixing = true;
                // The lookup uses order.Symbol, whereas the open-position delivery path in
                // ShowDetails passes pos.SymbolId. Nothing is awaited or checked after this call.
                VertexAppManager.Instance.ClientService.GetSymbolDeliveryItems(order.Symbol);
            }
        }
        /// <summary>
        /// Empty override of the base callback, so any callback routed to this view model does
        /// nothing here.
        /// </summary>
        public override void OnCallBack()
        {
        }
        /// <summary>
        /// The filter reads tradesearch, so the field must be set before RefreshFilter. The empty
        /// flag reflects the filtered rows, not the whole buffer.
        /// </summary>
        void ExecuteTradeSearch(String query)
        {
            tradesearch = query;
            // When TradePage has no list data source, the query is still stored, but no filter is
            // applied and IsTradeListEmpty keeps its previous value.
            if (VertexAppManager.Instance.TradePage.TradeListDataSource != null)
            {
                // The predicate is reassigned on every search. RefreshFilter then re-evaluates the
                // items, so the DisplayItems count read on the next line already reflects the new
                // query.
                VertexAppManager.Instance.TradePage.TradeListDataSource.Filter = new Predicate<Object>(FilterTrades);
                VertexAppManager.Instance.TradePage.TradeListDataSource.RefreshFilter();
                IsTradeListEmpty = VertexAppManager.Instance.TradePage.TradeListDataSource.DisplayItems.Count == 0;
            }
        }
        /// <summary>
        /// Current trade query read by FilterTrades on each evaluation. It is null until the first
        /// search, which FilterTrades treats the same as empty.
        /// </summary>
        string tradesearch;
        /// <summary>
        /// Matches the search text anywhere in the symbol name or ticket id, ignoring case. An
        /// empty search shows every row.
        /// </summary>
        bool FilterTrades(Object obj)
        {
            if (string.IsNullOrEmpty(tradesearch))
                return true;

            var order = obj as OpenPosition;

            // The id is matched as its text, so a query of "12" keeps ticket 4123 as well as
            // ticket 12. Because the comparison is OrdinalIgnoreCase, "eur" and "EUR" match the
            // same symbol names.
            if (order.SymbolName.IndexOf(tradesearch, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   order.Id.ToString().IndexOf(tradesearch, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }
        /// <summary>
        /// Shows the action sheet for a pending order and acts on the choice. Modify opens a page
        /// chosen by order type. Cancel sends a cancel request for limit or manage orders. Go To
        /// Market replaces a limit order with a market order through GoToMarketCall.
        /// </summary>
        async Task ShowOrderDetails(PendingOrder order)
        {
            string ModifyOrder = LocalizationResourceManager.Current.GetValue("ModifyOrder");
            string CancelOrder = LocalizationResourceManager.Current.GetValue("CancelOrder");
            // The only label here that is fixed English. The other three come from
            // LocalizationResourceManager. Each local string is both a sheet button and the key
            // compared below.
            string GoToMarket =  "Go To Market";
            string CancelText = LocalizationResourceManager.Current.GetValue("Cancel").ToString();

            // Only limit orders ("LO") offer Go To Market.
            if (order.TransType == "LO") 
            {
                // The two sheets differ only in the extra Go To Market option. The title, cancel
                // text and the cancel and modify options are the same.
                Result = await UserDialogs.Instance.ActionSheetAsync(order.OrderDesc, CancelText, null, null, CancelOrder, ModifyOrder, GoToMarket);
            } 
            else
            {
                Result = await UserDialogs.Instance.ActionSheetAsync(order.OrderDesc, CancelText, null, null, CancelOrder, ModifyOrder);
            }
            // The choice is matched against the same local strings that were passed to the sheet.
            // A label change therefore has to keep the sheet arguments and these comparisons in
            // step.
            if (Result.Equals(ModifyOrder))
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // "ST" orders open the manage-modify page and "LO" orders open ModifyOrderPage.
                // Any other type shows an error toast, and "DL" shows a second delivery toast.
                if (order.TransType == "ST")
                {
                    
                    // This push is not awaited, unlike the limit-order branch, so the method
                    // carries on before the page has been pushed.
                    Application.Current.MainPage.Navigation.PushAsync(new ModifyManagePage(order));
                }
                else if (order.TransType == "LO")
                {
                    // Both branches create a new ModifyOrderPage, so the stored page always
                    // reflects the order chosen last.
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
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("EditErrorOnMarketOrder"), true, false);
                    if (order.TransType == "DL")
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("EditErrorOnDeliveryOrder"), true, false);
                    }
                }

            }

            else if (Result.Equals(CancelOrder))
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // Only "LO" and "ST" orders send a cancel request. Any other type picked here ends
                // with no request and no toast.
                if (order.TransType == "LO")
                {

                    // The single id is sent as text. CancelSelected calls the same two methods
                    // with comma-joined ids for bulk cancels.
                    VertexAppManager.Instance.ClientService.CancelSelectedLimits(order.Id.ToString());
                }
                else if (order.TransType == "ST")
                {
                    VertexAppManager.Instance.ClientService.CancelSelectedManages(order.Id.ToString());
                }


            }

            else if (Result.Equals(GoToMarket))
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;

                // The limit order is cancelled first, and then an equivalent market order is
                // placed. The two requests are sent one after the other with no check in between.
                // If the market order fails validation, the cancel has already been sent.
                if (order.TransType == "LO")
                {
                    VertexAppManager.Instance.ClientService.CancelSelectedLimits(order.Id.ToString());

                    // A temporary carrier for GoToMarketCall. Only SymbolId, PosSymbol, Amount and
                    // BuySell are filled, and those are the only fields that method reads.
                    OpenPosition pos1 = new OpenPosition()
                    {
                        SymbolId = order.Symbol,
                        PosSymbol = order.OrderSymbol,
                        Amount = order.Amount,
                        BuySell = (int)order.BuySell
                    };

                    GoToMarketCall(pos1);
                }
            }
        }
        /// <summary>
        /// Places a market order for pos's symbol and amount. pos is built from a limit order, not
        /// from an open position. The amount must lie between the symbol's min and max per deal and
        /// be a whole multiple of the min. For example, with min 0.5, an amount of 1.5 passes and
        /// 1.2 does not.
        /// </summary>
        void GoToMarketCall(OpenPosition pos)
        {
            // IsLoading is cleared before each rejection toast. The success path leaves IsLoading
            // unchanged and sends the order without awaiting a result.
            if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
            {
                IsLoading = false;
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                return;
            }
            // Decimal.Remainder throws when MinAmountPerDeal is zero. Nothing catches that
            // exception here.
            if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
            {
                IsLoading = false;
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                return;
            }

            // For margin accounts the free margin is sent. For other accounts it is Balance +
            // Credit - NetProfit. For example, 1000 + 200 - 50 sends 1150.
            Decimal MarginLevel;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
            {
                MarginLevel = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            } else
            {
                MarginLevel = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
            }
            

            // BuySell 1 or 2 goes to the buy path. Every other value, including -1, places a sell.
            if (pos.BuySell == 1 || pos.BuySell == 2)
            {
                // Buy uses the symbol's AskWithSpread as the price, and sell uses BidWithSpread.
                // The second argument is 1 for buy and -1 for sell. The empty strings, 0 and -1
                // after the quote time are the same fixed values on both paths.
                VertexAppManager.Instance.ClientService.NewBuyOrder(pos.SymbolId, 1, pos.Amount, pos.PosSymbol.AskWithSpread
                    , MarginLevel, VertexAppManager.Instance.DataBuffer.LastTickTime, pos.PosSymbol.LastQuoteTime, "", "", "", 0, -1, "", "");

            }
            else
            {
                VertexAppManager.Instance.ClientService.newSellOrder(pos.SymbolId, -1, pos.Amount, pos.PosSymbol.BidWithSpread
                    , MarginLevel, VertexAppManager.Instance.DataBuffer.LastTickTime, pos.PosSymbol.LastQuoteTime, "", "", "", 0, -1, "", "");
            }
        }
        /// <summary>
        /// Builds the menu for an open position, waits for the choice, and routes it. The possible
        /// actions are the partial close page, hedge pairing, the manage page, delivery, bulk
        /// profitable or unprofitable closes, inverse, double, or close-all-by-hedge for the
        /// position's symbol.
        /// </summary>
        async Task ShowDetails(OpenPosition pos)
        {
            // The menu depends on three things. Delivery symbols add "Delivery". DisableCloseAll
            // removes the profitable and unprofitable close-all entries. Hidden symbols drop
            // Inverse and Double.
            String[] arr;
            // Eight arrays cover the combinations of IsDelivery, DisableCloseAll and IsVisible.
            // Every array keeps one order: close, close by hedge, close-all-by-hedge, the optional
            // bulk and inverse/double entries, manage, and Delivery last when present.
            if (pos.PosSymbol.IsDelivery)
            {
                if (VertexAppManager.Instance.SelectedServer.DisableCloseAll)
                {
                    if (pos.PosSymbol.IsVisible)
                    {
                        // For a symbol named X, the third label is GetValue("CloseAllByHedge") + "
                        // (X)". The last branch of the routing below rebuilds the same string to
                        // recognize it.
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")", LocalizationResourceManager.Current.GetValue("InversePosition"), LocalizationResourceManager.Current.GetValue("DoublePosition"), LocalizationResourceManager.Current.GetValue("ManagePosition"), LocalizationResourceManager.Current.GetValue("Delivery") };
                    } 
                    else
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")", LocalizationResourceManager.Current.GetValue("ManagePosition"), LocalizationResourceManager.Current.GetValue("Delivery") };
                    }
                }
                else
                {
                    if (pos.PosSymbol.IsVisible)
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge")+ " (" + pos.PosSymbol.Name + ")", LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"), LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"), LocalizationResourceManager.Current.GetValue("InversePosition"), LocalizationResourceManager.Current.GetValue("DoublePosition"),
                        LocalizationResourceManager.Current.GetValue("ManagePosition"), LocalizationResourceManager.Current.GetValue("Delivery") };
                    }
                    else
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")", LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"), LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"),
                        LocalizationResourceManager.Current.GetValue("ManagePosition"), LocalizationResourceManager.Current.GetValue("Delivery") };
                    }
                    
                }
            }
            else
            {
                if (VertexAppManager.Instance.SelectedServer.DisableCloseAll)
                {
                    if (pos.PosSymbol.IsVisible)
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                        LocalizationResourceManager.Current.GetValue("InversePosition"), LocalizationResourceManager.Current.GetValue("DoublePosition"), LocalizationResourceManager.Current.GetValue("ManagePosition") };
                    } 
                    else
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                        LocalizationResourceManager.Current.GetValue("ManagePosition") };
                    }
                }
                else
                {
                    if (pos.PosSymbol.IsVisible)
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                        LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"), LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"), LocalizationResourceManager.Current.GetValue("InversePosition"), LocalizationResourceManager.Current.GetValue("DoublePosition"),
                        LocalizationResourceManager.Current.GetValue("ManagePosition") };
                    } 
                    else
                    {
                        arr = new string[] { LocalizationResourceManager.Current.GetValue("ClosePosition"), LocalizationResourceManager.Current.GetValue("CloseByHedge"), LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")",
                        LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions"), LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions"),
                        LocalizationResourceManager.Current.GetValue("ManagePosition") };
                    }
                    
                }  
            }

            // Each branch below compares the answer against a fresh GetValue lookup. If two menu
            // entries had the same localized text, the choice would go to whichever branch is
            // tested first.
            Result = await UserDialogs.Instance.ActionSheetAsync(pos.PosDesc, LocalizationResourceManager.Current.GetValue("Cancel"), null, null, arr);
            if (LocalizationResourceManager.Current.GetValue("ClosePosition") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;

                // PartialClosePage is reused across calls. Its view model position and data are
                // refreshed before it is pushed again.
                if (VertexAppManager.Instance.PartialClosePage == null)
                {
                    VertexAppManager.Instance.PartialClosePage = new PartialClosePage(pos);
                    VertexAppManager.Instance.PartialClosePage.FillData(pos);
                    await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.PartialClosePage);

                } 
                else
                {
                    VertexAppManager.Instance.PartialClosePage.PartialCloseViewModel.Position = pos;
                    VertexAppManager.Instance.PartialClosePage.FillData(pos);
                    await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.PartialClosePage);
                }

            }

            else if (LocalizationResourceManager.Current.GetValue("CloseByHedge") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;

                // findPairs is used only to count positions on the same symbol with a different
                // BuySell. The actual choice of a pair happens on CloseByHedgePage.
                var findPairs = new List<ActionSheetOption>();
                // ForEach comes from Xamarin.Forms.Internals and runs over every buffered
                // position. The tapped position itself never matches, because its BuySell equals
                // its own.
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(HPos =>
                {
                    if (HPos.SymbolId == pos.SymbolId && HPos.BuySell != pos.BuySell)
                        findPairs.Add(new ActionSheetOption(HPos.ToString(), null));

                });
                // Frozen positions count as possible pairs here, unlike in CloseAllByHedge, which
                // leaves them out.
                if (findPairs.Count != 0)
                {
                    await VertexAppManager.Instance.Navigation.PushAsync(new CloseByHedgePage(pos));
                    
                }
                else
                {
                    // The toast is fixed English. The journal line records the user name and
                    // account id taken from LoginViewModel.UserInfo, the same pattern used by the
                    // other rejection paths in this class.
                    App.ToastMSG("No pairs found", true, false);
                    App.SaveInJournal($"Cannot Hedge positions, No Pairs found for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
            }
            else if (LocalizationResourceManager.Current.GetValue("ManagePosition") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;

                // The remaining unmanaged amount is the position amount minus the sum of its
                // manage orders. For example, 10 minus manage orders of 4 and 6 leaves 0, so the
                // manage page is not opened.
                decimal managedAmount = 0m;
                decimal inventory = 0.000m;
                pos.ManageOrders.ForEach(x => managedAmount += x.Amount);
                inventory = pos.Amount - managedAmount;

                // The decimal is compared as a double parsed from its invariant text. With a
                // culture that uses a comma as the decimal separator, ToString with no culture
                // gives "0,000" for zero, and the invariant parse then throws.
                if (Double.Parse(inventory.ToString(), System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    App.ToastMSG("All amount are managed", true, false);
                    App.SaveInJournal($"All amount are managed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                }
                else if (pos.IsFreezed)
                {
                    // The fully-managed check runs first, so a frozen position with nothing left
                    // to manage shows only the "All amount are managed" toast.
                    App.ToastMSG("Position is freezed", true, false);
                    App.SaveInJournal($"Cannot Close position; position is freezed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
                else
                {
                    await VertexAppManager.Instance.Navigation.PushAsync(new ManagePage(pos));
                }
            }
             
            else if (LocalizationResourceManager.Current.GetValue("Delivery") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // On servers with new delivery, the delivery items are requested and isFixing is
                // set to false, so the reply is for an open position rather than a fixed order.
                if (VertexAppManager.Instance.SelectedServer.isNewDelivery)
                {
                    VertexAppManager.Instance.DataBuffer.isFixing = false;
                    VertexAppManager.Instance.DataBuffer.DeliveryOrder = pos;
                    VertexAppManager.Instance.ClientService.GetSymbolDeliveryItems(pos.SymbolId);
                }
                else
                    await VertexAppManager.Instance.Navigation.PushAsync(new CartPage(pos), false);

            }
              
            else if (LocalizationResourceManager.Current.GetValue("CloseAllProfitablePositions") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // Closes every profitable position in the buffer, not only the tapped one or its
                // symbol.
                CloseProfitSelected();
            }
               
            else if (LocalizationResourceManager.Current.GetValue("CloseAllUnprofitablePositions") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // Likewise closes every losing position across all symbols, whichever position
                // opened the menu.
                CloseUnProfitSelected();
            }
             
            else if (LocalizationResourceManager.Current.GetValue("InversePosition") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                // InversePosition and DoublePosition do their own amount checks and show their own
                // toasts. Only InversePosition also rejects frozen or buy-only cases.
                InversePosition(pos);
            }

            else if (LocalizationResourceManager.Current.GetValue("DoublePosition") == Result)
            {
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                DoublePosition(pos);
            }

            else if (LocalizationResourceManager.Current.GetValue("CloseAllByHedge") + " (" + pos.PosSymbol.Name + ")" == Result)
            {
                // The branch condition rebuilt the label with pos.PosSymbol.Name, so it matches
                // only the entry made for this position's own symbol.
                if (VertexAppManager.Instance.ClientService == null)
                    return;
                CloseAllByHedge(pos);
            }
        }
        /// <summary>
        /// Work copy of one position's amount and ticket. CloseAllByHedge subtracts matched amounts
        /// from these copies, and the OpenPosition objects keep their own Amount untouched.
        /// </summary>
        class HedgePosition
        {
            public decimal Amount;
            public string TicketID;
        }
        /// <summary>
        /// Pairs unfrozen buy and sell positions of pos's symbol against each other for a single
        /// close-by-hedge request. BuyTickets and SellTickets list each side of every pair, and
        /// Lots holds the amount matched for that pair, in the same order.
        /// </summary>
        void CloseAllByHedge(OpenPosition pos)
        {
            string Lots = "";
            string BuyTickets = "";
            string SellTickets = "";
            List<HedgePosition> BuyLots = new List<HedgePosition>();
            List<HedgePosition> SellLots = new List<HedgePosition>();


            // Any BuySell other than 1 is counted as a sell here.
            VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(position =>
            {
                // Only unfrozen positions on the tapped position's symbol are collected, so frozen
                // amounts are neither matched nor sent.
                if (pos.SymbolId == position.SymbolId && position.IsFreezed == false)
                {
                    if (Lots == "")
                    {
                        Lots = position.Amount.ToString();
                    } 
                    else
                    {
                        Lots = Lots + "," + position.FormattedAmount;
                    }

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

                        var hd = new HedgePosition()
                        {
                            Amount = position.Amount,
                            TicketID = position.Id.ToString(),
                        };

                        BuyLots.Add(hd);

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

                        var hd = new HedgePosition()
                        {
                            Amount = position.Amount,
                            TicketID = position.Id.ToString(),
                        };

                        SellLots.Add(hd);
                    }

                }
            });

            // Sorting both lists ascending by amount lets the reverse loops below visit the
            // largest lots first. List.Sort is not stable, so positions with equal amounts may
            // come in either order.
            BuyLots.Sort(
                (HedgePosition x, HedgePosition y) => {
                    return x.Amount.CompareTo(y.Amount);
                }
            );
            SellLots.Sort(
                (HedgePosition x, HedgePosition y) => {
                    return x.Amount.CompareTo(y.Amount);
                }
            );

            // The strings built in the first pass are discarded. Only BuyLots and SellLots carry
            // over, and the lists are rebuilt from the pairing below.
            SellTickets = "";
            BuyTickets = "";
            Lots = "";

            // Both lists are sorted ascending and walked from the end, so the largest buys meet
            // the largest sells first. Each pair matches the smaller remaining amount and
            // subtracts it from both sides. A side that reaches zero is skipped from then on. For
            // example, buys 5 and 2 against sells 3 and 3: buy 5 takes sell 3, leaving 2, then
            // takes the other sell for 2, leaving that sell at 1. Buy 2 then takes the remaining
            // 1. The result is BuyTickets "b5,b5,b2", SellTickets "s3,s3',s3'" and Lots "3,2,1".
            for (int i = BuyLots.Count - 1; i >= 0; i--)
            {
                for (int j = SellLots.Count - 1; j >= 0; j--)
                {
                    // Pairs in which either side is already used up are skipped, so the inner loop
                    // can run to its end without a break.
                    if (BuyLots[i].Amount > 0.0M && SellLots[j].Amount > 0.0M)
                    {
                        
                        if (BuyTickets == "")
                        {
                            // A ticket is appended once for each pair it takes part in, so one
                            // large position can appear several times in BuyTickets or
                            // SellTickets.
                            BuyTickets = BuyLots[i].TicketID;
                        }
                        else
                        {
                            BuyTickets = BuyTickets + "," + BuyLots[i].TicketID;
                        }

                        if (SellTickets == "")
                        {
                            SellTickets = SellLots[j].TicketID;
                        }
                        else
                        {
                            SellTickets = SellTickets + "," + SellLots[j].TicketID;
                        }

                        // When the amounts are equal, the sell side is zeroed and the buy side
                        // drops to 0.
                        if (BuyLots[i].Amount >= SellLots[j].Amount)
                        {
                            BuyLots[i].Amount -= SellLots[j].Amount;
                            if (Lots == "")
                            {
                                // The recorded lot is the sell amount read before that amount is
                                // zeroed, which is also exactly what was just taken from the buy
                                // side.
                                Lots = SellLots[j].Amount.ToString();
                            }
                            else
                            {
                                Lots = Lots + "," + SellLots[j].Amount.ToString();
                            }
                            SellLots[j].Amount = 0.0M;
                        }
                        else
                        {
                            SellLots[j].Amount -= BuyLots[i].Amount;
                            if (Lots == "")
                            {
                                // In this case the buy amount is recorded before it is zeroed, and
                                // the sell side keeps the difference.
                                Lots = BuyLots[i].Amount.ToString();
                            }
                            else
                            {
                                Lots = Lots + "," + BuyLots[i].Amount.ToString();
                            }
                            BuyLots[i].Amount = 0.0M;
                        }

                        
                    }
                }
            }
            // An empty ticket list means one side had no open amount, so there is nothing to hedge
            // against.
            if (BuyTickets == "")
            {
                App.ToastMSG("No pairs found", true, false);
                App.SaveInJournal($"Cannot Hedge positions, No Pairs found for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }

            if (SellTickets == "")
            {
                App.ToastMSG("No pairs found", true, false);
                App.SaveInJournal($"Cannot Hedge positions, No Pairs found for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }

            // A missing reference symbol sends 1 for both of its prices, as the bulk close methods do.
            VertexAppManager.Instance.ClientService.CloseByHedge(BuyTickets, SellTickets, Lots, pos.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1, pos.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);



        }
        /// <summary>
        /// Closes the whole position after recording its id in InversePositions. The id is recorded
        /// before the close is sent. No opposite order is placed here.
        /// </summary>
        void InversePosition(OpenPosition pos)
        {
            // Checked first because the inversion ends up on the sell side.
            if (pos.PosSymbol.BuyOnly)
            {
                // Toasts in this method are fixed English, while GoToMarketCall shows the
                // localized "InvalidAmount" text for the same amount failures.
                App.ToastMSG("Buy Only", true, false);
                App.SaveInJournal($"Cannot place sell position, Symbol is on buy only for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                IsLoading = false;
                return;
            }
            if (pos.IsFreezed)
            {
                App.ToastMSG("Position is Freezed", true, false);
                App.SaveInJournal($"Cannot Close position; position is freezed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                IsLoading = false;
                return;
            }
            // Same max, min and step rules as DoublePosition and GoToMarketCall. For example, with
            // MinAmountPerDeal 0.5 and MaxAmountPerDeal 10, an amount of 2.5 passes, while 2.2 and
            // 12 are rejected.
            if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
            {
                App.ToastMSG("Invalid Amount", true, false);
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                IsLoading = false;
                return;
            }
            if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
            {
                App.ToastMSG("Invalid Amount", true, false);
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                IsLoading = false;
                return;
            }
            VertexAppManager.Instance.DataBuffer.InversePositions.Add(pos.Id);
            VertexAppManager.Instance.ClientService.CloseOrder(VertexAppManager.Instance.DataBuffer.SelectedAccount, pos.Amount.ToString(), pos.Id, "");
            // HideLoading runs only on the success path. The rejection paths above clear IsLoading
            // instead.
            UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Opens a new market order on the same side and for the same amount as pos, tagged with
        /// "Double of position #id", after the same min, max and step checks as GoToMarketCall.
        /// There is no freeze check here. For example, a buy of 2 lots sends a further buy of 2 at
        /// the current AskWithSpread.
        /// </summary>
        void DoublePosition(OpenPosition pos)
        {
            if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
            {
                IsLoading = false;
                App.ToastMSG("Invalid Amount", true, false);
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
            {
                IsLoading = false;
                App.ToastMSG("Invalid Amount", true, false);
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }

            // Same margin figure as in GoToMarketCall: free margin for margin accounts, otherwise
            // Balance + Credit - NetProfit.
            Decimal MarginLevel;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
            {
                MarginLevel = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            } else
            {
                MarginLevel = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
            }
                

            // Only BuySell 1 or -1 places an order. Any other value sends nothing and shows no
            // message.
            if (pos.BuySell == 1)
            {
                // The tag text goes into the string slot that GoToMarketCall leaves empty. Every
                // other trailing argument matches that method's call.
                VertexAppManager.Instance.ClientService.NewBuyOrder(pos.SymbolId, 1, pos.Amount, pos.PosSymbol.AskWithSpread
                 , MarginLevel, VertexAppManager.Instance.DataBuffer.LastTickTime, pos.PosSymbol.LastQuoteTime, "", $"Double of position #{pos.Id}", "", 0, -1, "", "");
            }
            if (pos.BuySell == -1)
            {
                VertexAppManager.Instance.ClientService.newSellOrder(pos.SymbolId, -1, pos.Amount, pos.PosSymbol.BidWithSpread
                    , MarginLevel, VertexAppManager.Instance.DataBuffer.LastTickTime, pos.PosSymbol.LastQuoteTime, "", $"Double of position #{pos.Id}", "", 0, -1, "", "");
            }
        }
        /// <summary>
        /// Toggles between checking and unchecking every position. The flag flips even when the
        /// list is empty.
        /// </summary>
        void SelectAllCommand()
        {
            if (IsAllPosSelected == false)
            {
                // The count check guards only the checking path. Unchecking on an empty buffer
                // just runs ForEach over nothing.
                if (VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count > 0)
                {
                    VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(x => { x.isChecked = true; });
                }
            }
            else
            {
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(x => { x.isChecked = false; });
            }
            IsAllPosSelected = !IsAllPosSelected;
        }

        /// <summary>
        /// Closes every checked, unfrozen position in one request. First it checks that the total
        /// checked amount per symbol is within that symbol's MaxAmountPerDeal, then each position
        /// on its own against the min, max and step limits. Both checks must pass before a ticket
        /// goes into the request.
        /// </summary>
        void CloseSelected()
        {
            // An exception anywhere in the body ends the method through the empty catch below,
            // with no toast or journal entry.
            try
            {
                string TicketIds = "";
                string Lots = "";
                string Symbols = "";
                string Prices = "";
                string RefAskPrices = "";
                string RefBidPrices = "";
                string LastQuoteTime = "";
                // Set when a checked position fails a per-position check. It is used only to
                // decide which message, if any, shows when nothing was sent.
                bool withinrange = false;

                // Groups checked, unfrozen positions by symbol and sums their amounts. For
                // example, two checked positions of 3 and 4 on a symbol with MaxAmountPerDeal 5
                // give a total of 7, so the whole symbol is rejected even though each position
                // alone would pass.
                var closesBySymbol =

                       VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(pos =>
                       pos.isChecked && !pos.IsFreezed).GroupBy(t => t.PosSymbol)
                           .Select(t => new
                           {
                               Symbol = t.Key,
                               Amount = t.Sum(ta => ta.Amount),
                               positions = t.ToList()
                           })
                           .ToList();
                var ps = false;
                if (closesBySymbol.Count == 0)
                {
                    App.ToastMSG("No Selected Trades", true, false);
                    return;
                }

                for (int i = 0; i < closesBySymbol.Count; i++)
                {
                    var item = closesBySymbol[i];
                    if (item.Amount > item.Symbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG("Invalid Amount " + item.Symbol.Name, true, false);
                        App.SaveInJournal($"Cannot place order, invalid Amount {item.Symbol.Name} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        // Unchecking the positions of an over-limit symbol is what keeps them out
                        // of the request, because the second loop only reads isChecked.
                        item.positions.ForEach(pos =>
                        {
                            pos.isChecked = false;
                        });
                    }
                    else
                        ps = true;
                }

                // ps is true when at least one symbol passed the total check. If none passed, no
                // request is sent and the select text is reset.
                if (!ps)
                {
                    SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll"); return;
                }
                    


                // Like the grouping above, this loop leaves out frozen positions.
                foreach (OpenPosition pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    if (pos.isChecked && !pos.IsFreezed)
                    {
                        // A failing position is unchecked, so a later CloseSelected call skips it
                        // unless it is checked again.
                        if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
                        {
                            App.ToastMSG("Invalid Amount", true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            withinrange = true;
                            pos.isChecked = false;
                        }
                        else if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
                        {
                            App.ToastMSG("Invalid Amount", true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            withinrange = true;
                            pos.isChecked = false;
                        }
                        else if (TicketIds == "")
                        {
                            // The first accepted position starts each list without a leading
                            // comma, and later ones append ",value". Entry k of every list
                            // therefore belongs to the same position.
                            TicketIds = pos.Id.ToString();
                            Lots = pos.Amount.ToString();
                            Symbols = pos.SymbolId.ToString();
                            Prices = pos.CurrentPrice.ToString();

                            // A symbol without a reference symbol sends "1" as both reference
                            // prices. This keeps a value in that slot so the lists stay aligned.
                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                RefAskPrices = "1";
                                RefBidPrices = "1";
                            }
                            else
                            {
                                RefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString();
                                RefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString();
                            }
                            LastQuoteTime = pos.PosSymbol.LastQuoteTime;

                        }
                        else
                        {
                            TicketIds = TicketIds + "," + pos.Id.ToString();
                            Lots = Lots + "," + pos.Amount.ToString();
                            Symbols = Symbols + "," + pos.SymbolId.ToString();
                            Prices = Prices + "," + pos.CurrentPrice.ToString();


                            // TemprefAskPrices and TemprefBidPrices are public properties that are
                            // only written here and in the two methods below. They hold the last
                            // appended reference prices.
                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                TemprefAskPrices = "1";
                                TemprefBidPrices = "1";
                            }
                            else
                            {
                                TemprefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString();
                                TemprefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString();
                            }

                            RefAskPrices = RefAskPrices + "," + TemprefAskPrices;
                            RefBidPrices = RefBidPrices + "," + TemprefBidPrices;
                            LastQuoteTime = LastQuoteTime + "," + pos.PosSymbol.LastQuoteTime;

                        }
                    }
                }
                if (TicketIds != "")
                {
                    // The argument order differs from the build order. RefAskPrices comes before
                    // Lots, and RefBidPrices is last, after an empty string. All three bulk close
                    // methods use this same call.
                    VertexAppManager.Instance.ClientService.CloseSelectedOrders(TicketIds, Symbols, Prices, RefAskPrices, Lots, LastQuoteTime, "", RefBidPrices);
                }
                else
                {
                    // withinrange is set when at least one checked position failed an amount
                    // check. In that case the "Invalid Amount" toast already explains the outcome,
                    // so the "No Selected positions" message is skipped.
                    if (withinrange)
                    {
                        return;
                    }
                    App.ToastMSG("No Selected positions", true, false);
                    App.SaveInJournal($"Cannot Close positions, no selected positions for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
                // Reached after a send or after the "No Selected positions" message, but not after
                // the withinrange return. Positions that were sent keep isChecked set, and only
                // the text is reset.
                SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Closes every profitable position in one request, whether or not it is checked. Unlike
        /// CloseSelected, it leaves isChecked untouched and rejects over-limit symbols by skipping
        /// them.
        /// </summary>
        void CloseProfitSelected()
        {
            try
            {
                string TicketIds = "";
                string Lots = "";
                string Symbols = "";
                string Prices = "";
                string RefAskPrices = "";
                string RefBidPrices = "";
                string LastQuoteTime = "";
                bool withinrange = false;

                // Profitable, unfrozen positions are grouped by symbol object. The loop below
                // looks each group up by symbol name.
                var closesBySymbol =

                        VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(pos =>
                        pos.ProfitLoss > decimal.Zero && !pos.IsFreezed).GroupBy(t => t.PosSymbol)
                            .Select(t => new
                            {
                                Symbol = t.Key,
                                Amount = t.Sum(ta => ta.Amount),
                                positions = t.ToList()
                            })
                            .ToList();

                // This loop only reports. Unlike in CloseSelected, it neither unchecks nor stops
                // the method, and when there are no groups at all the method falls through to the
                // "No Selected positions" message.
                for (int i = 0; i < closesBySymbol.Count; i++)
                {
                    var item = closesBySymbol[i];
                    if (item.Amount > item.Symbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG("Invalid Amount " + item.Symbol.Name, true, false);
                        App.SaveInJournal($"Cannot place order, invalid Amount {item.Symbol.Name} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    }
                }

                foreach (OpenPosition pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    // Frozen positions are left out here, as in the grouping above.
                    if (pos.ProfitLoss > 0 && !pos.IsFreezed)
                    {
                        var result = closesBySymbol.FirstOrDefault(a => a.Symbol.Name == pos.PosSymbol.Name);
                        // A null result means the symbol has no unfrozen profitable position. A
                        // total above MaxAmountPerDeal means the symbol was already reported in
                        // the loop above. Either way the position is left out.
                        if (result == null || result.Amount > pos.PosSymbol.MaxAmountPerDeal)
                        {
                            continue;
                        }

                        // A position can fail here even when its group total passed. For example,
                        // with MinAmountPerDeal 0.5, a position of 0.3 in a group of 0.3 and 2 is
                        // below the minimum and is left out, while the 2 is still sent.
                        if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
                        {
                            App.ToastMSG("Invalid Amount", true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            withinrange = true;

                        }
                        else if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
                        {
                            App.ToastMSG("Invalid Amount", true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            withinrange = true;

                        }
                        else if (TicketIds == "")
                        {
                            TicketIds = pos.Id.ToString();
                            Lots = pos.Amount.ToString();
                            Symbols = pos.SymbolId.ToString();
                            Prices = pos.CurrentPrice.ToString();

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                RefAskPrices = "1";
                                RefBidPrices = "1";
                            }
                            else
                            {
                                RefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString();
                                RefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString();

                            }
                            LastQuoteTime = pos.PosSymbol.LastQuoteTime;

                        }
                        else
                        {
                            TicketIds = TicketIds + "," + pos.Id.ToString();
                            Lots = Lots + "," + pos.Amount.ToString();
                            Symbols = Symbols + "," + pos.SymbolId.ToString();
                            Prices = Prices + "," + pos.CurrentPrice.ToString();

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                TemprefAskPrices = "1";
                                TemprefBidPrices = "1";
                            }
                            else
                            {
                                TemprefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString();
                                TemprefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString();
                            }

                            RefAskPrices = RefAskPrices + "," + TemprefAskPrices;
                            RefBidPrices = RefBidPrices + "," + TemprefBidPrices;
                            LastQuoteTime = LastQuoteTime + "," + pos.PosSymbol.LastQuoteTime;
                        }
                    }
                }
                // Sends the same request shape as CloseSelected. Because isChecked is never read
                // or written here, the on-screen selection stays as it was.
                if (TicketIds != "")
                {
                    VertexAppManager.Instance.ClientService.CloseSelectedOrders(TicketIds, Symbols, Prices, RefAskPrices, Lots, LastQuoteTime, "", RefBidPrices);
                }
                else
                {
                    if (withinrange)
                    {
                        return;
                    }
                    App.ToastMSG("No Selected positions", true, false);
                    App.SaveInJournal($"Cannot Close positions, no selected positions for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Mirror of CloseProfitSelected for positions with ProfitLoss below zero. A position at
        /// exactly zero is picked by neither method.
        /// </summary>
        void CloseUnProfitSelected()
        {
            try
            {
                string TicketIds = "";
                string Lots = "";
                string Symbols = "";
                string Prices = "";
                string RefAskPrices = "";
                string RefBidPrices = "";
                string LastQuoteTime = "";
                bool withinrange = false;

                // Same grouping as CloseProfitSelected with the sign reversed. The remaining steps
                // follow that method step for step.
                var closesBySymbol =

                        VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(pos =>
                        pos.ProfitLoss < decimal.Zero && !pos.IsFreezed).GroupBy(t => t.PosSymbol)
                            .Select(t => new
                            {
                                Symbol = t.Key,
                                Amount = t.Sum(ta => ta.Amount),
                                positions = t.ToList()
                            })
                            .ToList();

                for (int i = 0; i < closesBySymbol.Count; i++)
                {
                    var item = closesBySymbol[i];
                    if (item.Amount > item.Symbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG("Invalid Amount " + item.Symbol.Name, true, false);
                        App.SaveInJournal($"Cannot place order, invalid Amount {item.Symbol.Name} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    }
                }

                foreach (OpenPosition pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    if (pos.ProfitLoss < 0 && !pos.IsFreezed)
                    {
                        // Groups are found by symbol name, while the grouping used the symbol
                        // object as its key.
                        var result = closesBySymbol.FirstOrDefault(a => a.Symbol.Name == pos.PosSymbol.Name);
                        if (result == null || result.Amount > pos.PosSymbol.MaxAmountPerDeal)
                        {
                            continue;
                        }
                        if (pos.Amount > pos.PosSymbol.MaxAmountPerDeal || pos.Amount < pos.PosSymbol.MinAmountPerDeal)
                        {
                            App.ToastMSG("Invalid Amount", true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            withinrange = true;

                        }
                        else if (Decimal.Remainder(pos.Amount, pos.PosSymbol.MinAmountPerDeal) != 0)
                        {
                            App.ToastMSG("Invalid Amount", true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            withinrange = true;

                        }
                        else if (TicketIds == "")
                        {
                            TicketIds = pos.Id.ToString();
                            Lots = pos.Amount.ToString();
                            Symbols = pos.SymbolId.ToString();
                            Prices = pos.CurrentPrice.ToString();

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                RefAskPrices = "1";
                                RefBidPrices = "1";
                            }
                            else
                            {
                                RefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString();
                                RefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString();

                            }
                            LastQuoteTime = pos.PosSymbol.LastQuoteTime;

                        }
                        else
                        {
                            TicketIds = TicketIds + "," + pos.Id.ToString();
                            Lots = Lots + "," + pos.Amount.ToString();
                            Symbols = Symbols + "," + pos.SymbolId.ToString();
                            Prices = Prices + "," + pos.CurrentPrice.ToString();

                            if (pos.PosSymbol.ReferenceSymbol == null)
                            {
                                TemprefAskPrices = "1";
                                TemprefBidPrices = "1";
                            }
                            else
                            {
                                TemprefAskPrices = pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString();
                                TemprefBidPrices = pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString();
                            }
                            RefAskPrices = RefAskPrices + "," + TemprefAskPrices;
                            RefBidPrices = RefBidPrices + "," + TemprefBidPrices;
                            LastQuoteTime = LastQuoteTime + "," + pos.PosSymbol.LastQuoteTime;
                        }
                    }
                }
                if (TicketIds != "")
                {
                    VertexAppManager.Instance.ClientService.CloseSelectedOrders(TicketIds, Symbols, Prices, RefAskPrices, Lots, LastQuoteTime, "", RefBidPrices);
                }
                else
                {
                    if (withinrange)
                    {
                        return;
                    }
                    App.ToastMSG("No Selected positions", true, false);
                    App.SaveInJournal($"Cannot Close positions, no selected positions for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Checks profitable, unfrozen positions and sends them through CloseSelected. Previously
        /// checked positions stay checked and are closed with them.
        /// </summary>
        void CloseProfitablePositions() 
        {
            try 
            {
                foreach (OpenPosition pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    if (pos.ProfitLoss > 0 && !pos.IsFreezed) 
                    {
                        pos.isChecked = true; 
                    }
                }

                // CloseSelected catches its own exceptions, so TrackError here sees only failures
                // from the checking loop above.
                CloseSelected();
            }
            catch(Exception e) 
            {
                VertexAppManager.Instance.TrackError(e);
            }

        }
        /// <summary>
        /// Unlike the profitable variant, this one also checks frozen positions. CloseSelected
        /// leaves frozen positions out of the request.
        /// </summary>
        void CloseUnProfitablePositions() 
        {
            try
            {
                foreach (OpenPosition pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
                {
                    if (pos.ProfitLoss < 0) 
                        {
                            pos.isChecked = true;  
                        }
                }
                // CloseSelected then applies its symbol-total and per-position checks to every
                // position checked here, including any that were checked beforehand.
                CloseSelected();
            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }

        }

        /// <summary>
        /// Same steps as ExecuteTradeSearch, applied to the pending-order source. It stores the
        /// query, installs FilterPendingOrders, refreshes, and then sets IsOrderListEmpty from the
        /// displayed rows. Without an OrderListDataSource, only the query is stored.
        /// </summary>
        void ExecuteOrderSearch(String query)
        {
            orderSearch = query;
            if (VertexAppManager.Instance.TradePage.OrderListDataSource != null)
            {
                VertexAppManager.Instance.TradePage.OrderListDataSource.Filter = new Predicate<Object>(FilterPendingOrders);
                VertexAppManager.Instance.TradePage.OrderListDataSource.RefreshFilter();
                IsOrderListEmpty = VertexAppManager.Instance.TradePage.OrderListDataSource.DisplayItems.Count == 0;
            }
            

        }
        /// <summary>
        /// Unlike the trade and order searches, this one does not update an empty-list flag.
        /// </summary>
        void ExecuteFixedSearch(string query) 
        {
            // The query is stored before RefreshFilter so that FilterFixed reads the new text.
            fixsearch = query;
            if (VertexAppManager.Instance.TradePage.FixedOrderListDataSource != null)
            {
                VertexAppManager.Instance.TradePage.FixedOrderListDataSource.Filter = new Predicate<Object>(FilterFixed);
                VertexAppManager.Instance.TradePage.FixedOrderListDataSource.RefreshFilter();
            }
        }
        /// <summary>
        /// Query texts read by FilterPendingOrders and FilterFixed. Both are null until their first
        /// search, which the filters treat as empty.
        /// </summary>
        string orderSearch;
        string fixsearch;

        /// <summary>
        /// Keeps an order when the query appears, ignoring case, in its symbol name or in its id
        /// text. A null or empty query keeps every row.
        /// </summary>
        bool FilterPendingOrders(Object obj)
        {
            if (string.IsNullOrEmpty(orderSearch))
                return true;

            var order = obj as PendingOrder;

            if (order.SymbolName.IndexOf(orderSearch, StringComparison.OrdinalIgnoreCase) >= 0 || 
                order.Id.ToString().IndexOf(orderSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Same rule as the other filters, using lower-invariant Contains instead of
        /// OrdinalIgnoreCase.
        /// </summary>
        bool FilterFixed(Object obj)
        {
            if (string.IsNullOrEmpty(fixsearch))
                return true;

            var order = obj as FixedOrder;
            // The query is lowered again for each item and each comparison. For example, "ab"
            // keeps an order whose symbol name is "XABY" or whose id text contains "ab".
            if (order.SymbolName.ToLowerInvariant().Contains(fixsearch.ToLowerInvariant()) || 
                order.Id.ToString().ToLowerInvariant().Contains(fixsearch.ToLowerInvariant()))
                return true;

            return false;
        }
        /// <summary>
        /// Same toggle for pending orders. The flag flips even when there are no orders.
        /// </summary>
        void OrderSelectAllCommand()
        {
            if (IsAllOrdersSelected == false)
            {
                // Checking goes through the PendingOrders property, which reads the same
                // DataBuffer collection that CancelSelected walks.
                if (PendingOrders != null && PendingOrders.Count > 0)
                {
                    PendingOrders.ForEach(x => { x.isChecked = true; });
                }
            }
            else
            {
                PendingOrders.ForEach(x => { x.isChecked = false; });
            }
            IsAllOrdersSelected = !IsAllOrdersSelected;
        }

        /// <summary>
        /// Cancels checked pending orders in up to two requests: one for limit ("LO") ids and one
        /// for manage ("ST") ids. FlagCount counts every checked order of any type. If it is
        /// non-zero while both id lists are empty, only other order types were checked.
        /// </summary>
        void CancelSelected()
        {
            try
            {
                string LimitOrderIDs = "";
                string ManageOrderIDs = "";
                int FlagCount = 0;

                foreach (PendingOrder pendingO in VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer)
                {
                    if (pendingO.isChecked)
                    {
                        FlagCount++;
                        if (pendingO.TransType == "LO")
                        {
                            if (LimitOrderIDs == "")
                            {
                                LimitOrderIDs = pendingO.Id.ToString();
                            }
                            else
                            {
                                LimitOrderIDs = LimitOrderIDs + "," + pendingO.Id.ToString();
                            }
                        }
                        else if (pendingO.TransType == "ST")
                        {
                            if (ManageOrderIDs == "")
                            {
                                ManageOrderIDs = pendingO.Id.ToString();
                            }
                            else
                            {
                                ManageOrderIDs = ManageOrderIDs + "," + pendingO.Id.ToString();
                            }
                        }
                    }
                }
                // The two requests are independent. Both are sent when both kinds were checked,
                // and the select text is reset after either one.
                if (LimitOrderIDs != "")
                {
                    VertexAppManager.Instance.ClientService.CancelSelectedLimits(LimitOrderIDs);
                    OrdersSelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                }
                if (ManageOrderIDs != "")
                {
                    VertexAppManager.Instance.ClientService.CancelSelectedManages(ManageOrderIDs);
                    OrdersSelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                }

                // When other order types are checked alongside limit or manage orders, the cancels
                // are sent and no message mentions the other types.
                if (LimitOrderIDs == "" && ManageOrderIDs == "")
                {
                    if (FlagCount != 0)
                    {
                        App.ToastMSG("You cannot cancel market orders Or delivery Orders", true, false);
                        App.SaveInJournal($"You cannot cancel market orders Or delivery Orders for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    }
                    else
                    {
                        App.ToastMSG("No Selected Orders", true, false);
                        App.SaveInJournal($"Cannot Cancel orders, No selected orders for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    }
                }
            }
            catch (Exception exception)
            {
                // Unlike the bulk close methods with their empty catches, this method reports
                // failures through TrackError.
                VertexAppManager.Instance.TrackError(exception);
            }
        }
    }
}
