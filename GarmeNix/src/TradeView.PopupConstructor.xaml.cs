/*
 * Connects the trade view to close-order and edit-order requests sent by the main view model. Each
 * request opens a popup for one trade and, once the popup reports a confirmed outcome, reloads the
 * open positions. Both handlers find the trade view service through the enclosing StackLayout and
 * pick the trade by tag. They then wait on a TaskCompletionSource that the popup completes. The
 * reload fetches positions and hashes them in time order, rebuilding the service's Trades
 * collection only when that hash differs from the stored TradesHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Enums;
using GarmeNix.Interface;
using GarmeNix.Models;
using GarmeNix.Models.Objects;
using GarmeNix.Popups;
using GarmeNix.Replies;
using GarmeNix.Responses;
using GarmeNix.Services;
using GarmeNix.Utils;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static GarmeNix.Models.Objects.ApiEndpoints;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TradeView : ContentView
    {
        /// <summary>
        /// The subscriptions are keyed by the string form of CloseOrder and EditOrder, with this
        /// view as subscriber, so each TradeView instance registers its own pair of handlers.
        /// </summary>
        public TradeView()
        {
            InitializeComponent();

            // Subscribe to CloseOrder requests
            MessagingCenter.Subscribe<MainViewModel, string>(this, CloseOrder.ToString(), async (s, tag) =>
            {
                // Without a connection the request is dropped; nothing is queued or retried.
                if (ConnectionService.IsConnected())
                {
                    // The object found from the enclosing StackLayout is indexed by key, and the
                    // entry under OBJECT_TO_USE is cast to TradeViewService below.
                    var ObjectParent = VFX.Utils.GetParentObjectFromElement<StackLayout>(this);
                    var TradeViewService = ObjectParent[Utils.OBJECT_TO_USE];
                    // A null tag selects the first trade; a tag that matches no trade gives null,
                    // which is passed to the popup as is.
                    Trades trade = tag != null ? ((TradeViewService)TradeViewService).Trades.Where(x => x.Tags == tag).FirstOrDefault() : ((TradeViewService)TradeViewService).Trades.FirstOrDefault();

                    TradingService DashboardSelectedService = ((TradeViewService)TradeViewService).DashboardSelectedService;
                    TradingService TradeViewSelectedService = ((TradeViewService)TradeViewService).TradeViewSelectedService;

                    // The popup gets this source and completes it, so the await below resumes only
                    // after the popup sets a result.
                    TaskCompletionSource<object> TaskSource = new TaskCompletionSource<object>();
                    // Account data is matched on the username of the trade view's selected
                    // service; with no match, null is passed.
                    CloseOrderPopup closeOrderPopup = new CloseOrderPopup(TaskSource, CalculatedAccountData.Where(x => x.Username == TradeViewSelectedService.AccountInfo.Username).FirstOrDefault(),
                        TradeViewSelectedService, DashboardSelectedService, trade);
                    await PopupService.PushPopup(closeOrderPopup);

                    object result = await TaskSource.Task;

                    // The result is cast to string, so the popup is expected to complete with a
                    // string or null; only the exact value "Removed" triggers the refresh.
                    if ((string)result == "Removed")
                    {
                        // The flag is set as the text "Visible" or "Collapsed", not as a boolean.
                        ViewModelLocator.MainVM.SavedOrdersVisibility = IsThereAnySavedOrderToShow() ? "Visible" : "Collapsed";

                        // The purchase service sits in the same parent object, under a key derived
                        // from the selected service.
                        var PurchaseModuleService = ObjectParent[VFX.Utils.GetParentKeyForService<PurchaseModuleService>(TradeViewSelectedService)];
                        // Get open positions
                        await SendGetOpenPositions((TradeViewService)TradeViewService, (PurchaseModuleService)PurchaseModuleService, TradeViewSelectedService);
                    }
                }
            });

            // Subscribe to EditOrder requests
            MessagingCenter.Subscribe<MainViewModel, string>(this, EditOrder.ToString(), async (s, tag) =>
            {
                if (ConnectionService.IsConnected())
                {
                    var ObjectParent = VFX.Utils.GetParentObjectFromElement<StackLayout>(this);
                    var TradeViewService = ObjectParent[Utils.OBJECT_TO_USE];
                    Trades trade = tag != null ? ((TradeViewService)TradeViewService).Trades.Where(x => x.Tags == tag).FirstOrDefault() : ((TradeViewService)TradeViewService).Trades.FirstOrDefault();

                    TradingService DashboardSelectedService = ((TradeViewService)TradeViewService).DashboardSelectedService;
                    TradingService TradeViewSelectedService = ((TradeViewService)TradeViewService).TradeViewSelectedService;

                    TaskCompletionSource<object> TaskSource = new TaskCompletionSource<object>();
                    EditOrderPopup editOrderPopup = new EditOrderPopup(TaskSource, CalculatedAccountData.Where(x => x.Username == TradeViewSelectedService.AccountInfo.Username).FirstOrDefault(),
                        TradeViewSelectedService, DashboardSelectedService, trade);
                    await PopupService.PushPopup(editOrderPopup);

                    object result = await TaskSource.Task;

                    // Only "Updated" triggers a reload; unlike the close path, the saved-orders
                    // visibility is not recalculated here.
                    if ((string)result == "Updated")
                    {
                        var PurchaseModuleService = ObjectParent[VFX.Utils.GetParentKeyForService<PurchaseModuleService>(TradeViewSelectedService)];
                        // Get open positions
                        await SendGetOpenPositions((TradeViewService)TradeViewService, (PurchaseModuleService)PurchaseModuleService, TradeViewSelectedService);
                    }
                }
            });
        }
        /// <summary>
        /// Callers pass the trade view's selected service as dashboardService; its Signature, DbId
        /// and TradingSystemCode identify the account for the request and the note sync.
        /// </summary>
        private async Task SendGetOpenPositions(TradeViewService tradeService, PurchaseModuleService purchaseService, TradingService dashboardService)
        {
            try
            {
                Result<List<OpenPosition>> openPositionsRequest = await SterlingAPI.SendGetOpenPositions(
                    dashboardService.Signature,
                    dashboardService.DbId,
                    dashboardService.TradingSystemCode,
                    OP_ORDER_BY);

                // Cancel if response was not ok
                if (!openPositionsRequest.IsSuccess)
                {
                    // On a failed response the list is reduced to one default row and the hash is
                    // zeroed. The next successful fetch therefore counts as changed unless its own
                    // hash is also 0.
                    tradeService.Trades.Clear();
                    tradeService.TradesHash = 0;
                    tradeService.Trades.Add(DefaultTrades());
                    return;
                }

                // The same time-ordered sequence is both hashed and copied into Trades, so the
                // stored rows and the stored hash describe the same data.
                var result = openPositionsRequest.Data.OrderBy(x => x.Time);

                // HASH
                long hashCode = result.GetSummaryHashCode();

                // If openPosition has data different from the previous one, then replace it.
                if (hashCode != tradeService.TradesHash)
                {
                    LogService.WriteLog(string.Format("TradeView - TradeService - Different hash: {0}", tradeService.TradesHash), LogVerbosity.Debug);
                    // An exception while copying leaves Trades with only the rows added before it.
                    // Execution still continues to the note sync and the hash update.
                    try
                    {
                        tradeService.Trades.Clear();
                        foreach (OpenPosition value in result)
                        {
                            // Each position becomes a row flagged as an open position and not a
                            // market order.
                            tradeService.Trades.Add(new Models.Objects.Trades()
                            {
                                SourceType = value.SourceType,
                                Id = value.Id,
                                Symbol = value.Symbol,
                                Operation = value.Operation,
                                Commission = value.Commission,
                                SLValues = value.SLValues,
                                TPValues = value.TPValues,
                                FormatedInterest = value.FormatedInterest,
                                Time = value.Time,
                                Note = value.Note,
                                IsOpenPos = true,
                                IsMarketOrder = false,
                                IncompleteInformation = value.IncompleteInformation
                            });
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // Obtain last request OK date & compare it to local note
                    await LogAuto.GetLogOperationsFromNotes(
                        purchaseService.AccountInfo.Username,
                        dashboardService.Signature,
                        dashboardService.DbId,
                        dashboardService.TradingSystemCode);

                    // The hash is stored only after the note sync returns. If that call throws,
                    // the outer catch runs, the old hash stays, and the next refresh rebuilds
                    // again.
                    tradeService.TradesHash = hashCode;
                    LogService.WriteLog(string.Format("TradeView - TradeService - Updated hash!: {0}", tradeService.TradesHash), LogVerbosity.Debug);
                }
                else
                {
                    LogService.WriteLog(string.Format("TradeView - TradeService - Same hash: {0}", tradeService.TradesHash), LogVerbosity.Debug);
                }

                // empty info if data is empty
                if (openPositionsRequest.Data.Count == 0)
                {
                    // With no positions returned, a default row is added only if the list is
                    // empty, so repeated empty fetches never stack several placeholders.
                    if (tradeService.Trades.Count == 0)
                        tradeService.Trades.Add(DefaultTrades());
                }
                // If last Trade is missing or incomplete, reset the hash to force update on next Refresh
                else if (tradeService.Trades.Count == 0 || tradeService.Trades.Last() == null || tradeService.Trades.Last().Id == -1)
                {
                    // Example: positions are returned but the last row has Id -1. TradesHash
                    // becomes 0, so the next refresh sees a different hash and rebuilds the list.
                    tradeService.TradesHash = 0;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged at Debug level; Trades and TradesHash keep whatever
                // state they had reached.
                LogService.WriteLog("TradeView - SendGetOpenPositions - Threw OperationCanceledException", LogVerbosity.Debug);
            }
            catch (Exception ex)
            {
                // Other exceptions log just their message, leaving the collection and hash as they
                // were when the exception occurred.
                LogService.WriteLog(string.Format("TradeView - SendGetOpenPositions - Exception: {0}", ex.Message), LogVerbosity.Debug);
                return;
            }
        }
    }
}
