/*
 * Drives the logged-in app's market watch and customize page and checks what they show against the
 * server's symbol data, the phone's stored symbol rows (DBConn.SelectSymbol) and the in-memory
 * symbol buffer. Each test acts through Phone.InvokeOnMainThread, then hands app.WaitFor a
 * condition and a description of what it waits for. The private helpers at the end find rows in
 * the Syncfusion list views, where each market-watch row is bound to a KeyValuePair<long,
 * MWSymbol>, and read names, prices, stars and ticks from them. Hidden symbols, favourites and
 * order stay stored on the phone from one test to the next, so tests that change them change them
 * back before they end. Tests in the same xUnit collection never run in parallel, so they share
 * the one running app in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// The live market watch; customizing it (show or hide symbols, favourites, order);
    /// a symbol's details.
    /// </summary>
    [Collection("App")]
    public class QuotesTests
    {
        /// <summary>
        /// The fixture handed in by xUnit for the App collection; it logs in, waits on conditions
        /// and exposes the server's state.
        /// </summary>
        private readonly AppFixture app;

        public QuotesTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void TheMarketWatchShowsLivePricesInEitherModeByGroupAndSearchAndATapOpensTheSymbolsOptions()
        {
            app.LogIn("demo", "demo");
            // Turns the group tabs off first, so the watch lists every symbol whatever an earlier
            // test left on.
            Ungrouped();
            app.WaitFor(() => WatchNames().Contains("EURUSD"), "EURUSD in the market watch");
            // The server's symbol list supplies both EURUSD's spread here and, further down, the
            // members a group tab must show.
            var symbols = app.Server.State.Data.Symbols;
            var eurusd = symbols.Single(s => s.Name == "EURUSD");

            // The server moves EURUSD's price; its row shows the new bid and the ask a spread above it.
            app.Server.State.SetBid(eurusd.Id, 1.25m);
            // Prices<View> reads labels and buttons alike, so this holds in either mode. The bid
            // needs only to be within 0.01 of 1.25, but the gap must equal the server's Ask minus
            // Bid exactly: with a spread of 0.0002, the row must read about 1.25 and that plus
            // 0.0002.
            app.WaitFor(() => Prices<View>("EURUSD") is var p && p.Count == 2 && Math.Abs(p[0] - 1.25m) < 0.01m && p[1] - p[0] == eurusd.Ask - eurusd.Bid, "EURUSD's row at the new price");

            // With one-click trading on (as the app starts), the Simple segment shows the prices
            // beside the SELL and BUY buttons and the Advanced segment on the buttons; the choice is kept.
            Assert.True(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.IsOneClickTradingEnabled));
            // Index 0 is the Simple segment: the prices must move to labels, no button may carry
            // one, and the stored preference must read "false".
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuotePage.ModeSegmentControl.SelectedIndex = 0);
            app.WaitFor(() => Prices<Label>("EURUSD").Count == 2 && Prices<Button>("EURUSD").Count == 0 && App.ReadPreferences("IsAdvancedModeEnabled") == "false", "the simple rows");
            // Index 1 is the Advanced segment, the reverse of the check above, with the preference
            // stored as "true".
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuotePage.ModeSegmentControl.SelectedIndex = 1);
            app.WaitFor(() => Prices<Button>("EURUSD").Count == 2 && Prices<Label>("EURUSD").Count == 0 && App.ReadPreferences("IsAdvancedModeEnabled") == "true", "the advanced rows");

            // The grouping button brings the group tabs; a tab shows its group's symbols alone.
            Phone.InvokeOnMainThread(() => ((IButtonController)Ui.Find<ImageButton>(VertexAppManager.Instance.QuotePage, b => Grid.GetColumn(b) == 3)).SendClicked());
            // Exactly one selected group means the tabs have been built with one of them chosen.
            app.WaitFor(() => VertexAppManager.Instance.QuoteViewModel.SymbolGroupCollection.Count(g => g.IsSelected) == 1, "the group tabs");
            // An unselected tab is picked so that the tap below has to change the selection.
            var tab = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.SymbolGroupCollection.First(g => !g.IsSelected));
            Phone.InvokeOnMainThread(() => Ui.TapRow(VertexAppManager.Instance.QuotePage.FindByName<SfListView>("headerCollectionView"), row => Equals(row, tab)));
            // The expected members come from the server, not the screen: every symbol whose Parent
            // is the tab's GroupID, sorted by name, because only membership is checked and not
            // order.
            var group = symbols.Where(s => s.Parent == tab.GroupID).Select(s => s.Name).OrderBy(n => n).ToList();
            // Both conditions must hold at once, so a list that filters before the tab is marked
            // selected is not taken as done.
            app.WaitFor(() => tab.IsSelected && WatchNames().OrderBy(n => n).SequenceEqual(group), tab.Name + "'s symbols alone");

            // A search looks through every group and hides the tabs.
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(VertexAppManager.Instance.QuotePage).Text = "usd");
            // The search must find the same three names whichever tab is chosen, and
            // IsHeaderListExist must be false while the search text is set.
            app.WaitFor(() => WatchNames().OrderBy(n => n).SequenceEqual(new[] { "EURUSD", "GBPUSD", "XAUUSD" }) && !VertexAppManager.Instance.QuoteViewModel.IsHeaderListExist, "the USD symbols of every group");

            // Cleared, it gives back the tab's symbols and the tabs.
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(VertexAppManager.Instance.QuotePage).Text = "");
            // Clearing the text must bring back the same tab's symbols, not the full list, along
            // with the tabs.
            app.WaitFor(() => WatchNames().OrderBy(n => n).SequenceEqual(group) && VertexAppManager.Instance.QuoteViewModel.IsHeaderListExist, tab.Name + "'s symbols and the tabs again");

            // A tap on a row opens the symbol's options.
            TapQuote(group.First());
            app.WaitFor(() => Phone.VisiblePage is PopupLib.Popup.Base.BasePopup, "the quote's options");
            // The popup's Content is the symbol's options view, and its Symbol is the tapped
            // MWSymbol.
            var info = Phone.InvokeOnMainThread(() => (PopupLib.Popup.Symbols.SymbolMoreInfo)((PopupLib.Popup.Base.BasePopup)Phone.VisiblePage).Content);
            Assert.Equal(group.First(), ((MWSymbol)info.Symbol).Name);
            // The option keys must come in this order, each taken through Ui.Text, the same lookup
            // that gives the Details button's text in the next test.
            Assert.Equal(new[] { "Chart", "Trade", "Details", "CreateAlert", "Hide", "Favorite" }.Select(Ui.Text), info.Options.Keys);
        }

        [Fact]
        public void DetailsFromTheQuotePopupShowTheSymbolsTermsAndSessionsAsTheServerHoldsThem()
        {
            app.LogIn("demo", "demo");
            app.WaitFor(() => WatchNames().Contains("OIL"), "OIL in the market watch");
            var data = app.Server.State.Data;
            var oil = data.Symbols.Single(s => s.Name == "OIL");
            // The unit shown after the amounts is the description of the server unit whose Id is
            // the symbol's UnitId.
            var unit = data.Units.Single(u => u.Id == oil.UnitId).Desc;
            // A fixed-point format with ValidLotsLocation decimals: with 2 it is "F2", so a
            // MinAmount of 0.1 is expected as "0.10".
            var lots = "F" + data.ValidLotsLocation;

            TapQuote("OIL");
            app.WaitFor(() => Phone.VisiblePage is PopupLib.Popup.Base.BasePopup, "the quote's options");
            // The Details button is found by the same translated text that the options list uses
            // as its key.
            var details = Ui.Text("Details");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == details)));
            app.WaitFor(() => Phone.VisiblePage is SymbolsDetailsPage, "the symbol's details");

            // Labels in page order: name, description, the parent group's name (the symbol whose
            // Id is oil.Parent), the trade mode text, the digits as the negated PipLocation (-2
            // gives "2"), the amount limits with the unit, the weekly open and close with the day
            // number cast to DayOfWeek ("1" gives Monday), and the first break as start-end.
            var expected = new[]
            {
                oil.Name, oil.Description, data.Symbols.Single(s => s.Id == oil.Parent).Name, Ui.Text("FullTrade"), (-oil.PipLocation).ToString(),
                "Min: " + oil.MinAmount.ToString(lots, CultureInfo.InvariantCulture) + " " + unit, "Max: " + oil.MaxAmount.ToString(lots, CultureInfo.InvariantCulture) + " " + unit,
                (DayOfWeek)int.Parse(oil.OpenDay) + " " + oil.WeeklyOpen, (DayOfWeek)int.Parse(oil.CloseDay) + " " + oil.WeeklyClose, oil.Breaks[0] + "-" + oil.Breaks[1],
            };
            // Only visible labels with text are compared, in tree order; Assert.Equal on sequences
            // fails on an extra, missing or reordered label.
            Assert.Equal(expected, Phone.InvokeOnMainThread(() => Ui.All<Label>(Phone.VisiblePage).Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text)));
        }

        [Fact]
        public void CustomizeHidesASymbolFromTheMarketWatchAndShowsItAgain()
        {
            app.LogIn("demo", "demo");
            app.WaitFor(() => WatchNames().Contains("GBPUSD"), "GBPUSD in the market watch");

            OpenCustomize();
            // On the customize page a tap on a symbol's row toggles its tick; nothing changes
            // until Save.
            Phone.InvokeOnMainThread(() => Ui.TapRow(CustomizeList(), row => (row as MWSymbol)?.Name == "GBPUSD"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            // InMenu confirms the customize page has closed before the watch is read.
            app.WaitFor(() => AppFixture.InMenu && !WatchNames().Contains("GBPUSD"), "GBPUSD gone from the market watch");
            // The hide must reach the symbol's stored row on the phone, not just the list on
            // screen.
            Assert.False(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DBConn.SelectSymbol("GBPUSD").IsVisible));

            OpenCustomize();
            // A second tap and Save tick the symbol again, so later tests find it back in the
            // watch.
            Phone.InvokeOnMainThread(() => Ui.TapRow(CustomizeList(), row => (row as MWSymbol)?.Name == "GBPUSD"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            app.WaitFor(() => AppFixture.InMenu && WatchNames().Contains("GBPUSD"), "GBPUSD back in the market watch");
        }

        [Fact]
        public void FavoriteFromTheQuotePopupMakesAWatchlistThatHidingOnTheCustomizePageDrops()
        {
            app.LogIn("demo", "demo");
            Ungrouped();
            app.WaitFor(() => WatchNames().Contains("EURUSD") && WatchNames().Contains("GBPUSD"), "EURUSD and GBPUSD in the market watch");
            // Precondition: the buffered symbol starts out not a favourite, so the Watchlist tab
            // below can only come from this tap.
            Assert.False(Phone.InvokeOnMainThread(() => Buffered("EURUSD").IsFavorite));

            TapQuote("EURUSD");
            app.WaitFor(() => Phone.VisiblePage is PopupLib.Popup.Base.BasePopup, "the quote's options");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Favorite")));
            // Marking a favourite both adds the Watchlist tab and selects it, so the watch shows
            // the favourite alone.
            app.WaitFor(() => AppFixture.InMenu && HasWatchlistTab() && WatchNames().SequenceEqual(new[] { "EURUSD" }), "the Watchlist tab showing EURUSD alone");
            Assert.True(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DBConn.SelectSymbol("EURUSD").IsFavorite));

            // A symbol unticked on the customize page leaves the watch list too.
            OpenCustomize();
            Phone.InvokeOnMainThread(() => Ui.TapRow(CustomizeList(), row => (row as MWSymbol)?.Name == "EURUSD"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            // Unticking the favourite clears its favourite flag too, and with it the Watchlist
            // tab, leaving the full list.
            app.WaitFor(() => AppFixture.InMenu && !HasWatchlistTab() && WatchNames().Contains("GBPUSD") && !WatchNames().Contains("EURUSD"), "the full list without EURUSD and without a Watchlist tab");
            Assert.False(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DBConn.SelectSymbol("EURUSD").IsFavorite));

            OpenCustomize();
            Phone.InvokeOnMainThread(() => Ui.TapRow(CustomizeList(), row => (row as MWSymbol)?.Name == "EURUSD"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            // Ticking the symbol back shows it again but leaves the favourite flag off, as the
            // buffer check below confirms.
            app.WaitFor(() => AppFixture.InMenu && WatchNames().Contains("EURUSD"), "EURUSD back, not a favourite");
            Assert.False(Phone.InvokeOnMainThread(() => Buffered("EURUSD").IsFavorite));
        }

        [Fact]
        public void TheRowsStarMarksAFavouriteAndTappedAgainUnmarksIt()
        {
            app.LogIn("demo", "demo");
            Ungrouped();
            app.WaitFor(() => WatchNames().Contains("GBPUSD") && WatchNames().Contains("EURUSD") && !HasWatchlistTab(), "the full market watch");
            // The full list is kept so that the order-insensitive comparison after the star is
            // cleared has something to match.
            var before = Phone.InvokeOnMainThread(() => WatchNames());
            // The rows of the simple layouts carry the star.
            var mode = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuotePage.ModeSegmentControl.SelectedIndex);
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuotePage.ModeSegmentControl.SelectedIndex = 0);
            // Star returns null until the simple row has built its star button, so the wait also
            // covers the layout change.
            app.WaitFor(() => !VertexAppManager.Instance.QuoteViewModel.IsAdvancedModeEnabled && Star("GBPUSD") != null, "the simple market watch with its stars");

            // The star is the ImageButton whose CommandParameter is the row's pair; SendClicked
            // runs it as a press would.
            Phone.InvokeOnMainThread(() => ((IButtonController)Star("GBPUSD")).SendClicked());
            app.WaitFor(() => HasWatchlistTab() && WatchNames().SequenceEqual(new[] { "GBPUSD" }), "the Watchlist tab showing GBPUSD");
            Assert.True(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DBConn.SelectSymbol("GBPUSD").IsFavorite));

            // After the first click the row shown is the one under the Watchlist tab; clicking its
            // star again unmarks the symbol.
            Phone.InvokeOnMainThread(() => ((IButtonController)Star("GBPUSD")).SendClicked());
            app.WaitFor(() => !HasWatchlistTab() && WatchNames().OrderBy(n => n).SequenceEqual(before.OrderBy(n => n)), "the full market watch without a Watchlist tab");
            Assert.False(Phone.InvokeOnMainThread(() => Buffered("GBPUSD").IsFavorite));

            // Index 0 is the simple layout and any other index the advanced one, which is what the
            // wait below checks.
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuotePage.ModeSegmentControl.SelectedIndex = mode);
            app.WaitFor(() => VertexAppManager.Instance.QuoteViewModel.IsAdvancedModeEnabled == (mode != 0), "the first mode back");
        }

        [Fact]
        public void HideFromTheQuotePopupRemovesTheSymbolAndKeepsItHidden()
        {
            app.LogIn("demo", "demo");
            app.WaitFor(() => WatchNames().Contains("OIL"), "OIL in the market watch");

            TapQuote("OIL");
            app.WaitFor(() => Phone.VisiblePage is PopupLib.Popup.Base.BasePopup, "the quote's options");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Hide")));
            // Count > 0 keeps the wait from passing on an empty list while the watch is being
            // rebuilt.
            app.WaitFor(() => AppFixture.InMenu && WatchNames().Count > 0 && !WatchNames().Contains("OIL"), "OIL gone from the market watch");
            Assert.False(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DBConn.SelectSymbol("OIL").IsVisible));

            // The choice is kept on the phone: the next login's quotes come without OIL.
            app.LogIn("viewer", "viewer");
            app.WaitFor(() => WatchNames().Contains("GBPUSD"), "the viewer's market watch");
            Assert.DoesNotContain("OIL", Phone.InvokeOnMainThread(() => WatchNames()));

            // The customize page lists the hidden symbol unticked; ticking it shows it again.
            OpenCustomize();
            // TempIsDisplay is the customize page's tick; the hidden symbol is listed but starts
            // unticked.
            Assert.False(Phone.InvokeOnMainThread(() => Ui.Rows(CustomizeList()).OfType<MWSymbol>().Single(s => s.Name == "OIL").TempIsDisplay));
            Phone.InvokeOnMainThread(() => Ui.TapRow(CustomizeList(), row => (row as MWSymbol)?.Name == "OIL"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            app.WaitFor(() => AppFixture.InMenu && WatchNames().Contains("OIL"), "OIL back in the market watch");
        }

        [Fact]
        public void CustomizeSearchThatMatchesNothingShowsNoDataAndLeavingWithoutSaveKeepsTheWatch()
        {
            app.LogIn("demo", "demo");
            app.WaitFor(() => WatchNames().Contains("GBPUSD"), "GBPUSD in the market watch");
            var before = Phone.InvokeOnMainThread(() => WatchNames());

            OpenCustomize();
            // This tick is never saved; the checks after leaving the page prove it had no effect.
            Phone.InvokeOnMainThread(() => Ui.TapRow(CustomizeList(), row => (row as MWSymbol)?.Name == "GBPUSD"));
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(Phone.VisiblePage).Text = "usd");
            // DisplayItems is the list's filtered view, so this reads what the search leaves, not
            // every row.
            app.WaitFor(() => CustomizeList().DataSource.DisplayItems.OfType<MWSymbol>().Select(s => s.Name).OrderBy(n => n).SequenceEqual(new[] { "EURUSD", "GBPUSD", "XAUUSD" }), "the USD symbols alone");
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(Phone.VisiblePage).Text = "usdx");
            // A search with no match hides the list and shows the "No data" label in its place.
            app.WaitFor(() => Ui.Find<Label>(Phone.VisiblePage, l => l.Text == "No data").IsVisible && !CustomizeList().IsVisible, "No Data instead of the list");

            // BackCommand leaves the page without Save, dropping the unsaved tick.
            Phone.InvokeOnMainThread(() => ((CustomizeMWViewModel)Phone.VisiblePage.BindingContext).BackCommand.Execute(null));
            app.WaitFor(() => AppFixture.InMenu, "the market watch");
            // The watch must have the same names in the same order, and the buffered symbol must
            // still be displayed.
            Assert.Equal(before, Phone.InvokeOnMainThread(() => WatchNames()));
            Assert.True(Phone.InvokeOnMainThread(() => Buffered("GBPUSD").IsDisplay));
        }

        [Fact]
        public void TappingAGroupsTickClearsTheWholeGroupAndTappedAgainTicksIt()
        {
            app.LogIn("demo", "demo");
            app.WaitFor(() => WatchNames().Count > 1, "the market watch");
            OpenCustomize();
            // The first GroupResult row is a group header; its Items are that group's symbols.
            var group = Phone.InvokeOnMainThread(() => Ui.Rows(CustomizeList()).OfType<Syncfusion.DataSource.Extensions.GroupResult>().First());
            // The same MWSymbol objects are read again in the waits below, so their TempIsDisplay
            // reflects the taps directly.
            var symbols = group.Items.OfType<MWSymbol>().ToList();
            // Precondition: every symbol in the group starts ticked, which relies on earlier tests
            // restoring what they hid.
            Assert.True(symbols.All(s => s.TempIsDisplay));

            Phone.InvokeOnMainThread(() => Ui.Tap(GroupTick(group.Key)));
            // The header's tick image must also switch to the "NotSelected" file, not just the
            // symbols' flags.
            app.WaitFor(() => symbols.All(s => !s.TempIsDisplay) && ((FileImageSource)GroupTick(group.Key).Source).File == "NotSelected", "the group unticked");
            Phone.InvokeOnMainThread(() => Ui.Tap(GroupTick(group.Key)));
            app.WaitFor(() => symbols.All(s => s.TempIsDisplay) && ((FileImageSource)GroupTick(group.Key).Source).File == "Selected", "the group ticked again");

            // Leaves without saving, so the stored watch is unchanged.
            Phone.InvokeOnMainThread(() => ((CustomizeMWViewModel)Phone.VisiblePage.BindingContext).BackCommand.Execute(null));
            app.WaitFor(() => AppFixture.InMenu, "the market watch");
        }

        [Fact]
        public void UnselectAllEmptiesTheMarketWatchAndSelectAllFillsItAgain()
        {
            app.LogIn("demo", "demo");
            app.WaitFor(() => WatchNames().Count > 1, "the market watch");
            var before = Phone.InvokeOnMainThread(() => WatchNames());

            OpenCustomize();
            // Unselect All must untick every symbol and leave a button labelled Select All in its
            // place.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Unselect All")));
            Assert.True(Phone.InvokeOnMainThread(() => Ui.Rows(CustomizeList()).OfType<MWSymbol>().All(s => !s.TempIsDisplay)
                && Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Select All") != null));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            app.WaitFor(() => AppFixture.InMenu && WatchNames().Count == 0, "an empty market watch");

            // The page opened on an empty list refreshes the list after saving.
            OpenCustomize();
            // The page was opened on an empty watch; Select All and Save must still refill it with
            // every symbol, compared without regard to order.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Select All")));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            app.WaitFor(() => AppFixture.InMenu && WatchNames().OrderBy(n => n).SequenceEqual(before.OrderBy(n => n)), "every symbol back in the market watch");
        }

        [Fact]
        public void DraggingAQuoteReordersTheMarketWatchAndTheOrderIsKept()
        {
            app.LogIn("demo", "demo");
            Ungrouped();
            app.WaitFor(() => WatchNames().Count > 2, "the market watch");
            // Saving the customize page once gives every symbol its stored row, which the drop updates.
            OpenCustomize();
            // Saving with no change gives each symbol a stored row whose Index the drop below can
            // update.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            app.WaitFor(() => AppFixture.InMenu, "the market watch");
            var before = Phone.InvokeOnMainThread(() => WatchNames());

            var last = before.Last();
            Drag(last, before.First());
            // Dropping the last row on the first moves it to the front: from A, B, C, D the
            // expected order is D, A, B, C.
            var after = new[] { last }.Concat(before.Take(before.Count - 1)).ToList();
            // StoredOrder requires each symbol's stored Index to equal its new position, so the
            // screen and the database must agree.
            app.WaitFor(() => WatchNames().SequenceEqual(after) && StoredOrder(after), "the dragged order shown and stored");

            // Rebuilt after the customize page is saved, the list keeps the new order.
            OpenCustomize();
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Save")));
            app.WaitFor(() => AppFixture.InMenu && WatchNames().SequenceEqual(after) && StoredOrder(after), "the order kept after a rebuild");

            // Dropping D on the last row (C) puts it at the end again, which gives back A, B, C,
            // D.
            Drag(last, after.Last());
            app.WaitFor(() => WatchNames().SequenceEqual(before) && StoredOrder(before), "the first order back");

            // Beside a watchlist, a drop on the All tab stores the full list's order, not the watchlist's.
            TapQuote(before[1]);
            app.WaitFor(() => Phone.VisiblePage is PopupLib.Popup.Base.BasePopup, "the quote's options");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Favorite")));
            app.WaitFor(() => AppFixture.InMenu && HasWatchlistTab() && WatchNames().SequenceEqual(new[] { before[1] }), "the Watchlist tab");
            // The group with GroupID 99998 is the one this test treats as the All tab.
            var all = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.SymbolGroupCollection.Single(g => g.GroupID == 99998));
            Phone.InvokeOnMainThread(() => Ui.TapRow(VertexAppManager.Instance.QuotePage.FindByName<SfListView>("headerCollectionView"), row => Equals(row, all)));
            app.WaitFor(() => all.IsSelected && WatchNames().SequenceEqual(before), "the full list under All");
            Drag(last, before.First());
            // The drop under All must store the full list's order; the watchlist's single entry
            // must not set the indexes.
            app.WaitFor(() => WatchNames().SequenceEqual(after) && StoredOrder(after), "the order under All shown and stored");
        }

        /// <summary>
        /// Turns the group tabs off through their button, if a test left them on.
        /// </summary>
        private void Ungrouped()
        {
            // QuoteViewModel can still be null just after login, hence the ?. in the wait.
            app.WaitFor(() => VertexAppManager.Instance.QuoteViewModel?.CurrentListView != null, "the market watch");
            // The command is run only when grouping is on, and the wait then expects it off.
            if (Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.IsGroupingListEnabled))
            {
                Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel.ChangeGroupingCommand.Execute(null));
                app.WaitFor(() => !VertexAppManager.Instance.QuoteViewModel.IsGroupingListEnabled, "the market watch without group tabs");
            }
        }

        /// <summary>
        /// Taps the Quotes tab's customize (+) icon and waits for the customize page.
        /// </summary>
        private void OpenCustomize()
        {
            // The customize icon is the Image in grid column 5 that has a tap recognizer; Ui.Tap
            // fires it.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Image>(VertexAppManager.Instance.QuotePage,
                image => Grid.GetColumn(image) == 5 && image.GestureRecognizers.OfType<TapGestureRecognizer>().Any())));
            // Waiting for at least one symbol row lets callers tap rows right away.
            app.WaitFor(() => Phone.VisiblePage is CustomizeMWPage && Ui.Rows(CustomizeList()).OfType<MWSymbol>().Any(), "the customize page with its symbols");
        }

        /// <summary>
        /// Taps the market watch's row of this symbol.
        /// </summary>
        private static void TapQuote(string name)
        {
            // Symbol rows are bound to KeyValuePair<long, MWSymbol>; the row is picked by the
            // symbol's Name.
            Phone.InvokeOnMainThread(() => Ui.TapRow(VertexAppManager.Instance.QuoteViewModel.CurrentListView,
                row => row is KeyValuePair<long, MWSymbol> pair && pair.Value.Name == name));
        }

        /// <summary>
        /// The favourite star on the market watch's row of this symbol.
        /// </summary>
        private static ImageButton Star(string name)
        {
            // A symbol with no built row gives null rather than an exception, so waits can retry.
            var row = Row(name);
            return row == null ? null : Ui.Find<ImageButton>(row, button => button.CommandParameter is KeyValuePair<long, MWSymbol>);
        }

        /// <summary>
        /// The market watch's row of this symbol, if shown.
        /// </summary>
        private static ListViewItem Row(string name)
        {
            // Searches the ListViewItems in the list's visual container rather than the data, so a
            // symbol without a built item gives null.
            return Syncfusion.ListView.XForms.Control.Helpers.SfListViewHelper.GetVisualContainer(VertexAppManager.Instance.QuoteViewModel.CurrentListView).Children.OfType<ListViewItem>()
                .FirstOrDefault(item => item.BindingContext is KeyValuePair<long, MWSymbol> pair && pair.Value.Name == name);
        }

        /// <summary>
        /// The prices that the views of type T in the row of this symbol show, in order (bid, then ask).
        /// </summary>
        private static List<decimal> Prices<T>(string name) where T : View
        {
            var row = Row(name);
            var prices = new List<decimal>();
            // A missing row gives no prices, so a waiting condition fails and retries instead of
            // throwing.
            foreach (var view in row == null ? new List<T>() : Ui.All<T>(row))
            {
                // Text comes from a Label or a Button and is parsed with the invariant culture;
                // texts that are not numbers, such as the symbol's name or SELL and BUY, are
                // skipped, so "1.25000" adds 1.25 and "EURUSD" adds nothing.
                if (decimal.TryParse((view as Label)?.Text ?? (view as Button)?.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var price))
                {
                    prices.Add(price);
                }
            }
            return prices;
        }

        /// <summary>
        /// Holds the market watch's row of one symbol and drops it on the row of another.
        /// </summary>
        private static void Drag(string name, string onto)
        {
            Phone.InvokeOnMainThread(() =>
            {
                // Every built item's BindingContext is cast to a symbol pair below, so this
                // expects the container to hold symbol rows only.
                var rows = Syncfusion.ListView.XForms.Control.Helpers.SfListViewHelper.GetVisualContainer(VertexAppManager.Instance.QuoteViewModel.CurrentListView).Children.OfType<ListViewItem>().ToList();
                var from = rows.First(row => ((KeyValuePair<long, MWSymbol>)row.BindingContext).Value.Name == name);
                var to = rows.First(row => ((KeyValuePair<long, MWSymbol>)row.BindingContext).Value.Name == onto);
                // The drag must start on the source row before the drop on the target; the drop's
                // data package is empty, so only that started drag says which row moves.
                from.GestureRecognizers.OfType<DragGestureRecognizer>().First().SendDragStarting(from);
                to.GestureRecognizers.OfType<DropGestureRecognizer>().First().SendDrop(new DropEventArgs(new DataPackage().View));
            });
        }

        /// <summary>
        /// Whether each symbol's stored market-watch index is its place in names.
        /// </summary>
        private static bool StoredOrder(List<string> names)
        {
            // From D, A, B, C the stored indexes must be D 0, A 1, B 2, C 3; any mismatch gives
            // false.
            return names.Select((name, index) => VertexAppManager.Instance.DBConn.SelectSymbol(name).Index == index).All(same => same);
        }

        private static MWSymbol Buffered(string name)
        {
            // Single throws when the buffer holds no symbol of that name or more than one.
            return VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.Single(s => s.Name == name);
        }

        private static bool HasWatchlistTab()
        {
            // The favourite tests expect the group with GroupID 99999 to appear when a symbol is
            // marked and to vanish when none is.
            return VertexAppManager.Instance.QuoteViewModel.SymbolGroupCollection.Any(g => g.GroupID == 99999);
        }

        /// <summary>
        /// The tick image in the customize page's header of this group.
        /// </summary>
        private static Image GroupTick(object key)
        {
            // The header is matched by its GroupResult's Key with Equals, so the key captured
            // earlier still finds it after the list redraws.
            var header = Syncfusion.ListView.XForms.Control.Helpers.SfListViewHelper.GetVisualContainer(CustomizeList()).Children.OfType<GroupHeaderItem>()
                .First(item => Equals((item.BindingContext as Syncfusion.DataSource.Extensions.GroupResult)?.Key, key));
            return Ui.Find<Image>(header, image => image.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        private static SfListView CustomizeList()
        {
            // The first SfListView on the visible page, so it works only while the customize page
            // is showing.
            return Ui.Find<SfListView>(Phone.VisiblePage);
        }

        /// <summary>
        /// The names of the symbols the market watch shows.
        /// </summary>
        private static List<string> WatchNames()
        {
            // The view model or its list can be missing right after login; an empty list then lets
            // waits keep polling.
            var list = VertexAppManager.Instance.QuoteViewModel?.CurrentListView;
            if (list == null)
            {
                return new List<string>();
            }
            // Ui.Rows gives the bound row objects; only symbol pairs are kept, so rows of other
            // kinds are skipped.
            return Ui.Rows(list).OfType<KeyValuePair<long, MWSymbol>>().Select(row => row.Value.Name).ToList();
        }
    }
}
