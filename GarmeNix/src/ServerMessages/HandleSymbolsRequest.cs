/*
 * Handles the server's reply that lists trading symbols, with one delimited text record per symbol
 * in ProcessParameters. DoAction first queues a side-menu rebuild on the main thread, and three
 * flags of the selected server choose the entries. It then parses each record into an MWSymbol and
 * overlays display settings saved locally under the same symbol name. The name-sorted list goes to
 * the data buffer. Next it queues either a quote-list rebuild or the move from login to the main
 * screen, then requests complement data and symbol units for the current account. GetdayTimeSpan
 * turns optional "HH:mm" fields into times of day.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using System.Globalization;
using static GarmeNix.SqliteDB;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Server reply handler; DoAction does all the work here, and the symbolData field is shared by
    /// every record it parses.
    /// </summary>
    class HandleSymbolsRequest : ServerResult
    {
        /// <summary>
        /// Holds the split fields of the record being parsed in DoAction. It is overwritten for
        /// each record and read only within that loop pass.
        /// </summary>
        string[] symbolData;
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        /// <summary>
        /// Runs in three stages. First it queues a side-menu rebuild on the main thread. Then it
        /// parses every record into an MWSymbol and stores the sorted list in the data buffer.
        /// Last, it queues the screen change and asks the server for more account data. A record
        /// that can't be parsed is skipped. Any other exception lands in the catch at the end. That
        /// leaves the whole list unstored and skips the follow-up requests.
        /// </summary>
        public void DoAction(List<string> ProcessParameters)
        {
            // Work queued with BeginInvokeOnMainThread runs later on the main thread. Exceptions
            // thrown inside those lambdas are therefore not caught by this try; only the
            // synchronous parsing, storing and requests are.
            try
            {
                // The menu rebuild is queued only when a page is already shown and its navigation
                // stack holds at least one page. Otherwise the flyout menu is left as it was.
                if (Application.Current.MainPage != null && Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // pos is the last index of the stack, so a stack of three pages gives pos
                        // 2 and the top page's type is read below.
                        int pos = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                        Type pageType = VertexAppManager.Instance.Navigation.NavigationStack[pos].GetType();
                        // UsersPage may be null, which is why the comparison below checks mainPage
                        // before calling GetType on it.
                        var mainPage = VertexAppManager.Instance.UsersPage;
                        // A new DisclaimerPage is built here only so its runtime type can be
                        // compared with the top page's type.
                        var disPage = new DisclaimerPage();
                        // && binds tighter than ||. The top page is popped when it is the users
                        // page, or the disclaimer page during a silent login; the menu is rebuilt
                        // either way.
                        if (mainPage != null && pageType == mainPage.GetType() || (pageType == disPage.GetType() && VertexAppManager.Instance.ClientService.isSilentLogin))
                        {
                            // Awaited so the pop finishes before the new menu collection is
                            // assigned at the end of this lambda.
                            await VertexAppManager.Instance.Navigation.PopAsync(true);
                        }

                            // Every branch below replaces this collection, so the assigned menu
                            // always comes from one of the fixed lists and never stays empty.
                            ObservableCollection<FlyoutPage1FlyoutMenuItem> MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>();

                            // Three server flags pick the menu. OnlinePayment adds the deposit
                            // entry (Index 7), CanCreateRealAccount adds the live-account entry
                            // (Index 12), and CreateDemo adds the demo entry (Index 11). Index is
                            // an id, not a position: the statement entry carries 15 yet sits fifth
                            // in every list, after the chart.
                            if (VertexAppManager.Instance.SelectedServer.OnlinePayment)
                            {
                                if (VertexAppManager.Instance.SelectedServer.CanCreateRealAccount)
                                {
                                    // With OnlinePayment set, this is the only branch under
                                    // CanCreateRealAccount; the demo entry goes in below when
                                    // CreateDemo is also true.
                                    {
                                        // Fourteen entries: all common items plus deposit and live
                                        // account. The demo entry is added afterwards by position,
                                        // so the last three items here must stay live account,
                                        // settings and about.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                                {
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Index = 1, Image = "QD",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Index = 2, Image = "accounts",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Index = 3, Image = "netTrade1",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Index = 4, Image = "chartD",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Index = 15, Image = "stmticon",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Index = 5, Image = "analytics",Badge=""},
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Index = 6, Image = "journal",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuDeposit"), Index = 7, Image = "deposit",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Index = 8, Image = "mail",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Index = 9, Image = "news",Badge="" },
                                            new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Index = 10, Image = "alert",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuOpenLiveAccount"), Index = 12, Image = "realaccount",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Index = 13, Image = "settings",Badge=""},
                                                    new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Index = 14, Image = "abouticon",Badge="" },
                                                 });
                                    }
                                    if (VertexAppManager.Instance.SelectedServer.CreateDemo)
                                    {
                                        // Count - 3 is the position of the live-account entry:
                                        // with 14 items that is 11. Inserting there puts the demo
                                        // entry (Index 11) just before live account, giving the
                                        // same order as the lists built in the other branches.
                                        MenuItems.Insert(MenuItems.Count - 3, new FlyoutPage1FlyoutMenuItem { Index = 11, Name = LocalizationResourceManager.Current.GetValue("MenuOpenDemoAccount"), Image = "acc", Badge = "" });
                                    }
                                }
                                else
                                {
                                    if (VertexAppManager.Instance.SelectedServer.CreateDemo)
                                    {
                                        // Online payment with demo but no live account: fourteen
                                        // entries, with deposit and the demo entry placed before
                                        // settings.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                              {
                                                    new FlyoutPage1FlyoutMenuItem { Index = 1, Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Image = "QD",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 2, Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Image = "accounts",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 3, Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Image = "netTrade1",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 4, Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Image = "chartD",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Index = 15, Image = "stmticon",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 5, Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Image = "analytics",Badge=""},
                                                    new FlyoutPage1FlyoutMenuItem { Index = 6, Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Image = "journal",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 7, Name = LocalizationResourceManager.Current.GetValue("MenuDeposit"), Image = "deposit",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Index = 8, Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Image = "mail",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Index = 9, Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Image = "news",Badge="" },
                                            new FlyoutPage1FlyoutMenuItem { Index = 10, Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Image = "alert" ,Badge="" },
                                             new FlyoutPage1FlyoutMenuItem { Index = 11, Name = LocalizationResourceManager.Current.GetValue("MenuOpenDemoAccount"), Image = "acc" ,Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Index = 13, Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Image = "settings",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 14, Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Image = "abouticon",Badge="" },
                                                 });
                                    }
                                    else
                                    {
                                        // Online payment without demo or live account: thirteen
                                        // entries, keeping deposit.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                              {
                                                    new FlyoutPage1FlyoutMenuItem { Index = 1, Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Image = "QD",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 2, Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Image = "accounts",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 3, Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Image = "netTrade1",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 4, Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Image = "chartD",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Index = 15, Image = "stmticon",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 5, Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Image = "analytics",Badge=""},
                                                    new FlyoutPage1FlyoutMenuItem { Index = 6, Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Image = "journal",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 7, Name = LocalizationResourceManager.Current.GetValue("MenuDeposit"), Image = "deposit",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Index = 8, Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Image = "mail",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Index = 9, Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Image = "news",Badge="" },
                                            new FlyoutPage1FlyoutMenuItem { Index = 10, Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Image = "alert",Badge="" },
                                                     new FlyoutPage1FlyoutMenuItem { Index = 13, Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Image = "settings",Badge="" },
                                                    new FlyoutPage1FlyoutMenuItem { Index = 14, Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Image = "abouticon",Badge="" },
                                                 });
                                    }
                                }
                            }
                            else
                            {
                                // Without online payment, none of the four lists below has the
                                // deposit entry (Index 7); the journal entry is followed directly
                                // by mails.
                                if (VertexAppManager.Instance.SelectedServer.CanCreateRealAccount)
                                {
                                    if (VertexAppManager.Instance.SelectedServer.CreateDemo)
                                    {
                                        // Demo and live account together: fourteen entries, with
                                        // demo (11) before live account (12) and both before
                                        // settings.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                              {
                                                        new FlyoutPage1FlyoutMenuItem { Index = 1, Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Image = "QD" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 2, Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Image = "accounts",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 3, Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Image = "netTrade1",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 4, Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Image = "chartD",Badge="" },
                                                         new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Index = 15, Image = "stmticon",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 5, Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Image = "analytics" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 6, Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Image = "journal" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 8, Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Image = "mail" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 9, Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Image = "news",Badge="" },
                                new FlyoutPage1FlyoutMenuItem { Index = 10, Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Image = "alert" ,Badge=""},
                                             new FlyoutPage1FlyoutMenuItem { Index = 11, Name = LocalizationResourceManager.Current.GetValue("MenuOpenDemoAccount"), Image = "acc" ,Badge=""},
                                                          new FlyoutPage1FlyoutMenuItem { Index = 12, Name = LocalizationResourceManager.Current.GetValue("MenuOpenLiveAccount"), Image = "realaccount" ,Badge=""},

                                                         new FlyoutPage1FlyoutMenuItem { Index = 13, Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Image = "settings" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 14, Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Image = "abouticon" ,Badge=""},
                                                    });
                                    }
                                    else
                                    {
                                        // Live account only: thirteen entries, with the
                                        // live-account entry just before settings.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                             {
                                                        new FlyoutPage1FlyoutMenuItem { Index = 1, Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Image = "QD" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 2, Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Image = "accounts",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 3, Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Image = "netTrade1",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 4, Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Image = "chartD",Badge="" },
                                                         new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Index = 15, Image = "stmticon",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 5, Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Image = "analytics" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 6, Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Image = "journal" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 8, Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Image = "mail" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 9, Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Image = "news" ,Badge=""},
                                new FlyoutPage1FlyoutMenuItem { Index = 10, Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Image = "alert" ,Badge=""},
                                                          new FlyoutPage1FlyoutMenuItem { Index = 12, Name = LocalizationResourceManager.Current.GetValue("MenuOpenLiveAccount"), Image = "realaccount" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 13, Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Image = "settings" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 14, Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Image = "abouticon" ,Badge=""},
                                                    });
                                    }
                                }
                                else
                                {
                                    if (VertexAppManager.Instance.SelectedServer.CreateDemo)
                                    {
                                        // Demo only: thirteen entries, with the demo entry just
                                        // before settings.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                         {
                                                        new FlyoutPage1FlyoutMenuItem { Index = 1, Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Image = "QD" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 2, Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Image = "accounts",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 3, Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Image = "netTrade1",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 4, Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Image = "chartD",Badge="" },
                                                         new FlyoutPage1FlyoutMenuItem { Index = 15, Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Image = "stmticon",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 5, Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Image = "analytics" ,Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 6, Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Image = "journal" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 8, Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Image = "mail" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 9, Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Image = "news",Badge="" },
                                new FlyoutPage1FlyoutMenuItem { Index = 10, Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Image = "alert" , Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 11, Name = LocalizationResourceManager.Current.GetValue("MenuOpenDemoAccount"), Image = "acc" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 13, Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Image = "settings",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 14, Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Image = "abouticon",Badge="" },
                                                    });
                                    }
                                    else
                                    {
                                        // Neither demo nor live account: the shortest menu, twelve
                                        // entries.
                                        MenuItems = new ObservableCollection<FlyoutPage1FlyoutMenuItem>(new[]
                                             {
                                                        new FlyoutPage1FlyoutMenuItem { Index = 1, Name = LocalizationResourceManager.Current.GetValue("MenuQuotes"), Image = "QD",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 2, Name = LocalizationResourceManager.Current.GetValue("MenuAccountsTree"), Image = "accounts",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 3, Name = LocalizationResourceManager.Current.GetValue("MenuNetTrade"), Image = "netTrade1",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 4, Name = LocalizationResourceManager.Current.GetValue("MenuChart"), Image = "chartD",Badge="" },
                                                         new FlyoutPage1FlyoutMenuItem { Name = LocalizationResourceManager.Current.GetValue("StatementReport"), Index = 15, Image = "stmticon",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 5, Name = LocalizationResourceManager.Current.GetValue("MenuAnalytics"), Image = "analytics",Badge=""},
                                                        new FlyoutPage1FlyoutMenuItem { Index = 6, Name = LocalizationResourceManager.Current.GetValue("MenuJournal"), Image = "journal",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 8, Name = LocalizationResourceManager.Current.GetValue("MenuMails"), Image = "mail" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 9, Name = LocalizationResourceManager.Current.GetValue("MenuNews"), Image = "news",Badge="" },
                                new FlyoutPage1FlyoutMenuItem { Index = 10, Name = LocalizationResourceManager.Current.GetValue("MenuAlerts"), Image = "alert" ,Badge=""},
                                                         new FlyoutPage1FlyoutMenuItem { Index = 13, Name = LocalizationResourceManager.Current.GetValue("MenuSettings"), Image = "settings",Badge="" },
                                                        new FlyoutPage1FlyoutMenuItem { Index = 14, Name = LocalizationResourceManager.Current.GetValue("MenuAbout"), Image = "abouticon",Badge="" },
                                                    });
                                    }
                                }
                            }

                            // Replaces the view model's whole collection instead of editing its
                            // items. When a pop happened above, this runs only after the pop has
                            // finished.
                            VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MenuItems = MenuItems;
                    });
                }



                // Holds only records that parsed fully. An empty ProcessParameters gives an empty
                // list, which is still stored and still followed by the screen change and the data
                // requests.
                List<MWSymbol> alSymbols = new List<MWSymbol>();
                foreach (string symbol in ProcessParameters)
                {
                    // A record that can't be read is skipped and logged, so the other symbols
                    // still load.
                    try
                    {
                        // Splits on the three-character separator "R,@" and keeps empty entries,
                        // so every field keeps a fixed index. A record shorter than an index read
                        // below throws IndexOutOfRangeException and is skipped.
                        symbolData = symbol.Split(new string[] { "R,@" }, StringSplitOptions.None);
                        long pid;
                        // TryParse sets pid to 0 when field 21 is empty or not a number. ParentId
                        // then becomes 0 instead of the record being dropped.
                        long.TryParse(symbolData[21], out pid);
                        // Field map: 0 Id, 1 Name, 2 Type, 3 PipLocation, 4 RefSymbol, 5 IsUsed, 6
                        // Ask, 7 Bid, 8 quote time, 9 High, 10 Low, 11 factor, 12 and 13 price cases,
                        // 15 Spread. An empty field 3 gives PipLocation 0. Other numeric fields throw
                        // when empty. LastQuoteTime1 keeps the text before the first space of field 8.
                        // If field 8 has no space, IndexOf returns -1, Substring throws, and the
                        // record is skipped. Prices use NumberStyles.Float, so exponent forms such as
                        // "1.5E-3" are accepted. Both colors start gray before any price change is
                        // seen.
                        MWSymbol symbolobj = new MWSymbol()
                        {
                            SourcePlus = 0,
                            PipLocation = symbolData[3] == "" ? 0 : int.Parse(symbolData[3]),
                            Id = long.Parse(symbolData[0]),
                            Name = symbolData[1],
                            Spread = symbolData[15],
                            RefPriceCase = decimal.Parse(symbolData[13], CultureInfo.InvariantCulture),
                            PriceCase = decimal.Parse(symbolData[12], CultureInfo.InvariantCulture),
                            SymbolFactor = decimal.Parse(symbolData[11], CultureInfo.InvariantCulture),
                            LastQuoteTime = symbolData[8],
                            LastQuoteTime1 = symbolData[8].Substring(0, symbolData[8].IndexOf(" ")),

                            Low = decimal.Parse(symbolData[10], NumberStyles.Float, CultureInfo.InvariantCulture),
                            High = decimal.Parse(symbolData[9], NumberStyles.Float, CultureInfo.InvariantCulture),
                            Bid = decimal.Parse(symbolData[7], NumberStyles.Float, CultureInfo.InvariantCulture),
                            Ask = decimal.Parse(symbolData[6], NumberStyles.Float, CultureInfo.InvariantCulture),
                            AskColor = Color.Gray,
                            BidColor = Color.Gray,
                            IsUsed = symbolData[5] == "1",
                            IsDisplay = true,
                            IsVisible = true,
                            RefSymbol = int.Parse(symbolData[4]),
                            Type = int.Parse(symbolData[2]),
                        };
                        // Field 30 is optional. When it is empty, ExpDate is left unset. Otherwise
                        // it must match day/month/year hours:minutes exactly, and only the date
                        // part is kept in the same day/month/year form. Any other layout throws
                        // and skips the record.
                        if (symbolData[30] != "")
                        {
                            DateTime date = DateTime.ParseExact(symbolData[30], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                            symbolobj.ExpDate = date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        }

                        // Fields 18, 17 and 20 are parsed with long.Parse, so an empty or
                        // non-numeric value in any of them skips the record.
                        symbolobj.PriceOffset = long.Parse(symbolData[18]);
                        symbolobj.SpreadOffset = long.Parse(symbolData[17]);
                        symbolobj.AmountUnitId = long.Parse(symbolData[20]);
                        symbolobj.ParentId = pid;
                        // Flags here are set only by the exact text "1". Any other value,
                        // including empty, gives false.
                        symbolobj.Reqoutable = symbolData[22] == "1";
                        symbolobj.SymbolDesc = symbolData[25];
                        symbolobj.SpreadType = int.Parse(symbolData[26]);
                        symbolobj.HasPriv = symbolData[27] == "1";
                        symbolobj.JustClose = symbolData[28] == "1";
                        symbolobj.BuyOnly = symbolData[29] == "1";
                        symbolobj.TradingType = (MWSymbol.TrdaingTypeEnum)(int.Parse(symbolData[29]));
                        // Field 32 uses NumberStyles.Float with the invariant culture like the
                        // other prices, so the decimal separator must be a dot.
                        symbolobj.ClosePrice = decimal.Parse(symbolData[32], NumberStyles.Float, CultureInfo.InvariantCulture);
                        symbolobj.Commission = 0;

                        // Field 14 may be empty, which gives TickPip 0. Any other text must be a
                        // whole number or the record is skipped.
                        if (symbolData[14] == "")
                            symbolobj.TickPip = 0;
                        else
                            symbolobj.TickPip = long.Parse(symbolData[14]);

                        // Field 34 is read only when the record has at least 35 fields; shorter
                        // records keep IsDelivery as MWSymbol sets it.
                        if (symbolData.Length > 34)
                        {
                            symbolobj.IsDelivery = symbolData[34] == "1";
                        }
                        // Fields 38 and 39 are read without a length check, so a record needs at
                        // least 40 fields to be kept. The match with "True" is case-sensitive:
                        // "true" gives false. StopTradeAfterSeconds is kept as raw text.
                        symbolobj.StopTradeIfNoPrices = symbolData[38] == "True";
                        symbolobj.StopTradeAfterSeconds = symbolData[39];
                        // Only Type 1 records read the session fields 40 to 49, so such a record
                        // needs at least 50 fields. Other types leave these times and days as
                        // MWSymbol sets them.
                        if (symbolobj.Type == 1)
                        {

                            // The daily times go through GetdayTimeSpan. An empty or malformed
                            // value becomes 00:00 instead of skipping the record.
                            symbolobj.DailyCloseTime1 = GetdayTimeSpan(symbolData[40]);
                            symbolobj.DailyOpenTime1 = GetdayTimeSpan(symbolData[41]);
                            symbolobj.DailyCloseTime2 = GetdayTimeSpan(symbolData[42]); ;
                            symbolobj.DailyOpenTime2 = GetdayTimeSpan(symbolData[43]);
                            symbolobj.DailyCloseTime3 = GetdayTimeSpan(symbolData[44]);
                            symbolobj.DailyOpenTime3 = GetdayTimeSpan(symbolData[45]);
                            // Unlike the daily times, the weekly times use ParseExact directly. An
                            // empty or malformed field 46 or 47 throws and skips the record.
                            symbolobj.WeeklyOpenTime = DateTime.ParseExact(symbolData[46], "HH:mm", CultureInfo.InvariantCulture).TimeOfDay;
                            symbolobj.WeeklyCloseTime = DateTime.ParseExact(symbolData[47], "HH:mm", CultureInfo.InvariantCulture).TimeOfDay;
                            // Fields 48 and 49 are each stored twice, as both the weekly day and
                            // the day number, as raw text.
                            symbolobj.WeeklyOpenDay = symbolData[48];
                            symbolobj.WeeklyCloseDay = symbolData[49];
                            symbolobj.OpenDayNumber = symbolData[48];
                            symbolobj.CloseDayNumber = symbolData[49];
                        }
                        // Field 50 is an optional comma-separated list of chart values, numbered
                        // from 1. For example, "1.2,0.9,1.5" adds points (1, 1.2), (2, 0.9) and
                        // (3, 1.5). Any segment that fails to parse, such as the empty one after a
                        // trailing comma, throws and skips the whole record.
                        if (symbolData.Length >= 51 && !string.IsNullOrEmpty(symbolData[50]))
                        {
                            String[] points = symbolData[50].Split(',');
                            int j = 1;
                            foreach (String str in points)
                            {
                                Model model = new Model(j, Double.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture));
                                symbolobj.SimpleChartData.Add(model);
                                j++;
                            }

                            // The field was non-empty, so at least one point was added and Min has
                            // a value. In the example above, DataMinimum is 0.9.
                            symbolobj.DataMinimum = (double)symbolobj.SimpleChartData.Min(x => x.Value);
                        }
                        // Only "1" counts as trading on. Any other value, including empty or a
                        // record without field 51, gives false.
                        symbolobj.TradingStatus = symbolData.Length > 51 && symbolData[51] == "1";
                        symbolobj.SymbolIsClosed = symbolobj.SymbolIsLocked;
                        // Saved settings are looked up by Name, so visibility, favorites and sort
                        // indexes follow the symbol's name. When no row matches, IsDisplay stays
                        // true and the index fields keep their MWSymbol values.
                        var dbResult = VertexAppManager.Instance.DBConn.SelectSymbol(symbolobj.Name);
                        if (dbResult != null)
                        {
                            symbolobj.IsDisplay = dbResult.IsVisible;
                            symbolobj.FavoritIndex = dbResult.FavIndex;
                            symbolobj.AllIndex = dbResult.Index;
                            symbolobj.GroupingIndex = dbResult.GroupingIndex;
                            symbolobj.IsFavorite = dbResult.IsFavorite;
                        }
                        // Reached only when every read above succeeded, so a symbol is either
                        // fully added or not added at all.
                        alSymbols.Add(symbolobj);
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and moves on to the next record; the skipped symbol
                        // does not appear in the buffer.
                        VertexAppManager.Instance.TrackError(ex);
                    }
                }

                // The buffer is set once, after every record has been tried. OrderBy uses the
                // default string comparer, which follows the current culture, and it keeps records
                // with equal names in their arrival order.
                VertexAppManager.Instance.DataBuffer.SetSymbolsBuffer(alSymbols.OrderBy(x => x.Name).ToList(), true);
                // Both branches queue their screen work after the menu rebuild. If that lambda is
                // waiting on PopAsync, this one can start before the menu is assigned.
                if (VertexAppManager.Instance.ClientService.isSilentLogin)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // A non-null QuoteViewModel means the quote page already exists, so its
                        // list is rebuilt from the new buffer. Otherwise the login flow is still
                        // showing, and its loading state is cleared.
                        if (VertexAppManager.Instance.QuoteViewModel != null)
                        {
                            VertexAppManager.Instance.QuotePage.BuildMW();
                        }
                        else
                        {
                            // During a silent login the new screen is reached by popping the
                            // current page, not by replacing MainPage.
                            await VertexAppManager.Instance.Navigation.PopAsync();
                            UserDialogs.Instance.HideLoading();
                            VertexAppManager.Instance.ClientService.LoginViewModel.Loading = false;
                            VertexAppManager.Instance.ClientService.LoginViewModel.LoadingMsg = "";
                        }
                        // The flyout may not exist yet during a silent login, so the account name
                        // is set only when it does.
                        if (VertexAppManager.Instance.FlyoutPage1Flyout != null)
                        {
                            VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);
                            // The users view is updated only when both its view model and its page
                            // exist.
                            if (VertexAppManager.Instance.UsersViewModel != null && VertexAppManager.Instance.UsersPage != null)
                            {
                                VertexAppManager.Instance.UsersViewModel.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);
                            }
                        }
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // Same check as in the silent branch: rebuild the quote list when it
                        // exists, otherwise leave the login screen.
                        if (VertexAppManager.Instance.QuoteViewModel != null)
                        {
                            VertexAppManager.Instance.QuotePage.BuildMW();
                        }
                        else
                        {
                            // Replaces the whole main page, and with it the login navigation
                            // stack, with a new navigation page rooted at FlyoutPage1.
                            Application.Current.MainPage = new NavigationPage(new FlyoutPage1());
                            UserDialogs.Instance.HideLoading();
                            VertexAppManager.Instance.ClientService.LoginViewModel.Loading = false;
                            VertexAppManager.Instance.ClientService.LoginViewModel.LoadingMsg = "";
                        }
                        // Sets the account name shown in the flyout from the buffer's current
                        // account once the main screen is in place.
                        VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);
                        if (VertexAppManager.Instance.UsersViewModel != null && VertexAppManager.Instance.UsersPage != null)
                        {
                            VertexAppManager.Instance.UsersViewModel.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);
                        }
                    });
                }
                // These lines run right after the main-thread work is queued, without waiting for
                // it. The requests can go out before the screen change is shown. A null
                // CurrentAccount throws here and ends in the catch below, after the symbols are
                // already stored.
                VertexAppManager.Instance.ClientService.RequestAllData = true;
                 GC.Collect(2,GCCollectionMode.Forced);                
                VertexAppManager.Instance.ClientService.GetComplementData(VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId);
                VertexAppManager.Instance.ClientService.GetSymbolsUnits();
            }
            catch (Exception p)
            {
                // Builds a new exception carrying only the original message, plus the device's
                // network access state and whether ClientService is null. The original type and
                // stack trace are not kept.
                Exception ex = new Exception(p.Message + "-----" + string.Format("connected to internet={0}------VertexAppManager.Instance.ClientService is null={1}",
                    Connectivity.NetworkAccess , VertexAppManager.Instance.ClientService == null));
                VertexAppManager.Instance.TrackError(ex);
            }

        }
        /// <summary>
        /// Converts an "HH:mm" field to a time of day. For example, "18:45" gives 18 hours 45
        /// minutes. An empty or malformed value, such as "25:00", gives 00:00, so callers never see
        /// a failure.
        /// </summary>
        private TimeSpan GetdayTimeSpan(string datestring)
        {
            try
            {
                // Empty or whitespace-only text gives 00:00. A null argument makes Trim throw, and
                // the catch below also returns 00:00.
                if (string.IsNullOrEmpty(datestring.Trim()))
                {
                    return new TimeSpan(0, 0, 0); 
                }
                // The untrimmed string is parsed with DateTimeStyles.None, so a value with spaces
                // around it, such as " 09:30", fails and returns 00:00.
                if (DateTime.TryParseExact(datestring, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dd))
                {
                    return dd.TimeOfDay;
                }
                else
                {
                    return new TimeSpan(0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Only thrown exceptions are logged here. Malformed text takes the else branch
                // above and returns 00:00 without any log entry.
                VertexAppManager.Instance.TrackError(ex);
                return new TimeSpan(0, 0, 0);
            }
        }
    }
}
