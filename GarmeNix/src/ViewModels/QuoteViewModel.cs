/*
 * Drives the market-watch quote list. It holds the bindable state behind the quote page and builds
 * the filter and sort that the SfListView in CurrentListView applies to the shared symbol buffer.
 * It also handles row actions: favoriting, hiding, charting, alerts, trade pages and one-click buy
 * and sell orders. Type 1 buffer entries are the rows and Type 2 entries are the groups, joined
 * through ParentId; SymbolGroupCollection feeds the group bar, where a Watchlist entry with
 * GroupID 99999 selects favorites. Tapping a row stores it in the symbol property, which the
 * parameterless commands act on, while swipe and button commands receive the row's key/value pair.
 * Favorite and visibility changes go to the local SQLite symbol table before the list is
 * refiltered or rebuilt, and QuotePage and CurrentListView are dereferenced without checks, so
 * both must be set first.
 */
using FFImageLoading;
using PopupLib.Popup.Symbols;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using ListView = Syncfusion.ListView.XForms.SfListView;
using Syncfusion.DataSource;
using Syncfusion.XForms.ComboBox;
using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;
using Syncfusion.ListView.XForms;
using GarmeNix.Responses;
using GarmeNix.Views.AddTradesPage;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Plugin.FirebasePushNotification;
using System.ComponentModel;
using GarmeNix.Models;
using Xamarin.Forms.PlatformConfiguration;
using Application = Xamarin.Forms.Application;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;


namespace GarmeNix.ViewModels
{
    public class QuoteViewModel : BaseViewModel
    {
        /// <summary>
        /// The list whose DataSource receives the Filter and SortDescriptors chosen by the search
        /// methods; the search and favorite handlers dereference it directly, so it must be
        /// assigned before any of them runs.
        /// </summary>
        public ListView CurrentListView;

        #region Properties
        private bool _isDrawerOpen;

        /// <summary>
        /// Opened when a row is tapped, just before the options popup appears, and set back to
        /// false by most actions once they have done their work.
        /// </summary>
        public bool IsDrawerOpen
        {
            get { return _isDrawerOpen; }
            set { SetProperty(ref _isDrawerOpen, value); }
        }

        private ImageSource _OneClickImage;

        public ImageSource OneClickImage
        {
            get { return _OneClickImage; }
            set { SetProperty(ref _OneClickImage, value); }
        }

        private Color _oriantationColor;

        public Color OriantationColor
        {
            get { return _oriantationColor; }
            set { SetProperty(ref _oriantationColor, value); }
        }
        private bool _isFilter;

        public bool IsFilter
        {
            get { return _isFilter; }
            set { SetProperty(ref _isFilter, value); }
        }

        private bool _isOriantation;

        public bool IsOriantation
        {
            get { return _isOriantation; }
            set { SetProperty(ref _isOriantation, value); }
        }

        private Color _filterColor = Color.FromHex("#FFFFFF");

        public Color FilterColor
        {
            get { return _filterColor; }
            set { SetProperty(ref _filterColor, value); }
        }
        private bool _isPopupVisible;

        public bool IsPopupVisible
        {
            get { return _isPopupVisible; }
            set { SetProperty(ref _isPopupVisible, value); }
        }
        private string _spread;
        public string Spread
        {
            get { return _spread; }
            set
            {
                SetProperty(ref _spread ,value); 
            }

        }
        private decimal _contractSize;
        public decimal ContractSize
        {
            get { return _contractSize; }
            set
            {
                SetProperty(ref _contractSize ,value); 
            }

        }
        private decimal _symbolCommission;
        public decimal SymbolCommission
        {
            get { return _symbolCommission; }
            set
            {
                SetProperty(ref _symbolCommission, value); 
            }

        }
        private string _maxWithUnit;
        public string MaxWithUnit
        {
            get { return _maxWithUnit; }
            set
            {
                SetProperty(ref _maxWithUnit, value); 
            }

        }
        private string _minWithUnit;
        public string MinWithUnit
        {
            get { return _minWithUnit; }
            set
            {
                SetProperty(ref _minWithUnit, value); 
            }

        }
        private decimal _maxAmount;
        public decimal MaxAmount
        {
            get { return _maxAmount; }
            set
            {
                SetProperty(ref _maxAmount, value); 
            }

        }
        string symbolDesc;
        public string SymbolDesc
        {
            get { return symbolDesc; }
            set
            {
                SetProperty(ref symbolDesc, value); 
            }
        }
        private decimal _minAmount;
        public decimal MinAmount
        {
            get { return _minAmount; }
            set
            {
                SetProperty(ref _minAmount, value); 
            }

        }
        private string _expiryDate;
        public string ExpiryDate
        {
            get { return _expiryDate; }
            set
            {
                SetProperty(ref _expiryDate, value); 
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value); 
            }

        }
        /// <summary>
        /// Each of the three filter methods reads this for every item it is asked about: when it is
        /// null or empty the group or favorite condition applies, otherwise that condition is
        /// dropped and any displayed symbol whose Name contains the text, ignoring case, passes.
        /// </summary>
        private string _symbolSearchText;
        public string SymbolSearchText
        {
            get { return _symbolSearchText; }
            set
            {
                SetProperty(ref _symbolSearchText ,value); 
            }

        }

        private bool _isOneClickTradingEnabled;

        public bool IsOneClickTradingEnabled
        {
            get
            {
                return _isOneClickTradingEnabled;
            }

            set
            {
                // Collapses the information box first, so assigning this property requires
                // QuotePage to be set already.
                QuotePage.informationBox.MainExpander.IsExpanded = false;
                // The icon resource name is chosen from the incoming value before the value itself
                // is stored.
                SwitchOneClickImageSource = value == true ? "oneclickselected" : "oneclickunselected";
                SetProperty(ref _isOneClickTradingEnabled, value);
                // While the quote page is still in its first opening the list template is left
                // alone; afterwards the list is switched for the new one-click flag combined with
                // the current advanced-mode flag.
                if (!QuotePage.IsFirstTimeMWOpenned)
                {
                    SetListView(value, IsAdvancedModeEnabled);
                }
            }
        }

        /// <summary>
        /// Forwards to the quote page held on VertexAppManager rather than to QuotePage, passing
        /// the one-click flag first and the advanced flag second.
        /// </summary>
        void SetListView(bool value, bool isAdvanced)
        {
            VertexAppManager.Instance.QuotePage.SetListView(value, isAdvanced);
        }

        private string _switchOneClickImageSource;

        public string SwitchOneClickImageSource
        {
            get
            {
                return _switchOneClickImageSource;
            }

            set
            {
                SetProperty(ref _switchOneClickImageSource, value);
            }
        }

        private string _enabledGroupingImageSource;

        public string EnabledGroupingImageSource
        {
            get
            {
                return _enabledGroupingImageSource;
            }

            set
            {
                SetProperty(ref _enabledGroupingImageSource, value);
            }
        }

        private string _oneClickTradingAmount;

        /// <summary>
        /// Text of the one-click trade size, reloaded from the OneClickTradingAmount preference
        /// whenever one-click is toggled; ExecuteBuy and ExecuteSell parse it with decimal.Parse on
        /// every check, so it must hold a number.
        /// </summary>
        public string OneClickTradingAmount
        {
            get
            {
                return _oneClickTradingAmount;
            }

            set
            {
                SetProperty(ref _oneClickTradingAmount, value);
            }
        }

        private bool _isAdvancedModeEnabled;

        /// <summary>
        /// Driven by the segment control through UpdateModeView: index 0 clears it and any other
        /// index sets it.
        /// </summary>
        public bool IsAdvancedModeEnabled
        {
            get
            {
                return _isAdvancedModeEnabled;
            }
            set
            {
                SetProperty(ref _isAdvancedModeEnabled, value);
            }
        }

        private ObservableCollection<SfSegmentItem> segmantItems = new ObservableCollection<SfSegmentItem>();

        /// <summary>
        /// Filled once in the constructor with the localized Simple and Advanced items, in that
        /// order, which is what makes index 0 mean simple mode.
        /// </summary>
        public ObservableCollection<SfSegmentItem> SegSource { get; set; }

        private bool _isGroupingListEnabled;

        public bool IsGroupingListEnabled
        {
            get
            {
                return _isGroupingListEnabled;
            }
            set
            {
                // The grouping icon name follows the new value in the same way as the one-click
                // icon does.
                EnabledGroupingImageSource = value == true ? "groupselected" : "groupunselected";
                SetProperty(ref _isGroupingListEnabled, value);
            }
        }

        private bool _isGroupingListExist;

        /// <summary>
        /// Tells whether the group bar is in use; ExecuteQuoteSearch copies it into
        /// IsHeaderListExist when no search text is set, and the favorite handlers turn it on while
        /// any favorite remains and off when the Watchlist entry is dropped outside grouping mode.
        /// </summary>
        public bool IsGroupingListExist
        {
            get
            {
                return _isGroupingListExist;
            }

            set
            {
                SetProperty(ref _isGroupingListExist, value);
            }
        }

        private bool _isHeaderListExist;

        public bool IsHeaderListExist
        {
            get
            {
                return _isHeaderListExist;
            }

            set
            {
                SetProperty(ref _isHeaderListExist, value);
            }
        }

        /// <summary>
        /// Rebuilt from SymbolsBuffer on every read, so each access is a full pass over the buffer.
        /// It keeps Type 1 entries that are visible, used and displayed, excluding Id 1; the same
        /// conditions open every filter method below.
        /// </summary>
        public IList<KeyValuePair<long, MWSymbol>> Symbols
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Where(symbol => symbol.Value.Type == 1 && symbol.Value.IsVisible && symbol.Value.IsUsed && symbol.Value.IsDisplay && symbol.Value.Id != 1).ToList();
            }
        }

        /// <summary>
        /// Type 2 entries are the groups; a row belongs to a group when its ParentId equals the
        /// group's Id.
        /// </summary>
        public IList<KeyValuePair<long, MWSymbol>> SymbolGroups
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Where(symbol => symbol.Value.Type == 2).ToList();
            }
        }

        private ObservableCollection<SymbolGroupModel> _symbolGroupCollection = new ObservableCollection<SymbolGroupModel>();

        /// <summary>
        /// Entries of the group bar. The favorite handlers put the Watchlist entry (GroupID 99999)
        /// at index 0, and both CheckWatchlistGroupExist and the before-toggle flags look only at
        /// that index; outside grouping mode the handlers build it as Watchlist plus All (GroupID
        /// 99998).
        /// </summary>
        public ObservableCollection<SymbolGroupModel> SymbolGroupCollection
        {
            get
            {
                return _symbolGroupCollection;
            }
            set
            {
                SetProperty(ref _symbolGroupCollection, value);
            }
        }

        /// <summary>
        /// The getter reads the shared flag on VertexAppManager, while the setter stores into
        /// _isCartVisible through SetProperty, so bindings read back the manager's flag rather than
        /// the value assigned here.
        /// </summary>
        public bool IsCartVisible
        {
            get { return VertexAppManager.Instance.IsCartVisible; }
            set
            {
                SetProperty(ref _isCartVisible, value);
            }
        }

        private bool _isListEmpty;

        /// <summary>
        /// Set at the end of every search method from IsPageLoaded and SymbolSearchText;
        /// ExecuteGroupedQoutedSearch spells out the cases.
        /// </summary>
        public bool IsListEmpty
        {
            get
            {
                return _isListEmpty;
            }

            set
            {
                SetProperty(ref _isListEmpty, value);
            }
        }

        private bool _isPageLoaded;

        public bool IsPageLoaded
        {
            get
            {
                return _isPageLoaded;
            }

            set
            {
                SetProperty(ref _isPageLoaded, value);
            }
        }

        private bool _isCartVisible;
        public QuoteView QuotePage { get; internal set; }
        /// <summary>
        /// The constructor assigns this only while VertexAppManager holds no QuoteViewModel yet, so
        /// an instance built after that leaves it null; QuoteSearchCommand1 is assigned on every
        /// construction.
        /// </summary>
        public Command QuoteSearchCommand { get; }
        public Command FocusedCommand { get; }
        public Command QuoteSearchCommand1 { get; }
        public IAsyncCommand<ItemTappedEventArgs> QuotesTapCommand { get; }
        /// <summary>
        /// Expression-bodied commands like this one create a new Command object on each read of the
        /// property.
        /// </summary>
        public Command MenuCommand => new Command(OpenMenuAsync);
        public Command FavoriteCommand { get; }
        /// <summary>
        /// The favorite, buy and sell buttons pass the row's key/value pair; buy and sell unwrap
        /// its Value, while favorite hands the whole pair to AddSymbolToFavoriteCommand1.
        /// </summary>
        public Command FavoriteButtonCommand => new Command<KeyValuePair<long, MWSymbol>>((symbol) => FavoriteAsync(symbol));
        public Command BuyButtonCommand => new Command<KeyValuePair<long, MWSymbol>>((symbol) => ExecuteBuy(symbol.Value));
        public Command SellButtonCommand => new Command<KeyValuePair<long, MWSymbol>>((symbol) => ExecuteSell(symbol.Value));
        public Command CustomizeSymbolsCommand => new Command(CustomizeMW);
        public Command CloseDrawerCommand => new Command(CloseDrawerAsync);

        public Command OpenSymbolTradeCommand { get; }
        public Command OpenSymbolTradeCommand1 { get; }
        public Command AddSymbolToFavoriteCommand { get; }
        public Command AddSymbolToFavoriteCommand1 { get; }
        public Command OpenSymbolChartCommand { get; }
        public Command OpenSymbolChartCommand1 { get; }
        public Command OpenSymbolTradeCommand2 { get; }
        public Command HideSymbolCommand { get; }
        public Command HideSymbolCommand1 { get; }
        public Command SelectModeCommand { get; }
        public Command OpenAlertCommand { get; }
        public Command OpenCartCommand { get; }
        public Command SwitchOneClickMWCommand { get; }
        public Command ChangeGroupingCommand { get; }
        public Command OpenDetailsPageCommand { get; }

        /// <summary>
        /// ExecuteBuy and ExecuteSell return without action for the symbol held in Value;
        /// UpdateModeView resets it to key -1 with a null Value when the mode changes.
        /// </summary>
        internal KeyValuePair<long, MWSymbol> SwipedSymbol;
        MWSymbol _mwsymbol;
        /// <summary>
        /// The row last tapped, set by ItemSelectionChanged; the parameterless commands and the
        /// popup actions act on whatever it holds at the moment they run.
        /// </summary>
        public MWSymbol symbol
        {
            get
            {
                return _mwsymbol;
            }

            set
            {
                SetProperty(ref _mwsymbol, value);
            }
        }

        /// <summary>
        /// Group whose rows FilterGroupedQuotes lets through; the favorite handlers also use it to
        /// re-select the same group after SymbolGroupCollection is rebuilt.
        /// </summary>
        private long SelectedGroupID;

        public bool firstTimeAfterLogin = true;

        /// <summary>
        /// When false, one-click buy and sell return without placing an order, once the disclaimer
        /// check has passed.
        /// </summary>
        internal bool EnableClick = true;

        #endregion

        /// <summary>
        /// Wires each command to its handler; commands created here keep one instance for the life
        /// of the view model, unlike the expression-bodied ones above.
        /// </summary>
        public QuoteViewModel()
        {
            SegSource = new ObservableCollection<SfSegmentItem>
            {
                new SfSegmentItem(){Text = LocalizationResourceManager.Current.GetValue("Simple")},
                new SfSegmentItem(){Text = LocalizationResourceManager.Current.GetValue("Advanced")},
            };

            if (VertexAppManager.Instance.QuoteViewModel == null)
                QuoteSearchCommand = new Command(() => ExecuteQuoteSearch());

            QuoteSearchCommand1 = new Command(() =>
            {
                ExecuteQuoteSearch();
            });

            // ItemData is unboxed straight to KeyValuePair<long, MWSymbol>, so the list must be
            // bound to such pairs or a tap throws InvalidCastException.
            QuotesTapCommand = new AsyncCommand<ItemTappedEventArgs>(query => ItemSelectionChanged((KeyValuePair<long, MWSymbol>)query.ItemData));
            // Command(Action) binds the parameterless overloads, which act on the tapped symbol
            // property, while the Command<object> handlers receive the swiped row's pair.
            OpenSymbolTradeCommand = new Command(ExecuteOpenSymbolTrade);
            AddSymbolToFavoriteCommand = new Command(ExecuteAddSymbolToFavorite);
            AddSymbolToFavoriteCommand1 = new Command<object>(ExecuteAddSymbolToFavorite1);
            OpenSymbolChartCommand = new Command<object>(ExecuteOpenSymbolChart);
            OpenSymbolChartCommand1 = new Command<object>(ExecuteOpenSymbolChart1);
            OpenSymbolTradeCommand2 = new Command<object>(ExecuteOpenSymbolTrade1);
            // Resolves to the object overload of ExecuteHideSymbol, which ignores its argument and
            // hides the tapped symbol; HideSymbolCommand1 unwraps the pair instead.
            HideSymbolCommand = new Command<object>(ExecuteHideSymbol);
            HideSymbolCommand1 = new Command<object>(ExecuteHideSymbol1);
            OpenAlertCommand = new Command(ExecuteOpenAlert);
            OpenCartCommand = new Command(ExecuteOpenCart);
            SwitchOneClickMWCommand = new Command<object>(ExecuteSwitchOneClickMW);
            ChangeGroupingCommand = new Command<object>(ExecuteChangeGrouping);
            OpenDetailsPageCommand = new Command(OpenDetailsPage);
            SelectModeCommand = new Command<SelectionChangedEventArgs>(ExecuteSelectMode);

            var theme = Xamarin.Essentials.AppInfo.RequestedTheme;
        }


        public void CloseDrawerAsync()
        {
            IsDrawerOpen = false;
        }

        public void OpenMenuAsync()
        {
            QuotePage.informationBox.MainExpander.IsExpanded = false;
            VertexAppManager.Instance.FlyoutPage1.IsPresented = true;
        }

        public override void OnCallBack()
        {

        }

        /// <summary>
        /// Builds the details page from the tapped symbol; the drawer is closed only after the push
        /// has completed.
        /// </summary>
        public async void OpenDetailsPage()
        {
            await VertexAppManager.Instance.Navigation.PushAsync(new SymbolsDetailsPage(symbol), false);
            IsDrawerOpen = false;
        }

        /// <summary>
        /// Looks up the cart position whose Id is stored in the CartPositionID preference. With a
        /// new-delivery server it asks the client service for that symbol's delivery items instead
        /// of navigating; otherwise it pushes CartPage. A stored Id with no matching position does
        /// nothing, and a non-numeric value makes Convert.ToInt64 throw.
        /// </summary>
        private async void ExecuteOpenCart()
        {
            var CartPositionID = App.ReadPreferences("CartPositionID");
            if (!string.IsNullOrEmpty(CartPositionID))
            {
                // LastOrDefault keeps the latest buffer entry if the same Id appears more than
                // once.
                var cartPosition = VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(x => x.Id == Convert.ToInt64(CartPositionID)).LastOrDefault();
                if (cartPosition != null)
                {
                    // No page is pushed in this branch; the position is stored on
                    // DataBuffer.DeliveryOrder with isFixing cleared before the delivery items are
                    // requested for its symbol.
                    if (VertexAppManager.Instance.SelectedServer.isNewDelivery)
                    {
                        VertexAppManager.Instance.DataBuffer.isFixing = false;
                        VertexAppManager.Instance.DataBuffer.DeliveryOrder = cartPosition;
                        VertexAppManager.Instance.ClientService.GetSymbolDeliveryItems(cartPosition.SymbolId);
                    }
                    else
                    {
                        await VertexAppManager.Instance.Navigation.PushAsync(new CartPage(cartPosition), false);
                    }

                }
            }
            else
            {
                // A missing or empty preference counts as an empty cart: a toast is shown and a
                // journal line with the user name and account is written.
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("CartIsEmpty"), true, false);
                App.SaveInJournal(
                    $"The cart is empty for " +
                    $"{VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: " +
                    $"{VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
            }
        }

        /// <summary>
        /// Flips IsFilter at once, then toggles grouping on the main thread; any exception reaching
        /// the catch is swallowed.
        /// </summary>
        private async void ExecuteChangeGrouping(object obj)
        {
            QuotePage.informationBox.MainExpander.IsExpanded = false;
            try
            {
                IsFilter = !IsFilter;
                // The Task.Run body runs on a pool thread, so the IsMainThread branch is normally
                // not taken and the work is posted with BeginInvokeOnMainThread. The await ends
                // once the work is queued, not once it has run, and exceptions inside the posted
                // callback never reach the catch here.
                await Task.Run(() =>
                {
                    if (MainThread.IsMainThread)
                    {
                        AddGroupingBarInView();
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() => { AddGroupingBarInView(); });
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Toggles grouping, saves the new value as lower-case text under IsGroupingListEnabled,
        /// then rebuilds the list through QuotePage.BuildMW.
        /// </summary>
        private void AddGroupingBarInView()
        {
            IsGroupingListEnabled = !IsGroupingListEnabled;
            App.SavePreferences("IsGroupingListEnabled", IsGroupingListEnabled.ToString().ToLower());
            QuotePage.BuildMW();
        }

        /// <summary>
        /// Flips IsOriantation, then posts the one-click switch to the main thread in the same way
        /// as ExecuteChangeGrouping; errors are swallowed.
        /// </summary>
        private async void ExecuteSwitchOneClickMW(object obj)
        {
            QuotePage.informationBox.MainExpander.IsExpanded = false;
            IsOriantation = !IsOriantation;
            try
            {
                await Task.Run(() =>
                {
                    if (MainThread.IsMainThread)
                    {
                        UpdateMWView();
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() => { UpdateMWView(); });
                    }
                });
            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// While the FirstTimeOneClickTradingDisclaimer preference reads "true" in any letter case,
        /// one-click can only be switched off here; switching it on pushes
        /// OneClickTradingDisclaimerPage and leaves the flag unchanged. Otherwise the flag toggles
        /// freely.
        /// </summary>
        private void UpdateMWView()
        {
            if (String.Equals(App.ReadPreferences("FirstTimeOneClickTradingDisclaimer"), "true", StringComparison.OrdinalIgnoreCase))
            {
                if (IsOneClickTradingEnabled)
                {
                    // Every toggle also reloads OneClickTradingAmount from preferences and stores
                    // the new flag as lower-case text; the property setter swaps the list template
                    // as well.
                    IsOneClickTradingEnabled = !IsOneClickTradingEnabled;
                    OneClickTradingAmount = App.ReadPreferences("OneClickTradingAmount");
                    App.SavePreferences("IsOneClickTradingEnabled", IsOneClickTradingEnabled.ToString().ToLower());
                }
                else
                {
                    // The push is not awaited, so this method returns before the disclaimer page
                    // appears.
                    VertexAppManager.Instance.Navigation.PushAsync(new OneClickTradingDisclaimerPage());
                }
            }
            else
            {
                IsOneClickTradingEnabled = !IsOneClickTradingEnabled;
                OneClickTradingAmount = App.ReadPreferences("OneClickTradingAmount");
                App.SavePreferences("IsOneClickTradingEnabled", IsOneClickTradingEnabled.ToString().ToLower());
            }
        }

        /// <summary>
        /// Refuses with a toast when QuotePage has no alert symbols. The AlertPage is created once
        /// and kept on VertexAppManager; later calls refresh it with UpdatePage, push it again and
        /// then point its combo box at the tapped symbol.
        /// </summary>
        private async void ExecuteOpenAlert()
        {
            IsDrawerOpen = false;
            if (QuotePage.AlertsSymbols.Count == 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSymbols"), true, false);
                App.SaveInJournal($"No symbols for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (VertexAppManager.Instance.AlertPage == null)
            {
                VertexAppManager.Instance.AlertPage = new AlertPage(symbol);
                await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AlertPage, false);
            }
            else
            {
                VertexAppManager.Instance.AlertPage.AlertViewModel.UpdatePage();
                if (symbol == null)
                {
                    // With no tapped symbol, waits half a second after UpdatePage before pushing
                    // the page.
                    await Task.Delay(500);
                }
                await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AlertPage, false);
                VertexAppManager.Instance.AlertPage.SymbolsCombo.SelectedItem = symbol;
            }
            return;
        }

        /// <summary>
        /// Ignored during the quote page's first opening, as in the one-click setter; otherwise the
        /// selected index is handed to UpdateModeView on the main thread, as in
        /// ExecuteChangeGrouping.
        /// </summary>
        private async void ExecuteSelectMode(SelectionChangedEventArgs obj)
        {
            if (QuotePage.IsFirstTimeMWOpenned)
                return;

            await Task.Run(() =>
            {
                if (MainThread.IsMainThread)
                {
                    UpdateModeView(obj.Index);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => { UpdateModeView(obj.Index); });
                }
            });
        }
        /// <summary>
        /// Index 0 means simple mode and any other index advanced mode. The swiped symbol is
        /// cleared so an earlier swipe no longer blocks one-click taps, the choice is persisted as
        /// lower-case text, and the list template is swapped.
        /// </summary>
        private void UpdateModeView(int selectedIndex)
        {
            IsAdvancedModeEnabled = selectedIndex != 0;
            SwipedSymbol = new KeyValuePair<long, MWSymbol>(-1, null);
            App.SavePreferences("IsAdvancedModeEnabled", IsAdvancedModeEnabled.ToString().ToLower());
            SetListView(IsOneClickTradingEnabled, IsAdvancedModeEnabled);
        }

        /// <summary>
        /// Used by the Hide option of the row popup. Hiding also clears the favorite flag. The
        /// symbol's stored row is then inserted or updated with its visibility, favorite flag and
        /// all three ordering indexes and committed, and the list is rebuilt by the quote page held
        /// on VertexAppManager.
        /// </summary>
        private void ExecuteHideSymbol(MWSymbol symbol)
        {
            symbol.IsDisplay = false;
            symbol.IsFavorite = false;
            SqliteDB.SymbolDB symbolDB = VertexAppManager.Instance.DBConn.SelectSymbol(
                symbol.Name
            );
            // No stored row for this name yet, so one is created from the in-memory symbol's
            // current values.
            if (symbolDB == null)
            {
                symbolDB = new SqliteDB.SymbolDB
                {
                    IsVisible = symbol.IsDisplay,
                    SymbolName = symbol.Name,
                    Index = symbol.AllIndex,
                    GroupingIndex = symbol.GroupingIndex,
                    FavIndex = symbol.FavoritIndex,
                    IsFavorite = symbol.IsFavorite
                };
                VertexAppManager.Instance.DBConn.db.Insert(symbolDB);
            }
            else
            {
                symbolDB.IsVisible = symbol.IsDisplay;
                symbolDB.Index = symbol.AllIndex;
                symbolDB.GroupingIndex = symbol.GroupingIndex;
                symbolDB.FavIndex = symbol.FavoritIndex;
                symbolDB.IsFavorite = symbol.IsFavorite;
                VertexAppManager.Instance.DBConn.db.Update(symbolDB);
            }
            VertexAppManager.Instance.DBConn.db.Commit();
            VertexAppManager.Instance.QuotePage.BuildMW();
        }

        /// <summary>
        /// Swipe version: unwraps the row's pair and closes the drawer. Unlike the popup version it
        /// writes only visibility, the overall Index and the favorite flag, leaving GroupingIndex
        /// and FavIndex untouched on update and unset on insert.
        /// </summary>
        private void ExecuteHideSymbol1(object obj)
        {
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;

            symbol.IsDisplay = false;
            symbol.IsFavorite = false;
            IsDrawerOpen = false;
            SqliteDB.SymbolDB symbolDB = VertexAppManager.Instance.DBConn.SelectSymbol(
                symbol.Name
            );
            if (symbolDB == null)
            {
                symbolDB = new SqliteDB.SymbolDB
                {
                    IsVisible = symbol.IsDisplay,
                    SymbolName = symbol.Name,
                    Index = symbol.AllIndex,
                    IsFavorite = symbol.IsFavorite
                };
                VertexAppManager.Instance.DBConn.db.Insert(symbolDB);
            }
            else
            {
                symbolDB.IsVisible = symbol.IsDisplay;
                symbolDB.Index = symbol.AllIndex;
                symbolDB.IsFavorite = symbol.IsFavorite;
                VertexAppManager.Instance.DBConn.db.Update(symbolDB);
            }
            VertexAppManager.Instance.DBConn.db.Commit();
            VertexAppManager.Instance.QuotePage.BuildMW();
        }

        /// <summary>
        /// Bound to HideSymbolCommand. The argument is ignored and the tapped symbol property is
        /// hidden, so a row must have been tapped first. It stores the same fields as
        /// ExecuteHideSymbol1.
        /// </summary>
        private void ExecuteHideSymbol(object obj)
        {
            symbol.IsDisplay = false;
            symbol.IsFavorite = false;
            IsDrawerOpen = false;
            SqliteDB.SymbolDB symbolDB = VertexAppManager.Instance.DBConn.SelectSymbol(
                symbol.Name
            );
            if (symbolDB == null)
            {
                symbolDB = new SqliteDB.SymbolDB
                {
                    IsVisible = symbol.IsDisplay,
                    SymbolName = symbol.Name,
                    Index = symbol.AllIndex,
                    IsFavorite = symbol.IsFavorite
                };
                VertexAppManager.Instance.DBConn.db.Insert(symbolDB);
            }
            else
            {
                symbolDB.IsVisible = symbol.IsDisplay;
                symbolDB.Index = symbol.AllIndex;
                symbolDB.IsFavorite = symbol.IsFavorite;
                VertexAppManager.Instance.DBConn.db.Update(symbolDB);
            }
            VertexAppManager.Instance.DBConn.db.Commit();
            VertexAppManager.Instance.QuotePage.BuildMW();
        }

        /// <summary>
        /// Charts the tapped symbol on the second tab of MainPage. The chart page is built into
        /// Children[1] when VertexAppManager holds none, and retargeted with SetSymbol only when
        /// its symbol name differs, so reopening the same symbol keeps the loaded chart.
        /// </summary>
        private async void ExecuteOpenSymbolChart(object obj)
        {
            // The loading dialog is shown first. If the client service is missing, the dialog is
            // hidden and the method returns.
            UserDialogs.Instance.ShowLoading();
            if (VertexAppManager.Instance.ClientService == null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
            if (VertexAppManager.Instance.WebChartPage == null)
            {
                VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage(symbol);
            }
            else if (VertexAppManager.Instance.WebChartPage.SymbolName != symbol.Name)
            {
                VertexAppManager.Instance.WebChartPage.SetSymbol(symbol, true);
            }
            VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[1];

            // The loading dialog stays up for a fixed two seconds after the tab switch, and the
            // method waits for that before resetting the swipe and closing the drawer.
            await Task.Run(async () => {
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
            });
            MainThread.BeginInvokeOnMainThread(() => {
            CurrentListView.ResetSwipe(false);
            });
            IsDrawerOpen = false;

        }

        /// <summary>
        /// Same flow as ExecuteOpenSymbolChart but for the swiped row; the local symbol taken from
        /// the pair shadows the symbol property for the rest of the method.
        /// </summary>
        private async void ExecuteOpenSymbolChart1(object obj)
        {
            UserDialogs.Instance.ShowLoading();
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;
            if (VertexAppManager.Instance.ClientService == null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
            if (VertexAppManager.Instance.WebChartPage == null)
            {
                VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage(symbol);
            }
            else if (VertexAppManager.Instance.WebChartPage.SymbolName != symbol.Name)
            {
                VertexAppManager.Instance.WebChartPage.SetSymbol(symbol, true);
            }
            VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[1];

            await Task.Run(async () => {
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
            });
            MainThread.BeginInvokeOnMainThread(() => {
            CurrentListView.ResetSwipe(false);
            });
            IsDrawerOpen = false;
        }

        /// <summary>
        /// Detects the Watchlist entry by its localized name, ignoring case, and only at index 0; a
        /// null or empty collection gives false. Example: when index 0 is a group named Forex, the
        /// result is false even if a Watchlist entry appears further down.
        /// </summary>
        public bool CheckWatchlistGroupExist()
        {
            if (SymbolGroupCollection == null)
            {
                return false;
            }
            if (SymbolGroupCollection.Count == 0)
            {
                return false;
            }
            else
            {
                return String.Equals(SymbolGroupCollection[0].Name,LocalizationResourceManager.Current.GetValue("Watchlist"), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Toggles a symbol's favorite state, persists it and reshapes the group bar and filter
        /// around the Watchlist entry. Called with the tapped symbol from the row popup; unlike the
        /// other two variants it leaves the drawer as it is and posts the swipe reset to the main
        /// thread without refreshing the data source.
        /// </summary>
        private void ExecuteAddSymbolToFavorite(MWSymbol symbol)
        {
            // Both flags describe the bar before the toggle: whether index 0 holds the Watchlist
            // entry (GroupID 99999), and whether that entry is also the selected one; an empty
            // collection leaves both false.
            bool selectedWatchlistQuotes, selectedWatchlistQuotesAndGroupingEnabled = false;
            if (SymbolGroupCollection.Count < 1)
            {
                selectedWatchlistQuotes = false;
            }
            else
            {
                selectedWatchlistQuotes = SymbolGroupCollection.FirstOrDefault()?.GroupID == 99999;
                selectedWatchlistQuotesAndGroupingEnabled = (selectedWatchlistQuotes && SymbolGroupCollection.FirstOrDefault().IsSelected);
            }

            // The favorite flag is flipped in memory first so that UpdateSymbolDB and
            // CheckIsWatchListEmpty see the new state.
            symbol.IsFavorite = !symbol.IsFavorite;

            UpdateSymbolDB(symbol);

            // No favorite left. With grouping on, the Watchlist entry is removed and the previous
            // group re-selected, falling back to the new first entry; without grouping the bar is
            // hidden and cleared and the full list is shown. When index 0 is not the Watchlist
            // entry, the list is left as it is.
            if (CheckIsWatchListEmpty())
            {
                if (IsGroupingListEnabled && CheckWatchlistGroupExist())
                {
                    SymbolGroupCollection.RemoveAt(0);
                    var newselectedGroup = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                    if (newselectedGroup == null)
                    {
                        SelectedGroupID = SymbolGroupCollection.FirstOrDefault().GroupID;
                        newselectedGroup = SymbolGroupCollection.FirstOrDefault();
                    }
                    newselectedGroup.IsSelected = true;
                    ExecuteGroupedQoutedSearch(newselectedGroup.GroupID);
                }
                else if (CheckWatchlistGroupExist())
                {
                    IsGroupingListExist = false;
                    SymbolGroupCollection.Clear();
                    ExecuteQuoteSearch();
                }

            }
            else
            {
                // At least one favorite exists. If the Watchlist entry was absent before this
                // toggle, the bar is rebuilt: in grouping mode as Watchlist followed by every
                // group that has a row, otherwise as Watchlist (selected) and All.
                if (!selectedWatchlistQuotes)
                {
                    if (IsGroupingListEnabled)
                    {
                        SymbolGroupCollection.Clear();
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("Watchlist"), IsSelected = false, GroupID = 99999 });
                        // Symbols is rebuilt on each Count call, so this loop makes one full pass
                        // over the buffer per group; groups with no row whose ParentId matches are
                        // left out.
                        foreach (var item in SymbolGroups)
                            if (Symbols.Count(x => x.Value.ParentId == item.Value.Id) > 0)
                                SymbolGroupCollection.Add(new SymbolGroupModel { Name = item.Value.Name, IsSelected = false, GroupID = item.Value.Id });

                        // Keeps the group that was selected before the rebuild; if it had no rows
                        // and so was left out, the first entry, Watchlist, is taken and
                        // SelectedGroupID updated to it. Example: SelectedGroupID 5 with group 5
                        // still holding rows keeps group 5 selected and shown.
                        var newselectedGroup = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                        if (newselectedGroup == null)
                        {
                            SelectedGroupID = SymbolGroupCollection.FirstOrDefault().GroupID;
                            newselectedGroup = SymbolGroupCollection.FirstOrDefault();
                        }
                        newselectedGroup.IsSelected = true;
                        ExecuteGroupedQoutedSearch(newselectedGroup.GroupID);
                    }
                    else
                    {
                        // Without grouping the bar only switches between Watchlist favorites and
                        // All, and Watchlist is selected so the new favorite is visible at once.
                        SymbolGroupCollection.Clear();
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("Watchlist"), IsSelected = true, GroupID = 99999 });
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("All"), IsSelected = false, GroupID = 99998 });
                        SelectedGroupID = SymbolGroupCollection[0].GroupID;
                        ExecuteFavQuotesSearch();
                    }
                }
                else if (IsGroupingListEnabled)
                {
                    // Watchlist was already present, so the filter matching the current selection
                    // is re-run to make the toggled row appear or disappear: favorites when
                    // Watchlist is selected, the selected group in grouping mode, the full list
                    // otherwise.
                    if (selectedWatchlistQuotesAndGroupingEnabled == true)
                    {
                        ExecuteFavQuotesSearch();
                    }
                    else
                    {
                        var group = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                        ExecuteGroupedQoutedSearch(group.GroupID);
                    }
                }
                else if (selectedWatchlistQuotesAndGroupingEnabled == true)
                {
                    ExecuteFavQuotesSearch();
                }
                else
                {
                    ExecuteQuoteSearch();
                }
                // Any remaining favorite means the group bar is shown.
                IsGroupingListExist = true;
            }

            // The swipe reset is posted to the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CurrentListView.ResetSwipe(false);
            });
        }
        /// <summary>
        /// Variant bound to AddSymbolToFavoriteCommand: acts on the tapped symbol property and
        /// closes the drawer, branching exactly like the MWSymbol overload, and ends by resetting
        /// the swipe and refreshing the data source on the calling thread.
        /// </summary>
        private void ExecuteAddSymbolToFavorite()
        {
            bool selectedWatchlistQuotes, selectedWatchlistQuotesAndGroupingEnabled = false;
            if (SymbolGroupCollection.Count < 1)
            {
                selectedWatchlistQuotes = false;
            }
            else
            {
                selectedWatchlistQuotes = SymbolGroupCollection.FirstOrDefault()?.GroupID == 99999;
                selectedWatchlistQuotesAndGroupingEnabled = (selectedWatchlistQuotes && SymbolGroupCollection.FirstOrDefault().IsSelected);
            }

            IsDrawerOpen = false;
            symbol.IsFavorite = !symbol.IsFavorite;

            UpdateSymbolDB(symbol);

            if (CheckIsWatchListEmpty())
            {
                if (IsGroupingListEnabled && CheckWatchlistGroupExist())
                {
                    SymbolGroupCollection.RemoveAt(0);
                    var newselectedGroup = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                    if (newselectedGroup == null)
                    {
                        SelectedGroupID = SymbolGroupCollection.FirstOrDefault().GroupID;
                        newselectedGroup = SymbolGroupCollection.FirstOrDefault();
                    }
                    newselectedGroup.IsSelected = true;
                    ExecuteGroupedQoutedSearch(newselectedGroup.GroupID);
                }
                else if (CheckWatchlistGroupExist())
                {
                    IsGroupingListExist = false;
                    SymbolGroupCollection.Clear();
                    ExecuteQuoteSearch();
                }

            }
            else
            {
                if (!selectedWatchlistQuotes)
                {
                    if (IsGroupingListEnabled)
                    {
                        SymbolGroupCollection.Clear();
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("Watchlist"), IsSelected = false, GroupID = 99999 });
                        foreach (var item in SymbolGroups)
                            if (Symbols.Count(x => x.Value.ParentId == item.Value.Id) > 0)
                                SymbolGroupCollection.Add(new SymbolGroupModel { Name = item.Value.Name, IsSelected = false, GroupID = item.Value.Id });

                        var newselectedGroup = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                        if (newselectedGroup == null)
                        {
                            SelectedGroupID = SymbolGroupCollection.FirstOrDefault().GroupID;
                            newselectedGroup = SymbolGroupCollection.FirstOrDefault();
                        }
                        newselectedGroup.IsSelected = true;
                        ExecuteGroupedQoutedSearch(newselectedGroup.GroupID);
                    }
                    else
                    {
                        SymbolGroupCollection.Clear();
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("Watchlist"), IsSelected = true, GroupID = 99999 });
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("All"), IsSelected = false, GroupID = 99998 });
                        SelectedGroupID = SymbolGroupCollection[0].GroupID;
                        ExecuteFavQuotesSearch();
                    }
                }
                else if (IsGroupingListEnabled)
                {
                    if (selectedWatchlistQuotesAndGroupingEnabled == true)
                    {
                        ExecuteFavQuotesSearch();
                    }
                    else
                    {
                        var group = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                        ExecuteGroupedQoutedSearch(group.GroupID);
                    }
                }
                else if (selectedWatchlistQuotesAndGroupingEnabled == true)
                {
                    ExecuteFavQuotesSearch();
                }
                else
                {
                    ExecuteQuoteSearch();
                }
                IsGroupingListExist = true;
            }

            // The data source is refreshed after the swipe reset so its view is re-evaluated for
            // the changed favorite.
            CurrentListView.ResetSwipe(false);
            CurrentListView.DataSource.Refresh();
        }

        /// <summary>
        /// Variant for the swipe action and the favorite button: unwraps the row's pair, so the
        /// toggled symbol can differ from the tapped one, and otherwise follows the parameterless
        /// variant step for step.
        /// </summary>
        private void ExecuteAddSymbolToFavorite1(object obj)
        {
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;

            bool selectedWatchlistQuotes, selectedWatchlistQuotesAndGroupingEnabled = false;
            if (SymbolGroupCollection.Count < 1)
            {
                selectedWatchlistQuotes = false;
            }
            else
            {
                selectedWatchlistQuotes = SymbolGroupCollection.FirstOrDefault()?.GroupID == 99999;
                selectedWatchlistQuotesAndGroupingEnabled = (selectedWatchlistQuotes && SymbolGroupCollection.FirstOrDefault().IsSelected);
            }

            IsDrawerOpen = false;
            symbol.IsFavorite = !symbol.IsFavorite;
            UpdateSymbolDB(symbol);
            if (CheckIsWatchListEmpty())
            {
                if (IsGroupingListEnabled && CheckWatchlistGroupExist())
                {
                    SymbolGroupCollection.RemoveAt(0);
                    var newselectedGroup = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                    if (newselectedGroup == null)
                    {
                        SelectedGroupID = SymbolGroupCollection.FirstOrDefault().GroupID;
                        newselectedGroup = SymbolGroupCollection.FirstOrDefault();
                    }
                    newselectedGroup.IsSelected = true;
                    ExecuteGroupedQoutedSearch(newselectedGroup.GroupID);
                }
                else if (CheckWatchlistGroupExist())
                {
                    IsGroupingListExist = false;
                    SymbolGroupCollection.Clear();
                    ExecuteQuoteSearch();
                }

            }
            else
            {
                if (!selectedWatchlistQuotes)
                {
                    if (IsGroupingListEnabled)
                    {
                        SymbolGroupCollection.Clear();
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("Watchlist"), IsSelected = false, GroupID = 99999 });
                        foreach (var item in SymbolGroups)
                            if (Symbols.Count(x => x.Value.ParentId == item.Value.Id) > 0)
                                SymbolGroupCollection.Add(new SymbolGroupModel { Name = item.Value.Name, IsSelected = false, GroupID = item.Value.Id });

                        var newselectedGroup = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                        if (newselectedGroup == null)
                        {
                            SelectedGroupID = SymbolGroupCollection.FirstOrDefault().GroupID;
                            newselectedGroup = SymbolGroupCollection.FirstOrDefault();
                        }
                        newselectedGroup.IsSelected = true;
                        ExecuteGroupedQoutedSearch(newselectedGroup.GroupID);
                    }
                    else
                    {
                        SymbolGroupCollection.Clear();
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("Watchlist"), IsSelected = true, GroupID = 99999 });
                        SymbolGroupCollection.Add(new SymbolGroupModel { Name = LocalizationResourceManager.Current.GetValue("All"), IsSelected = false, GroupID = 99998 });
                        SelectedGroupID = SymbolGroupCollection[0].GroupID;
                        ExecuteFavQuotesSearch();
                    }
                }
                else if (IsGroupingListEnabled)
                {
                    if (selectedWatchlistQuotesAndGroupingEnabled == true)
                    {
                        ExecuteFavQuotesSearch();
                    }
                    else
                    {
                        var group = SymbolGroupCollection.Where(x => x.GroupID == SelectedGroupID).FirstOrDefault();
                        ExecuteGroupedQoutedSearch(group.GroupID);
                    }
                }
                else if (selectedWatchlistQuotesAndGroupingEnabled == true)
                {
                    ExecuteFavQuotesSearch();
                }
                else
                {
                    ExecuteQuoteSearch();
                }
                IsGroupingListExist = true;
            }

            CurrentListView.ResetSwipe(false);
            CurrentListView.DataSource.Refresh();
        }

        /// <summary>
        /// Upserts the symbol's stored row by name with its visibility and favorite flag. FavIndex
        /// is written as 99 in both branches; the other ordering indexes are left alone on update
        /// and unset on insert. The change is committed before the callers refilter the list.
        /// </summary>
        private void UpdateSymbolDB(MWSymbol symbol)
        {          

            SqliteDB.SymbolDB symbolDB = VertexAppManager.Instance.DBConn.SelectSymbol(
                             symbol.Name
                             );
            if (symbolDB == null)
            {
                symbolDB = new SqliteDB.SymbolDB
                {
                    IsVisible = symbol.IsDisplay,
                    SymbolName = symbol.Name,
                    FavIndex = 99,
                    IsFavorite = symbol.IsFavorite
                };
                VertexAppManager.Instance.DBConn.db.Insert(symbolDB);
            }
            else
            {
                symbolDB.IsVisible = symbol.IsDisplay;
                symbolDB.FavIndex = 99;
                symbolDB.IsFavorite = symbol.IsFavorite;
                VertexAppManager.Instance.DBConn.db.Update(symbolDB);
            }
            VertexAppManager.Instance.DBConn.db.Commit();
        }

        /// <summary>
        /// Tests by GroupID rather than by name; reading index 0 of an empty collection throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private bool CheckIsWatchListExist()
        {
            return SymbolGroupCollection[0].GroupID == 99999;
        }

        /// <summary>
        /// Returns true unless some row in Symbols is both displayed and a favorite, stopping at
        /// the first such row; an empty buffer gives true.
        /// </summary>
        private bool CheckIsWatchListEmpty()
        {
            bool found = true;

            foreach (KeyValuePair<long, MWSymbol> valuePair in Symbols)
            {
                if (valuePair.Value.IsDisplay && valuePair.Value.IsFavorite)
                {
                    found = false;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Opens the trade page for the swiped row. Without a client service nothing happens, not
        /// even the swipe reset, and a symbol flagged JustClose only gets a toast and a journal
        /// entry. The AddTradePage is created once and kept on VertexAppManager; when reused, its
        /// history segment is reset to 0, it is pushed, and its combo box is then set to this
        /// symbol.
        /// </summary>
        private void ExecuteOpenSymbolTrade1(object obj)
        {
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;

            if (VertexAppManager.Instance.ClientService == null)
            {
                return;
            }

            if (symbol.JustClose)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SymbolJustClose"), true, false);
                App.SaveInJournal(LocalizationResourceManager.Current.GetValue("SymbolJustClose") +
                    $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"
                    );
            }
            else if (VertexAppManager.Instance.AddTradePage == null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    VertexAppManager.Instance.AddTradePage = new AddTradePage(symbol);
                    // Pushes through Application.Current.MainPage's navigation with the default
                    // animation, whereas ExecuteOpenSymbolTrade uses VertexAppManager's
                    // navigation.
                    await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage);
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    VertexAppManager.Instance.AddTradePage.tradesViewModel.HistorySegmentIndex = 0;
                    await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage);
                    VertexAppManager.Instance.AddTradePage.SymbolsCombo.SelectedItem = symbol;
                });
            }
            // Queued behind the navigation callback, so on the main thread the swipe is reset
            // after the push has begun; this and the drawer close run for every branch past the
            // client-service check.
            MainThread.BeginInvokeOnMainThread(() => {
            CurrentListView.ResetSwipe(false);
            });
            IsDrawerOpen = false;
        }


        /// <summary>
        /// Tapped-symbol version of ExecuteOpenSymbolTrade1, pushing with animation through
        /// VertexAppManager's navigation. If reusing the kept AddTradePage throws, a fresh one is
        /// created, stored and pushed instead; any other exception is swallowed by the outer catch.
        /// </summary>
        private void ExecuteOpenSymbolTrade()
        {
            try
            {
                if (VertexAppManager.Instance.ClientService == null)
                {
                    return;
                }

                if (symbol.JustClose)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("SymbolJustClose"), true, false);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("SymbolJustClose") +
                        $" for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"
                        );
                }
                else if (VertexAppManager.Instance.AddTradePage == null)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        VertexAppManager.Instance.AddTradePage = new AddTradePage(symbol);
                        await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage, true);
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            VertexAppManager.Instance.AddTradePage.tradesViewModel.HistorySegmentIndex = 0;
                            await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage, true);
                            VertexAppManager.Instance.AddTradePage.SymbolsCombo.SelectedItem = symbol;
                        }
                        catch (Exception ex)
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                VertexAppManager.Instance.AddTradePage = new AddTradePage(symbol);
                                await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage, true);
                            });
                        }

                    });
                }
                MainThread.BeginInvokeOnMainThread(() => {
                    CurrentListView.ResetSwipe(false);
                });
                IsDrawerOpen = false;
            }
                catch (Exception ex)
            {

                
            }

           

        }
        /// <summary>
        /// One-click sell. It returns without action for the swiped symbol, without internet
        /// access, while the disclaimer preference is "true" (the disclaimer page is pushed
        /// instead), or when EnableClick is false. The parsed OneClickTradingAmount must lie
        /// between the symbol's minimum and maximum per deal and be a whole multiple of the
        /// minimum.
        /// </summary>
        public async void ExecuteSell(MWSymbol symbol)
        {

            try
            {
                if (symbol == SwipedSymbol.Value)
                    return;


                // No message is shown when the network check fails.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return;

                // The disclaimer check comes before EnableClick, so a pending disclaimer takes
                // precedence over a disabled click.
                if (String.Equals(App.ReadPreferences("FirstTimeOneClickTradingDisclaimer"), "true", StringComparison.OrdinalIgnoreCase))
                {
                    await VertexAppManager.Instance.Navigation.PushAsync(new OneClickTradingDisclaimerPage());
                    return;
                }
                else
                {
                    if (!EnableClick)
                        return;
                }

                // Example: with minimum 0.01 and maximum 100, an amount of 0.25 passes with
                // remainder 0, 0.015 is in range but leaves 0.005 and is rejected, and 150 fails
                // the range check. An unparsable amount or a zero minimum throws and is swallowed
                // by the catch below.
                if (decimal.Parse(OneClickTradingAmount) >= symbol.MinAmountPerDeal && decimal.Parse(OneClickTradingAmount) <= symbol.MaxAmountPerDeal)
                {
                    if (decimal.Remainder(decimal.Parse(OneClickTradingAmount), symbol.MinAmountPerDeal) != 0)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                        App.SaveInJournal(LocalizationResourceManager.Current.GetValue("InvalidAmtMsg") + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                        return;
                    }

                    // Funds sent with the order: for a margin account, free margin plus floating
                    // P/L, e.g. 800 + (-30) = 770; otherwise balance plus credit minus net profit,
                    // e.g. 1000 + 200 - 50 = 1150.
                    decimal freeFund;
                    if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                    {
                        freeFund = (VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL);
                    }
                    else
                    {
                        freeFund = (VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit);
                    }

                    // A sell is priced at the bid including spread and carries the last tick time
                    // and the symbol's last quote time together with the funds.
                    VertexAppManager.Instance.ClientService.newSellOrder(
                        symbol.Id,
                        -1,
                        decimal.Parse(OneClickTradingAmount),
                        symbol.BidWithSpread,
                        freeFund,
                        VertexAppManager.Instance.DataBuffer.LastTickTime,
                        symbol.LastQuoteTime,
                         "",
                         "",
                         "",
                         0, -1, "", "");
                }
                else
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                    App.SaveInJournal(
                        $"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"
                        );
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// One-click buy with the same amount and funds rules as ExecuteSell. It does not test
        /// network access, and its swiped-symbol and disclaimer checks run before the try; errors
        /// inside the try are passed to TrackError instead of being swallowed.
        /// </summary>
        public async void ExecuteBuy(MWSymbol symbol)
        {
            if (symbol == SwipedSymbol.Value)
                return;


            if (String.Equals(App.ReadPreferences("FirstTimeOneClickTradingDisclaimer"), "true", StringComparison.OrdinalIgnoreCase))
            {
                await VertexAppManager.Instance.Navigation.PushAsync(new OneClickTradingDisclaimerPage());
                return;
            }
            try
            {
                if (!EnableClick)
                    return;

                if (decimal.Parse(OneClickTradingAmount) >= symbol.MinAmountPerDeal && decimal.Parse(OneClickTradingAmount) <= symbol.MaxAmountPerDeal)
                {
                    if (decimal.Remainder(decimal.Parse(OneClickTradingAmount), symbol.MinAmountPerDeal) != 0)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                        App.SaveInJournal(
                            $"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"
                            );
                        return;
                    }
                    decimal freeFund;



                    if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                    {
                        var openPosition = VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
                        freeFund = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin + openPosition;
                    }
                    else
                    {
                        freeFund = (VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit);
                    }
                   
                    // A buy is priced at the ask including spread; the remaining arguments match
                    // the sell call.
                    VertexAppManager.Instance.ClientService.NewBuyOrder(
                        symbol.Id,
                        1,
                        decimal.Parse(OneClickTradingAmount),
                        symbol.AskWithSpread,
                        freeFund,
                        VertexAppManager.Instance.DataBuffer.LastTickTime,
                        symbol.LastQuoteTime,
                        "",
                        "",
                        "",
                        0, -1, "", "");
                }
                else
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                    App.SaveInJournal(
                        $"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"
                        );
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }

        }

        /// <summary>
        /// Shows one group's rows. SelectedGroupID is stored first because FilterGroupedQuotes
        /// reads it for each item during RefreshFilter; the list is then sorted by GroupingIndex.
        /// </summary>
        public void ExecuteGroupedQoutedSearch(long groupId)
        {
            SelectedGroupID = groupId;
            CurrentListView.DataSource.Filter = FilterGroupedQuotes;
            CurrentListView.DataSource.RefreshFilter();
            SortGroupedList();
            // With the page loaded and search text set, IsListEmpty follows the displayed item
            // count. Before load with no text it is false. In the two remaining cases it is true
            // unless some symbol has both TempIsDisplay and IsDisplay set.
            if (IsPageLoaded && !string.IsNullOrEmpty(SymbolSearchText))
            {
                IsListEmpty = CurrentListView.DataSource.DisplayItems.Count == 0;
            }
            else if (!IsPageLoaded && string.IsNullOrEmpty(SymbolSearchText))
            {
                IsListEmpty = false;
            }
            else
            {
                bool isfound = Symbols.Any(x => x.Value.TempIsDisplay && x.Value.IsDisplay);
                IsListEmpty = !isfound;
            }
        }

        /// <summary>
        /// Without search text, a row needs the common Symbols conditions plus a ParentId equal to
        /// SelectedGroupID. With search text the group is ignored and the name match decides; for
        /// example, the text usd keeps EURUSD whatever its group.
        /// </summary>
        private bool FilterGroupedQuotes(object obj)
        {
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;

            if (string.IsNullOrEmpty(SymbolSearchText))
            {
                return symbol.Type == 1 && symbol.ParentId == SelectedGroupID && symbol.IsVisible && symbol.IsUsed && symbol.IsDisplay && symbol.Id != 1;
            }
            else
            {
                if (symbol.Type == 1 && symbol.IsVisible && symbol.IsUsed && symbol.IsDisplay && symbol.Id != 1
                    && symbol.Name.IndexOf(SymbolSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the favorites filter sorted by FavoritIndex and sets IsListEmpty by the same
        /// rules as the grouped search; while the list has no data source it does nothing at all.
        /// </summary>
        public void ExecuteFavQuotesSearch()
        {
            if (CurrentListView.DataSource != null)
            {
                CurrentListView.DataSource.Filter = FilterFavQuotes;
                CurrentListView.DataSource.RefreshFilter();
                SortFavGroupList();
                if (IsPageLoaded && !string.IsNullOrEmpty(SymbolSearchText))
                {
                    IsListEmpty = CurrentListView.DataSource.DisplayItems.Count == 0;
                }
                else if (!IsPageLoaded && string.IsNullOrEmpty(SymbolSearchText))
                {
                    IsListEmpty = false;
                }
                else
                {
                    bool isfound = Symbols.Any(x => x.Value.TempIsDisplay && x.Value.IsDisplay);
                    IsListEmpty = !isfound;
                }
            }
        }

        /// <summary>
        /// Without search text only favorites pass; once text is entered the favorite condition is
        /// dropped, so searching from Watchlist looks through every displayed symbol.
        /// </summary>
        private bool FilterFavQuotes(object obj)
        {
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;

            if (string.IsNullOrEmpty(SymbolSearchText))
            {
                return symbol.Type == 1 && symbol.IsFavorite && symbol.IsVisible && symbol.IsUsed && symbol.IsDisplay && symbol.Id != 1;
            }
            else
            {
                if (symbol.Type == 1 && symbol.IsVisible && symbol.IsUsed && symbol.IsDisplay && symbol.Id != 1
                    && symbol.Name.IndexOf(SymbolSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hands this view model to CustomizeMWPage and pushes it without animation after
        /// collapsing the information box.
        /// </summary>
        private async void CustomizeMW()
        {
            QuotePage.informationBox.MainExpander.IsExpanded = false;
            await Application.Current.MainPage.Navigation.PushAsync(new CustomizeMWPage(this), false);
        }

        public void Fucosed()
        {

        }

        /// <summary>
        /// Picks the filter for the current mode. With grouping on, it shows favorites when the
        /// selected bar entry is Watchlist and the selected group otherwise. With grouping off, it
        /// shows favorites only when the bar exists and Watchlist is selected, else every displayed
        /// symbol ordered by AllIndex.
        /// </summary>
        public void ExecuteQuoteSearch()
        {
            QuotePage.informationBox.MainExpander.IsExpanded = false;
            if (this.CurrentListView.DataSource != null)
            {
                if (IsGroupingListEnabled)
                {
                    // The selected entry is found with FirstOrDefault on IsSelected, so a
                    // non-empty collection is expected to have one entry selected.
                    if (SymbolGroupCollection.Count != 0 && SymbolGroupCollection.Where(x => x.IsSelected).FirstOrDefault().GroupID == 99999)
                    {
                        CurrentListView.DataSource.Filter = FilterFavQuotes;
                        CurrentListView.DataSource.RefreshFilter();
                        SortFavGroupList();
                    }
                    else
                    {
                        CurrentListView.DataSource.Filter = FilterGroupedQuotes;
                        CurrentListView.DataSource.RefreshFilter();
                        SortGroupedList();
                    }
                }
                else
                {
                    if (IsGroupingListExist && SymbolGroupCollection.Count != 0 && SymbolGroupCollection.Where(x => x.IsSelected).FirstOrDefault().GroupID == 99999)
                    {
                        CurrentListView.DataSource.Filter = FilterFavQuotes;
                        CurrentListView.DataSource.RefreshFilter();
                        SortFavGroupList();
                    }
                    else
                    {
                        CurrentListView.DataSource.Filter = FilterQuotes;
                        CurrentListView.DataSource.RefreshFilter();
                        SortFullList();
                    }
                }
            }
            // The group header is hidden while search text is set, since search results ignore
            // groups and favorites.
            if (string.IsNullOrEmpty(SymbolSearchText))
                IsHeaderListExist = IsGroupingListExist;
            else
                IsHeaderListExist = false;

            // Same empty-list rules as in ExecuteGroupedQoutedSearch.
            if (IsPageLoaded && !string.IsNullOrEmpty(SymbolSearchText))
            {
                IsListEmpty = CurrentListView.DataSource.DisplayItems.Count == 0;
            }
            else if (!IsPageLoaded && string.IsNullOrEmpty(SymbolSearchText))
            {
                IsListEmpty = false;
            }
            else
            {
                bool isfound = Symbols.Any(x => x.Value.TempIsDisplay && x.Value.IsDisplay);
                IsListEmpty = !isfound;
            }
        }

        /// <summary>
        /// Full-list filter: the common conditions alone, plus the case-insensitive name match when
        /// search text is set.
        /// </summary>
        private bool FilterQuotes(object obj)
        {
            KeyValuePair<long, MWSymbol> symbolValuePair = (KeyValuePair<long, MWSymbol>)obj;
            MWSymbol symbol = symbolValuePair.Value;

            if (string.IsNullOrEmpty(SymbolSearchText))
            {
                return symbol.Type == 1 && symbol.IsVisible && symbol.IsUsed && symbol.IsDisplay && symbol.Id != 1;
            }
            else
            {
                if (symbol.Type == 1 && symbol.IsVisible && symbol.IsUsed && symbol.IsDisplay && symbol.Id != 1
                    && symbol.Name.IndexOf(SymbolSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each sort method replaces all sort descriptors with a single ascending one on a property
        /// path into the pair's Value, so one order is active after each call.
        /// </summary>
        public void SortFavGroupList()
        {
            CurrentListView.DataSource.SortDescriptors.Clear();
            CurrentListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor()
            {
                PropertyName = "Value.FavoritIndex",
                Direction = Syncfusion.DataSource.ListSortDirection.Ascending
            });
            CurrentListView.DataSource.Refresh();
        }

        public void SortFullList()
        {
            CurrentListView.DataSource.SortDescriptors.Clear();
            CurrentListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor()
            {
                PropertyName = "Value.AllIndex",
                Direction = Syncfusion.DataSource.ListSortDirection.Ascending
            });
            CurrentListView.DataSource.Refresh();
        }

        /// <summary>
        /// Sorts by GroupingIndex; both grouped paths call it right after RefreshFilter.
        /// </summary>
        public void SortGroupedList()
        {
            CurrentListView.DataSource.SortDescriptors.Clear();
            CurrentListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor()
            {
                PropertyName = "Value.GroupingIndex",
                Direction = Syncfusion.DataSource.ListSortDirection.Ascending
            });
        }

        /// <summary>
        /// Routes the button's pair through AddSymbolToFavoriteCommand1, which unwraps it in
        /// ExecuteAddSymbolToFavorite1.
        /// </summary>
        public void FavoriteAsync(KeyValuePair<long, MWSymbol> symbol)
        {
            AddSymbolToFavoriteCommand1.Execute(symbol);
        }
        /// <summary>
        /// Handles a row tap: stores the row's symbol, opens the drawer and shows a SymbolMoreInfo
        /// popup with Chart, Trade, Details, Create Alert, Hide and Favorite or Unfavorite actions.
        /// </summary>
        async Task ItemSelectionChanged(KeyValuePair<long, MWSymbol> SymbolValuePair)
        {
            QuotePage.informationBox.MainExpander.IsExpanded = false;
            // Storing the tapped symbol here is what the parameterless commands later act on.
            symbol = SymbolValuePair.Value;
            if (symbol == null && VertexAppManager.Instance.ClientService == null)
            {
                return;
            }
            string data = "";
            if (symbol.IsFavorite)
            {
                data = LocalizationResourceManager.Current.GetValue("Unfavorite");
            }
            else
            {
                data = LocalizationResourceManager.Current.GetValue("Favorite");
            }

            IsDrawerOpen = true;

            // The actions capture the symbol property, not a copy, so each reads whatever symbol
            // holds when it is chosen. Keys are localized labels, and two labels that localize to
            // the same text make the initializer or Add throw ArgumentException. The async lambdas
            // become async void actions, so their exceptions are not returned to the popup.
            var options = new Dictionary<string, Action>
                {
                    { LocalizationResourceManager.Current.GetValue("Chart"), async () => {
                        // The Chart action repeats the tab logic of ExecuteOpenSymbolChart without
                        // the loading dialog, the client-service check or the swipe reset.
                        if (VertexAppManager.Instance.WebChartPage == null)
                        {
                            VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage(symbol);
                        }
                        else if (VertexAppManager.Instance.WebChartPage.SymbolName != symbol.Name)
                        {
                            VertexAppManager.Instance.WebChartPage.SetSymbol(symbol, true);
                        }
                        VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[1];
                    } },
                    { LocalizationResourceManager.Current.GetValue("Trade"), async () => {
                        // The Trade action follows ExecuteOpenSymbolTrade1 but skips its
                        // client-service check, swipe reset and drawer close.
                        if (symbol.JustClose)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("SymbolJustClose"), true, false);
                            App.SaveInJournal($"Symbol is Just Close for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"
                          );
                        }
                        else if (VertexAppManager.Instance.AddTradePage == null)
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                VertexAppManager.Instance.AddTradePage = new AddTradePage(symbol);
                                await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage);
                            });
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                VertexAppManager.Instance.AddTradePage.tradesViewModel.HistorySegmentIndex = 0;
                                await Application.Current.MainPage.Navigation.PushAsync(VertexAppManager.Instance.AddTradePage);
                                VertexAppManager.Instance.AddTradePage.SymbolsCombo.SelectedItem = symbol;
                            });
                        }
                    } },
                    { LocalizationResourceManager.Current.GetValue("Details"), async () => {
                        await VertexAppManager.Instance.Navigation.PushAsync(new SymbolsDetailsPage(symbol), false);
                } },
                    { LocalizationResourceManager.Current.GetValue("CreateAlert"), async () => {
                        // The Create Alert action reuses the kept AlertPage as ExecuteOpenAlert
                        // does, without that method's empty-symbols check or drawer close.
                        if (VertexAppManager.Instance.AlertPage == null)
                        {
                            VertexAppManager.Instance.AlertPage = new AlertPage(symbol);
                            await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AlertPage, false);
                        }
                        else
                        {
                            VertexAppManager.Instance.AlertPage.AlertViewModel.UpdatePage();
                            if (symbol == null)
                            {
                                await Task.Delay(500);
                            }
                            await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AlertPage, false);
                            VertexAppManager.Instance.AlertPage.SymbolsCombo.SelectedItem = symbol;
                        }
                    } },
                    { LocalizationResourceManager.Current.GetValue("Hide"), () => ExecuteHideSymbol(symbol) }                    
                };
            // The label reflects the favorite state at tap time, while the action calls the
            // MWSymbol overload of ExecuteAddSymbolToFavorite, which toggles whatever state the
            // symbol has when the action runs.
            var data2 = symbol.IsFavorite == false ? LocalizationResourceManager.Current.GetValue("Favorite") : LocalizationResourceManager.Current.GetValue("Unfavorite");

            options.Add(data2, () => ExecuteAddSymbolToFavorite(symbol));

            var popupopen =new SymbolMoreInfo()
            {
                Symbol = symbol,
                Options = options,

            };
            // The popup is registered on PopupChief's stack before being pushed on its navigation
            // without animation.
            var popup = new PopupLib.Popup.Base.BasePopup(popupopen);


            PopupLib.PopupChief.AddInPopupStack(popup);
            await PopupLib.PopupChief.CurrentPopupNavigation.PushAsync(popup, false);
        }
    }
}
