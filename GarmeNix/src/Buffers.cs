/*
 * Holds the app's in-memory trading state: accounts, symbols, open positions, pending and fixed
 * orders, mails, alerts, news, reports and session flags, exposed as observable collections that
 * views bind to. The lookup methods search these collections through the shared
 * VertexAppManager.Instance.DataBuffer instance, not through `this`. The constructor creates the
 * collections and subscribes to several of them, so adding or removing an item queues a UI update
 * on the main thread. Changes to PositionsBuffer are folded into NetTradeBuffer, which groups
 * positions by symbol and direction and keeps a net hedge between opposite sides. SetSymbolsBuffer
 * merges a fresh symbol list into SymbolsBuffer in place and can pick the chart symbol after a
 * login.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GarmeNix.Models;
using GarmeNix.Models.Responses;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix
{
    /// <summary>
    /// Shared store of trading data. Only AccountSummary raises PropertyChanged; every other member
    /// changes without notifying, and views follow them through the collections' own change events.
    /// </summary>
    public class Buffers : System.ComponentModel.INotifyPropertyChanged
    {
        public bool isLoadingAccount;

        public double GmtOffset { get; internal set; }
        public long GWStep { get; internal set; }
        public bool TermsAccepted { get; internal set; }
        public Globals GlobalsBuffer;
        public Summary StatementReportSummary;

        public long SelectedAccount { get; internal set; }
        public long SelectedClient { get; internal set; }
        public string LastTickTime { get; internal set; }
        public Account CurrentAccount { get; internal set; }
        public bool EnableNews { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public bool isFixing { get; internal set; }

        public bool SelectedAccountChanged { get; internal set; }
        public string ReportFromDate { get; internal set; }
        public string ReportTODate { get; internal set; }
        public string ReportSelectedAccount { get; internal set; }
        public FixedOrder DeliveryFixedOrder { get; internal set; }
        public OpenPosition DeliveryOrder { get; internal set; }
        public ObservableCollection<Account> AccountsBuffer { get; set; }
        public ObservableDictionary<long, MWSymbol> SymbolsBuffer { get; set; }
        public ObservableDictionary<string, string> PrivsBuffer { get; set; }
        public ObservableCollection<OpenPosition> PositionsBuffer { get; set; }
        public ObservableCollection<DeliveryItem> DeliveryItems { get; set; }

        public List<long> InversePositions { get; set; }

        public ObservableCollection<OpenPosition> NetTradeBuffer { get; set; }

        public ObservableCollection<PendingOrder> PendingOrdersBuffer { get; set; }

        public List<Account> StatementReportAccounts { get; internal set; }

        public ObservableCollection<GarmeNix.Models.Responses.Provider> ProvidersBuffer { get; set; }
        public ObservableCollection<FixedOrder> FixedOrdersBuffer { get; set; }
        /// <summary>
        /// Not stored here: it reads the history page view model's collection, so it is null until
        /// that view model exists. The GetHitoryRow overloads check for that null before searching.
        /// </summary>
        public ObservableCollection<AccountHistory> HistoryBuffer => VertexAppManager.Instance.HistoryPageViewModel?.History;
        public ObservableCollection<AccountHistory> HistoryAnalyticsBuffer { get; set; }

        public ObservableCollection<Mail> MailsBuffers { get; set; }
        public ObservableCollection<Alert> AlertsBuffers { get; set; }
        public ObservableCollection<News> NewsBuffer { get; set; }
        public ObservableCollection<Departement> DepartmentsBuffer { get; set; }
        public ObservableCollection<OpenPosition> StatementPositionsBuffer { get; set; }
        public ObservableCollection<AccountHistory> StatementTransBuffer { get; set; }
        public ObservableDictionary<long, StatementReport> StatementReports { get; set; }

        public bool ReportWithCancelledOrders { get; internal set; }
        public int ComplementStep { get; internal set; }
        public Account ReportAccount { get; internal set; }
        public Views.GridPage ReportsPage { get; internal set; }
        public List<Unit> AmountUnitsBuffer { get; set; }


        /// <summary>
        /// Backing field for AccountSummary, written only through SetProperty so that bound views
        /// are notified.
        /// </summary>
        Summary _AccountSummary;
        /// <summary>
        /// The one property here that raises PropertyChanged, and only when the new Summary differs
        /// from the stored one under default equality.
        /// </summary>
        public Summary AccountSummary
        {
            get => _AccountSummary;
            set => SetProperty(ref _AccountSummary, value);
        }


        #region Getters
        /// <summary>
        /// Finds a position by its ID given as text. Any exception, including a non-numeric ID that
        /// long.Parse rejects, is swallowed and yields null, as does an unknown ID. ToList
        /// snapshots the collection before searching.
        /// </summary>
        public OpenPosition GetOpenPosition(string ID)
        {
            try
            {
                return VertexAppManager.Instance.DataBuffer.PositionsBuffer.ToList().
                    FirstOrDefault(x => x.Id == long.Parse(ID));
            }
            catch { return null;  }
           
        }

        /// <summary>
        /// Matches ItemID by plain string comparison, so no parsing is involved; any exception
        /// during the lookup still yields null.
        /// </summary>
        public DeliveryItem GetDeliveryItem(string ID)
        {
            try
            {
                return VertexAppManager.Instance.DataBuffer.DeliveryItems.ToList().
                    FirstOrDefault(x => x.ItemID == ID);
            }
            catch { return null; }
        }


        /// <summary>
        /// Unlike most lookups, this one uses this instance's AlertsBuffers and has no try block,
        /// so a non-numeric ID throws FormatException to the caller.
        /// </summary>
        public Alert GetAlert(string ID)
        {
            return AlertsBuffers.ToList().
                FirstOrDefault(x => x.AlertId == long.Parse(ID));
        }

        /// <summary>
        /// Same search as the string overload, keyed directly by the numeric ID; any exception
        /// yields null.
        /// </summary>
        public OpenPosition GetOpenPosition(long ID)
        {
            try
            {
                return VertexAppManager.Instance.DataBuffer.PositionsBuffer.ToList().
                   FirstOrDefault(x => x.Id == ID);
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the ID itself when it is in InversePositions and 0 otherwise, because
        /// FirstOrDefault on longs defaults to 0. For example, with the list [5, 9], an input of 9
        /// returns 9 and an input of 7 returns 0. An exception also yields 0, so callers can only
        /// test the result against 0.
        /// </summary>
        public long GetInversePosition(long ID)
        {
            try
            {
                return VertexAppManager.Instance.DataBuffer.InversePositions.
                FirstOrDefault(x => x == ID);
            }
            catch { return 0; }
        }

        /// <summary>
        /// Text form of the lookup above. A parse failure is caught and yields 0, which means "not
        /// found".
        /// </summary>
        public long GetInversePosition(string ID)
        {
            try
            {
                return VertexAppManager.Instance.DataBuffer.InversePositions.
                FirstOrDefault(x => x == long.Parse(ID));
            }
            catch { return 0; }
        }

        /// <summary>
        /// No try block: a non-numeric ID throws FormatException. An unknown ID returns null.
        /// </summary>
        public PendingOrder GetOrder(string ID)
        {
            return VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.ToList().
                FirstOrDefault(x => x.Id == long.Parse(ID));
        }

        /// <summary>
        /// Numeric-ID lookup over a snapshot of PendingOrdersBuffer; returns null when no order
        /// matches.
        /// </summary>
        public PendingOrder GetOrder(long ID)
        {
            return VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.ToList().
                FirstOrDefault(x => x.Id == ID);
        }

        /// <summary>
        /// Matches on the ProvidertId property as it is spelled. Returns null when no provider
        /// matches.
        /// </summary>
        public GarmeNix.Models.Responses.Provider GetProvider(long ID)
        {
            return VertexAppManager.Instance.DataBuffer.ProvidersBuffer.ToList().
                FirstOrDefault(x => x.ProvidertId == ID);
        }

        /// <summary>
        /// Parses the ID for every element compared; a non-numeric ID throws because there is no
        /// try block.
        /// </summary>
        public GarmeNix.Models.Responses.Provider GetProvider(string ID)
        {
            return VertexAppManager.Instance.DataBuffer.ProvidersBuffer.ToList().
                FirstOrDefault(x => x.ProvidertId == long.Parse(ID));
        }

        /// <summary>
        /// Parsing the text ID is not guarded, so a FormatException reaches the caller.
        /// </summary>
        public FixedOrder GetFixedOrder(string ID)
        {
            return VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.ToList().
                FirstOrDefault(x => x.Id == long.Parse(ID));
        }

        /// <summary>
        /// Numeric lookup; returns null when nothing matches.
        /// </summary>
        public FixedOrder GetFixedOrder(long ID)
        {
            return VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.ToList().
                FirstOrDefault(x => x.Id == ID);
        }

        /// <summary>
        /// Compares each mail's ID as text instead of parsing the argument, so a non-numeric ID
        /// simply finds nothing. It searches the live collection with no snapshot.
        /// </summary>
        public Mail GetMail(string ID)
        {
            return VertexAppManager.Instance.DataBuffer.MailsBuffers.FirstOrDefault(x => x.ID.ToString() == ID);
        }

        /// <summary>
        /// Returns the department with the matching ID, or null.
        /// </summary>
        public Departement GetDepartment(long ID)
        {
            return VertexAppManager.Instance.DataBuffer.DepartmentsBuffer.FirstOrDefault(x => x.ID == ID);
        }

        /// <summary>
        /// Searches the history page's collection, which may not exist yet; that case returns null.
        /// Other exceptions are reported through TrackError and also yield null.
        /// </summary>
        public AccountHistory GetHitoryRow(long ID)
        {
            try
            {
                if (VertexAppManager.Instance.DataBuffer.HistoryBuffer == null) return null;
                return VertexAppManager.Instance.DataBuffer.HistoryBuffer.FirstOrDefault(x => x.Ticket == ID);
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return null;
            }
        }


        /// <summary>
        /// Same null guard as the numeric overload, but with no try block, so a non-numeric ID
        /// throws to the caller.
        /// </summary>
        public AccountHistory GetHitoryRow(string ID)
        {
            if (VertexAppManager.Instance.DataBuffer.HistoryBuffer == null) return null;
            return VertexAppManager.Instance.DataBuffer.HistoryBuffer.FirstOrDefault(x => x.Ticket == long.Parse(ID));
        }


        /// <summary>
        /// Net-trade rows are keyed by text in the form "symbolId,buySell", for example "12,1" for
        /// one side and "12,-1" for the other. This is how the position handler finds both sides of
        /// a symbol.
        /// </summary>
        public OpenPosition GetNetTradePosition(string ID)
        {
            try
            {
                return VertexAppManager.Instance.DataBuffer.NetTradeBuffer.FirstOrDefault(x => x.Key == ID);
            }
            catch (Exception) { return null; }
        }

        #endregion



        //Constructor - Add events for Buffers tracking
        public Buffers()
        {
            // Every collection the lookups and handlers read is created here. HistoryBuffer is
            // derived, and fields such as StatementReportAccounts, CurrentAccount and the delivery
            // orders stay null until assigned elsewhere.
            GlobalsBuffer = new Globals();
            SymbolsBuffer = new ObservableDictionary<long, MWSymbol>();
            PrivsBuffer = new ObservableDictionary<string, string>();
            AccountsBuffer = new ObservableCollection<Account>();
            PositionsBuffer = new ObservableCollection<OpenPosition>();
            DeliveryItems = new ObservableCollection<DeliveryItem>();
            InversePositions = new List<long>();
            MailsBuffers = new ObservableCollection<Mail>();
            AlertsBuffers = new ObservableCollection<Alert>();
            NewsBuffer = new ObservableCollection<News>();
            DepartmentsBuffer = new ObservableCollection<Departement>();
            NetTradeBuffer = new ObservableCollection<OpenPosition>();
            PendingOrdersBuffer = new ObservableCollection<PendingOrder>();
            HistoryAnalyticsBuffer = new ObservableCollection<AccountHistory>();
            ProvidersBuffer = new ObservableCollection<GarmeNix.Models.Responses.Provider>();
            FixedOrdersBuffer = new ObservableCollection<FixedOrder>();
            AmountUnitsBuffer = new List<Unit>();
            AccountSummary = new Summary();
            StatementPositionsBuffer = new ObservableCollection<OpenPosition>();
            StatementReports = new ObservableDictionary<long, StatementReport>();
            StatementTransBuffer = new ObservableCollection<AccountHistory>();
            // The handlers are attached to these exact instances. If a collection is later
            // replaced through its public setter, the new instance has no handler, and list-empty
            // flags and net-trade rows stop following it.
            PositionsBuffer.CollectionChanged += PositionsBuffers_CollectionChanged;
            PendingOrdersBuffer.CollectionChanged += PendingOrdersBuffer_CollectionChanged;
            NetTradeBuffer.CollectionChanged += NetTradeBuffer_CollectionChanged;
            AlertsBuffers.CollectionChanged += AlertsBuffers_CollectionChanged;
            NewsBuffer.CollectionChanged += NewsBuffer_CollectionChanged;
            MailsBuffers.CollectionChanged += MailsBuffers_CollectionChanged;



        }

        /// <summary>
        /// Each list-changed handler posts its work to the main thread. The emptiness test
        /// therefore reads Count when the callback runs, not when the event fired. The surrounding
        /// try only covers scheduling: an exception inside the lambda is not caught here.
        /// </summary>
        private void MailsBuffers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            try
            {
                // Sets the mail view's empty flag only when that view model exists; otherwise the
                // change is simply not reflected.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.MailViewModel != null)
                    {
                        VertexAppManager.Instance.MailViewModel.IsListEmpty = MailsBuffers.Count == 0;
                    }

                });
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// Keeps the news view's empty-list flag in step with NewsBuffer, posted to the main thread
        /// and skipped while the view model is null.
        /// </summary>
        private void NewsBuffer_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.NewsViewModel != null)
                    {
                        VertexAppManager.Instance.NewsViewModel.IsListEmpty = NewsBuffer.Count == 0;
                    }

                });
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// Keeps the alerts view's empty-list flag in step with AlertsBuffers, posted to the main
        /// thread and skipped while the view model is null.
        /// </summary>
        private void AlertsBuffers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.AlertsViewModel != null)
                    {
                        VertexAppManager.Instance.AlertsViewModel.IsListEmpty = AlertsBuffers.Count == 0;
                    }

                });
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// Fires for rows the position handler adds or removes, and updates the net-trade view's
        /// empty-list flag.
        /// </summary>
        private void NetTradeBuffer_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.NetTradeViewModel != null)
                    {
                        VertexAppManager.Instance.NetTradeViewModel.IsListEmpty = NetTradeBuffer.Count == 0;
                    }

                });
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// Drives the trade view's pending-order empty flag; IsTradeListEmpty is set separately by
        /// the position handler.
        /// </summary>
        private void PendingOrdersBuffer_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.TradeViewModel != null)
                    {
                        VertexAppManager.Instance.TradeViewModel.IsOrderListEmpty = PendingOrdersBuffer.Count == 0;
                    }

                });
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// Folds each added or removed position into NetTradeBuffer, which holds one row per symbol
        /// and direction. Operator is +1 for Add and -1 for Remove. Other actions such as Reset,
        /// Replace or Move leave it at 0, and the method returns without changes. Only the first
        /// item of NewItems or OldItems is used, so a multi-item change is counted as one position.
        /// </summary>
        private void PositionsBuffers_CollectionChanged(object sender, 
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                int Operator = 0;
                OpenPosition pos = new OpenPosition();
                //on added
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    pos = (OpenPosition)e.NewItems[0];
                    Operator = 1;
                }
                //on removed
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    // Removal works with the old item, which is detached before its values are
                    // subtracted from the net row.
                    pos = (OpenPosition)e.OldItems[0];
                    pos.Detach();
                    Operator = -1;
                }
                if (Operator == 0) return;
                // All net-trade work runs on the main thread. It reads pos, Operator and the
                // buffers when the callback executes, after the collection has already changed.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Key of this position's own row, and on the next lines the key of the
                    // opposite-direction row for the same symbol. Negating BuySell turns 1 into -1
                    // and -1 into 1.
                    string keyPos = pos.SymbolId.ToString() + "," + pos.BuySell.ToString();
                    OpenPosition NetTradePos = VertexAppManager.Instance.DataBuffer.GetNetTradePosition(keyPos);
                    string keyInvPos = pos.SymbolId.ToString() + "," + ((-1) * pos.BuySell).ToString();
                    OpenPosition NetTradeInvPos = VertexAppManager.Instance.DataBuffer.GetNetTradePosition(keyInvPos);
                    //not exists in list
                    if (NetTradePos == null)
                    {
                        //cannot remove when not exists
                        if (Operator == -1) return;

                        // The first position for a symbol and direction creates the row with
                        // PosCounts 1 and copies that position's price, amount, commission and
                        // interest. FormatValues is called before the row is added so it shows
                        // formatted values from the start.
                        NetTradePos = new OpenPosition();
                        NetTradePos.Key = keyPos;
                        NetTradePos.BuySell = pos.BuySell;
                        NetTradePos.BuySellDesc = pos.BuySellDesc;
                        NetTradePos.ClosePrice = pos.ClosePrice;
                        NetTradePos.Commission = pos.Commission;
                        NetTradePos.Interest = pos.Interest;
                        NetTradePos.OpenPrice = pos.OpenPrice;
                        NetTradePos.SymbolId = pos.SymbolId;
                        NetTradePos.SymbolName = pos.SymbolName;
                        NetTradePos.Time = pos.Time;
                        NetTradePos.PosCounts = 1;
                        NetTradePos.Amount = pos.Amount;
                        NetTradePos.FormatValues();
                        VertexAppManager.Instance.DataBuffer.NetTradeBuffer.Add(NetTradePos);
                        if (VertexAppManager.Instance.NetTradePage != null)
                        {
                            // The net-trade page's list source is refreshed by hand after a row is
                            // added, whenever that page exists.
                            VertexAppManager.Instance.NetTradePage.TradeListDataSource.Refresh();
                        }

                    }
                    else if (NetTradePos.PosCounts + Operator == 0)
                    {                        
                        // Removing the last position of one side leaves the opposite side alone.
                        // Its hedge becomes its full amount, and the block after this branch chain
                        // then sets the final signed text.
                        if (NetTradeInvPos != null)
                        {
                            NetTradeInvPos.NetHedge = VFXUtils.SetAmmount(NetTradeInvPos.Amount, NetTradeInvPos.PosSymbol);
                        }
                        NetTradePos.ProfitLoss = decimal.Zero;
                        // The row's ProfitLoss is zeroed and the row is removed and detached.
                        // NetTradePos is then set to null, which sends control to the cleanup
                        // block below.
                        NetTradeBuffer.Remove(NetTradePos);
                        NetTradePos.Detach();
                        if (VertexAppManager.Instance.NetTradePage != null)
                        {
                            VertexAppManager.Instance.NetTradePage.TradeListDataSource.Refresh();
                        }

                        NetTradePos = null;
                    }
                    else
                    {
                        // Weighted average open price, kept as amounts come and go. Example: a row
                        // of amount 2 at 1.10 plus a new position of 1 at 1.40 gives (2.2 + 1.4) /
                        // 3 = 1.20. Removing that same position later gives (3.6 - 1.4) / 2 = 1.10
                        // again.
                        NetTradePos.OpenPrice =
                            (NetTradePos.OpenPrice * NetTradePos.Amount + pos.OpenPrice * pos.Amount * Operator) /
                            (NetTradePos.Amount + pos.Amount * Operator);
                        NetTradePos.PosCounts += Operator;
                        NetTradePos.Commission += pos.Commission * Operator;
                        NetTradePos.Interest += pos.Interest * Operator;
                        NetTradePos.Amount += pos.Amount * Operator;
                        // The hedge text is cleared here and recomputed below against the opposite
                        // row.
                        NetTradePos.NetHedge = "";
                        NetTradePos.FormatValues();

                    }

                    // Reached with a null row only after the last position of a side was removed.
                    // The opposite row then shows its whole amount, prefixed with "-" when it is a
                    // sell (BuySell other than 1).
                    if (NetTradePos == null)
                    {
                        //properly empty - nullify sibling position net hedge
                        if (NetTradeInvPos != null)
                        {
                            if (NetTradeInvPos.BuySell == 1)
                            {
                                NetTradeInvPos.NetHedge = VFXUtils.SetAmmount(NetTradeInvPos.Amount, NetTradeInvPos.PosSymbol);
                            }
                            else
                            {
                                NetTradeInvPos.NetHedge = "-" + VFXUtils.SetAmmount(NetTradeInvPos.Amount, NetTradeInvPos.PosSymbol);
                            }
                        }
                        if (VertexAppManager.Instance.TradeViewModel != null)
                        {
                            VertexAppManager.Instance.TradeViewModel.IsTradeListEmpty = PositionsBuffer.Count == 0;
                        }
                        // Returns early because the comparison below needs a surviving row on this
                        // side.
                        return;
                    }
                    //set inverse net hedge
                    if (NetTradeInvPos == null)
                    {
                        if (NetTradePos.BuySell == 1)
                            NetTradePos.NetHedge = NetTradePos.FormattedAmount;
                        else
                            NetTradePos.NetHedge = "-" + NetTradePos.FormattedAmount;

                    }
                    else
                    {

                        // When both sides exist, only the larger side shows a hedge and the
                        // smaller side's text is cleared. Example: buy 5 against sell 3 shows 2 on
                        // the buy row. When the larger side is a sell, the amounts are subtracted
                        // in reverse order, so the value passed in is negative (sell 5 against buy
                        // 3 passes -2). The sign comes from the number, not from a "-" prefix.
                        if (NetTradeInvPos.Amount > NetTradePos.Amount)
                        {
                            if (NetTradeInvPos.BuySell == 1)
                            {
                                NetTradeInvPos.NetHedge = VFXUtils.SetAmmount(NetTradeInvPos.Amount - NetTradePos.Amount, NetTradeInvPos.PosSymbol);
                                NetTradePos.NetHedge = "";
                            }
                            else
                            {
                                NetTradeInvPos.NetHedge = VFXUtils.SetAmmount(NetTradePos.Amount - NetTradeInvPos.Amount, NetTradeInvPos.PosSymbol);
                                NetTradePos.NetHedge = "";
                            }
                        }
                        else if (NetTradeInvPos.Amount < NetTradePos.Amount)
                        {
                            if (NetTradePos.BuySell == 1)
                            {
                                NetTradePos.NetHedge = VFXUtils.SetAmmount(NetTradePos.Amount - NetTradeInvPos.Amount, NetTradePos.PosSymbol);
                                NetTradeInvPos.NetHedge = "";
                            }
                            else
                            {
                                NetTradePos.NetHedge = VFXUtils.SetAmmount(NetTradeInvPos.Amount - NetTradePos.Amount, NetTradePos.PosSymbol);
                                NetTradeInvPos.NetHedge = "";
                            }
                        }
                        else
                        {
                            // Equal amounts on both sides fully offset, so neither row shows a
                            // hedge.
                            NetTradeInvPos.NetHedge = "";
                            NetTradePos.NetHedge = "";
                        }
                    }
                    // IsTradeListEmpty follows PositionsBuffer itself, not the net rows.
                    if (VertexAppManager.Instance.TradeViewModel != null)
                    {
                        VertexAppManager.Instance.TradeViewModel.IsTradeListEmpty = PositionsBuffer.Count == 0;
                    }
                });
            }
            catch (Exception ex) { VertexAppManager.Instance.TrackError(ex); }
        }

        /// <summary>
        /// Merges a full symbol list from the server into SymbolsBuffer. Known IDs are updated in
        /// place, so objects already held by views see the new values; new IDs are added, and IDs
        /// missing from the list are dropped. If updateChart is true during a silent login, it also
        /// picks and saves the chart symbol. A null list or any other exception is reported through
        /// TrackError.
        /// </summary>
        public void SetSymbolsBuffer(List<MWSymbol> symbols, bool updateChart = false)
        {
            try
            {
               
                // Removed IDs are collected before any change, by testing each buffered symbol
                // against the incoming list.
                List<long> RemovedSymbols = new List<long>();
                if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer != null)
                {
                    foreach (MWSymbol sym in VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values)
                    {
                        MWSymbol sym1 = symbols.FirstOrDefault(a => a.Id == sym.Id);
                        if (sym1 == null)
                            RemovedSymbols.Add(sym.Id);
                    }
                }

                foreach (MWSymbol Symbol in symbols)
                {
                    //update if symbol exists
                    if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.ContainsKey(Symbol.Id))
                    {
                        VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Symbol.Id, out MWSymbol sym);

                        sym.AllIndex = Symbol.AllIndex;
                        sym.ChartHistoryList = Symbol.ChartHistoryList;
                        sym.SimpleChartData = Symbol.SimpleChartData;
                        sym.GroupingIndex = Symbol.GroupingIndex;
                        sym.FavoritIndex = Symbol.FavoritIndex;
                        sym.SourcePlus = Symbol.SourcePlus;
                        sym.PipLocation = Symbol.PipLocation;
                        sym.Id = Symbol.Id;
                        sym.Name = Symbol.Name;
                        sym.Spread = Symbol.Spread;
                        sym.RefPriceCase = Symbol.RefPriceCase;
                        sym.PriceCase = Symbol.PriceCase;
                        sym.SymbolFactor = Symbol.SymbolFactor;
                        sym.LastQuoteTime = Symbol.LastQuoteTime;
                        sym.Low = Symbol.Low;
                        sym.High = Symbol.High;
                        sym.Bid = Symbol.Bid;
                        sym.Ask = Symbol.Ask;
                        sym.ChartHalfTick = Symbol.ChartHalfTick;
                        sym.BidWithSpread = Symbol.BidWithSpread;
                        sym.AskWithSpread = Symbol.AskWithSpread;
                        sym.AskColor = Symbol.AskColor;
                        sym.LastQuoteTime1 = Symbol.LastQuoteTime1;
                        sym.BidColor = Symbol.BidColor;
                        sym.IsUsed = Symbol.IsUsed;
                        sym.IsDisplay = Symbol.IsDisplay;
                        sym.IsVisible = Symbol.IsVisible;
                        sym.RefSymbol = Symbol.RefSymbol;
                        sym.Type = Symbol.Type;
                        sym.ExpDate = Symbol.ExpDate;
                        sym.PriceOffset = Symbol.PriceOffset;
                        sym.SpreadOffset = Symbol.SpreadOffset;
                        sym.AmountUnitId = Symbol.AmountUnitId;
                        sym.ParentId = Symbol.ParentId;
                        sym.GroupHeader = Symbol.GroupHeader;
                        sym.Reqoutable = Symbol.Reqoutable;
                        sym.SymbolDesc = Symbol.SymbolDesc;
                        sym.SpreadType = Symbol.SpreadType;
                        sym.JustClose = Symbol.JustClose;
                        sym.MinAmountWithUnit = Symbol.MinAmountWithUnit;
                        sym.MaxAmountWithUnit = Symbol.MaxAmountWithUnit;
                        sym.MinAmountPerDeal = Symbol.MinAmountPerDeal;
                        sym.MaxAmountPerDeal = Symbol.MaxAmountPerDeal;
                        sym.BuyOnly = Symbol.BuyOnly;
                        sym.HasPriv = Symbol.HasPriv;
                        sym.Commission = Symbol.Commission;
                        sym.TickPip = Symbol.TickPip;
                        sym._WeeklyCloseDay = Symbol._WeeklyCloseDay;
                        sym._WeeklyOpenDay = Symbol._WeeklyOpenDay;
                        sym.DailyCloseTime1 = Symbol.DailyCloseTime1;
                        sym.DailyOpenTime1 = Symbol.DailyOpenTime1;
                        sym.DailyCloseTime2 = Symbol.DailyCloseTime2;
                        sym.DailyOpenTime2 = Symbol.DailyOpenTime2;
                        sym.DailyCloseTime3 = Symbol.DailyCloseTime3;
                        sym.DailyOpenTime3 = Symbol.DailyOpenTime3;
                        sym.WeeklyOpenTime = Symbol.WeeklyOpenTime;
                        sym.WeeklyCloseTime = Symbol.WeeklyCloseTime;
                        sym.SymbolIsLocked = Symbol.SymbolIsLocked;
                        sym.TradingStatus = Symbol.TradingStatus;
                        sym.SymbolIsClosed = Symbol.SymbolIsClosed;
                        sym.SymbolIsClosedToday = Symbol.SymbolIsClosedToday;
                        sym.IsFavorite = Symbol.IsFavorite;
                        sym.AmountUnitDescription = Symbol.AmountUnitDescription;
                        sym.MaxDigits = Symbol.MaxDigits;
                        sym.LimitOffset = Symbol.LimitOffset;
                        sym.PipLocation = Symbol.PipLocation;
                        sym.IsDelivery = Symbol.IsDelivery;
                        sym.MainUnitFactor = Symbol.MainUnitFactor;
                        sym.BinaryPayout = Symbol.BinaryPayout;
                        sym.BinaryPeriod = Symbol.BinaryPeriod;
                        sym.MaxQuantity = Symbol.MaxQuantity;
                        sym.MwColor = Symbol.MwColor;
                        sym.DataMinimum = Symbol.DataMinimum;
                        // Background colours are reset to gray rather than copied from the
                        // incoming symbol.
                        sym.AskProMWBgColor = Color.Gray;
                        sym.BidProMWBgColor = Color.Gray;
                        sym.TradingType = Symbol.TradingType;
                    }
                    else VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Add(Symbol.Id, Symbol);

                    // This removal loop sits inside the per-symbol loop, so it runs once for every
                    // incoming symbol. With an empty incoming list it never runs, and nothing is
                    // removed.
                    foreach (long rem in RemovedSymbols)
                    {
                        VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Remove(rem);
                    }

                }

                //update chart on login
                //only relevent on new login - foreground or background silent login
                if (updateChart && VertexAppManager.Instance.ClientService.isSilentLogin)
                {
                    MWSymbol Symbol;
                    //use preferences symbol id
                    string SymbolID = App.ReadPreferences("ChartSymbol");
                    if (string.IsNullOrEmpty(SymbolID))
                    {
                        Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.
                            FirstOrDefault(x => x.Type == 1 && x.IsDisplay && x.IsUsed);


                    }
                    else
                    {
                        Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Id.ToString() == SymbolID
                        && x.IsUsed);
                    }
                    //get the first symbol to display in chart, if none exist 
                    if (Symbol == null)
                        Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 
                        && x.IsDisplay && x.IsUsed);
                    //get any available symbol
                    if (Symbol == null) 
                        Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsUsed);
                    //save the selected chart symbol
                    if (Symbol != null)
                    {
                        // Whatever was found is saved, so the next login starts from the same
                        // symbol. When nothing matches, the old preference stays.
                        App.SavePreferences("ChartSymbol", Symbol.Id.ToString());
                    }
                    // The chart page receives the chosen symbol on the main thread, and it is null
                    // when no symbol matched. Nothing happens if the page does not exist.
                    Device.InvokeOnMainThreadAsync(() => {
                        if (VertexAppManager.Instance.WebChartPage != null)
                        {
                            VertexAppManager.Instance.WebChartPage.SetSymbol(Symbol, true);
                        }
                    });

                }
                
            }
            catch (Exception x) { VertexAppManager.Instance.TrackError(x); }
        }

        public string oldtick { get; internal set; }
        public DateTime LastShakeMsgTime { get; internal set; }
        /// <summary>
        /// Plain backing fields wrapped by properties that raise no change notification.
        /// </summary>
        bool _Handeshakerecieved;
        public bool Handeshakerecieved { get => _Handeshakerecieved; set => _Handeshakerecieved = value; }
        bool _relogging;
        public bool Relogging { get => _relogging; set => _relogging = value; }

        public bool fromPeriod { get; set; }
        public string prevData { get; set; }
        public string resolution { get; set; }
        public string chartData { get; set;  } 

        #region Members
        /// <summary>
        /// Stores value and raises PropertyChanged only when it differs under
        /// EqualityComparer&lt;T&gt;.Default, returning whether it changed. onChanged runs before
        /// the event. CallerMemberName fills in the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event delegate to a local before the null check, so a handler removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #endregion

    }
}
