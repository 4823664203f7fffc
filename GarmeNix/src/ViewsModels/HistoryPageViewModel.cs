/*
 * Backs the account history page: it keeps the period segments, the popup and filter flags, and
 * the money totals the page binds to, and it turns user actions into history requests and list
 * filters. A report request reads dates and times from the attached HistoryView, shifts them to
 * server time and asks the client service for the account history. A filter choice stores the
 * search text, general type and sub type in fields, installs FilterHistory on the history page's
 * data source, refreshes it and sums the items again. The CalcTotals variants compute the same
 * per-type sums from History, from a given DataSource or from the view's data source, and the
 * History setter reruns the parameterless one whenever the collection is replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Syncfusion.Data.Extensions;
using Xamarin.Forms;
using Syncfusion.DataSource;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Essentials;
using Syncfusion.DataSource.Extensions;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Collections.Generic;
using Syncfusion.Pdf.Graphics;
using Microsoft.AppCenter.Crashes;
using Device = Xamarin.Forms.Device;
using Syncfusion.Pdf;
using Syncfusion.SfPopupLayout.XForms;
using System.Windows;
using Microsoft.AppCenter.Analytics;
using Syncfusion.Pdf.Grid;
using Xamarin.CommunityToolkit.Helpers;


namespace GarmeNix.ViewsModels
{
    /// <summary>
    /// Several members depend on the VertexAppManager.Instance singleton for the history page, the
    /// data buffers and the client service, so that manager must be set up before these methods
    /// run.
    /// </summary>
    public class HistoryPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled in the constructor in the order Day, Week, Month, All, Custom. Each label is
        /// looked up through the localization manager once, at construction, so it keeps the
        /// language that was active then.
        /// </summary>
        public ObservableCollection<SfSegmentItem> segmantItems { get;  set; }

        private bool isDateTimePickerEnabled;
        public bool IsDateTimePickerEnabled
        {
            get => isDateTimePickerEnabled;
            set => SetProperty(ref isDateTimePickerEnabled, value);
        }
        private int selectedIndex;
        public int SelectedIndex 
        {
            get => selectedIndex;
            set => SetProperty(ref selectedIndex, value);           
        }

        private string _SortProperty;
        public string SortProperty
        {
            get => _SortProperty;
            set => SetProperty(ref _SortProperty, value);
            
        }
        /// <summary>
        /// Formatted totals bound by the page. Only the CalcTotals methods and ExecuteHistorySearch
        /// set them, always with the #,##0.00 pattern.
        /// </summary>
        private string _TotalProfit;
        public string TotalProfit
        {
            get => _TotalProfit;
            set => SetProperty(ref _TotalProfit, value);
            
        }

        private string _Deposit;
        public string Deposit
        {
            get => _Deposit;
            set => SetProperty(ref _Deposit, value);
            
        }

        private string _CreditOut;
        public string CreditOut
        {
            get => _CreditOut;
            set => SetProperty(ref _CreditOut, value);
           
        }
        private string _Adjustment;
        public string Adjustment
        {
            get => _Adjustment;
            set => SetProperty(ref _Adjustment, value);
           
        }

        private string _Withdrawal;
        public string Withdrawal
        {
            get => _Withdrawal;
            set => SetProperty(ref _Withdrawal, value);
           
        }

        private string _CreditIN;
        public string CreditIN
        {
            get => _CreditIN;
            set => SetProperty(ref _CreditIN, value);
            
        }

        /// <summary>
        /// Decimal copies of the last totals, written by the CalcTotals methods alongside the
        /// formatted strings. Nothing in this class reads them back.
        /// </summary>
        private decimal PL = 0;
        private decimal TDeposit = 0;
        private decimal TWD = 0;
        private decimal TCreditIn = 0;
        private decimal TCreditout = 0;
        private decimal TAdjustment = 0;

        /// <summary>
        /// AllChecked starts true, while the four narrower checkbox flags below start false.
        /// </summary>
        private bool _AllChecked = true;

        private bool _IsPopupVisible = false;
        public bool IsPopupVisible
        {
            get => _IsPopupVisible;
            set => SetProperty(ref _IsPopupVisible, value);
        }

        private bool _IsCustomPopupVisible = false;
        public bool IsCustomPopupVisible
        {
            get => _IsCustomPopupVisible;
            set => SetProperty(ref _IsCustomPopupVisible, value);
        }
        
        public bool AllChecked {
            get => _AllChecked;
            set => SetProperty(ref _AllChecked, value);
            
        }

        private bool _TradesChecked = false;
        public bool TradesChecked
        {
            get => _TradesChecked;
            set => SetProperty(ref _TradesChecked, value);
        }

        private bool _SLTPChecked = false;
        public bool SLTPChecked
        {
            get => _SLTPChecked;
            set => SetProperty(ref _SLTPChecked, value);
        }

        private bool _OrdersChecked = false;
        public bool OrdersChecked
        {
            get => _OrdersChecked;
            set => SetProperty(ref _OrdersChecked, value);
        }

        private bool _MoneyChecked = false;
        public bool MoneyChecked
        {
            get => _MoneyChecked;
            set => SetProperty(ref _MoneyChecked, value);
        }

        /// <summary>
        /// Starts true, and ReportClicked sets it back to true before it requests a new range.
        /// </summary>
        private bool _isDisplayListEmpty = true;
        public bool IsDisplayListEmpty
        {
            get => _isDisplayListEmpty;
            set => SetProperty(ref _isDisplayListEmpty, value);
        }

        private List<string> _tempList;
        public List<string> TempList
        {
            get => _tempList;
            set => SetProperty(ref _tempList, value);
        }

        public HistoryPageViewModel()
        {
            // Ten fixed strings: the five values, repeated twice.
            TempList = new List<string> {"temp1","temp2","temp3","temp4","temp5","temp1","temp2","temp3","temp4","temp5"};
            segmantItems = new ObservableCollection<SfSegmentItem>();
            segmantItems.Add(new SfSegmentItem() { Text = LocalizationResourceManager.Current.GetValue("Day") });
            segmantItems.Add(new SfSegmentItem() { Text = LocalizationResourceManager.Current.GetValue("Week") });
            segmantItems.Add(new SfSegmentItem() { Text =  LocalizationResourceManager.Current.GetValue("Month") });
            segmantItems.Add(new SfSegmentItem() { Text =  LocalizationResourceManager.Current.GetValue("All") });
            segmantItems.Add(new SfSegmentItem() { Text =  LocalizationResourceManager.Current.GetValue("Custom") });
            // The lambda reads HistoryFilterGeneralType and HistoryFilterSubType when the command
            // runs, not when it is built. A new search text therefore keeps whichever type filter
            // was chosen last.
            HistorySearchCommand = new Command<string>((string query) => ExecuteHistorySearch(query, HistoryFilterGeneralType, HistoryFilterSubType));
            SortProperty = "Date";
            ReportCommand = new Command(ReportClicked);
            
        }

        /// <summary>
        /// Both commands are created once in the constructor. The filter commands below are built
        /// anew on each read.
        /// </summary>
        public ICommand ReportCommand { get;  }

        public ICommand HistorySearchCommand { get; }



        /// <summary>
        /// Each helper reruns the search with the text already stored on the view model registered
        /// on VertexAppManager.Instance, plus a fixed pair of codes: 1 with no sub type, 2 with
        /// "BL", 2 with "SL/TP", 0 with no sub type, or -1 for every type. FilterHistory shows how
        /// each pair matches.
        /// </summary>
        private void FilterMarketOrder()
        {
            ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 1, "");
        }

        private void FilterEntryOrders()
        {
            ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 2, "BL");
        }

        private void FilterSLTPOrder()
        {
            ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 2, "SL/TP");
        }

        private void FilterMoneyTrans()
        {
            ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 0, "");
        }

        private void FilterALL()
        {
            ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, -1, "");
        }


        /// <summary>
        /// IsFilter is flipped before the sheet opens. Any recognised choice runs
        /// ExecuteHistorySearch, which sets IsFilter to false. An unrecognised or null result flips
        /// it back to the value it had before the call. Being async void, the method cannot be
        /// awaited by its callers.
        /// </summary>
        public async void FilterAsync()
        {
            IsFilter = !IsFilter;

            // DisplayActionSheet takes a title, a cancel label, a destruction label and then the
            // other buttons. Here the market-order and limit-entry labels fill the cancel and
            // destruction slots. The call returns the tapped button's text, which is why each
            // branch compares against the same localized strings.
            var actionSheetResult = await Application.Current.MainPage.DisplayActionSheet(string.Empty, LocalizationResourceManager.Current.GetValue("MarketOrders"), LocalizationResourceManager.Current.GetValue("LimitEntryOrders"), LocalizationResourceManager.Current.GetValue("SLTPExitOrders"), LocalizationResourceManager.Current.GetValue("MoneyTransaction"), LocalizationResourceManager.Current.GetValue("All"));

            // Matching is done by localized text. If two options translated to the same string,
            // the earlier branch would always win.
            if (actionSheetResult == LocalizationResourceManager.Current.GetValue("MarketOrders"))
            {
                ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 1, "");
                
            } else if (actionSheetResult == LocalizationResourceManager.Current.GetValue("LimitEntryOrders"))
            {

                ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 2, "BL");

            }else if (actionSheetResult == LocalizationResourceManager.Current.GetValue("SLTPExitOrders"))
            {
                ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 2, "SL/TP");
            }
            else if (actionSheetResult == LocalizationResourceManager.Current.GetValue("MoneyTransaction"))
            {
                ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 0, "");
            }
            else if (actionSheetResult == LocalizationResourceManager.Current.GetValue("All"))
            {
                ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, -1, "");
            }
            else
            {
                IsFilter = !IsFilter;
            }
        }

        /// <summary>
        /// Toggles the calendar panel. Closing it also leaves custom-range mode and shows the main
        /// content again; opening it changes no other flag.
        /// </summary>
        public void CalenderAsync()
        {
            IsCalender = !IsCalender;
            if (IsCalender == false)
            {
                IsCustomRange = false; 
                IsContentVisible = true;
            }
        }
        /// <summary>
        /// Each of these getters builds a new Command on every read, so two reads return two
        /// distinct objects. None of them has a CanExecute check.
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                return new Command(() => FilterAsync());
            }
        }
        public ICommand FilterMarketOrderCommand
        {
            get
            {
                return new Command(() => FilterMarketOrder());
            }
        }
        public ICommand FilterEntryOrdersCommand
        {
            get
            {
                return new Command(() => FilterEntryOrders());
            }
        }
        public ICommand FilterSLTPOrderCommand
        {
            get
            {
                return new Command(() => FilterSLTPOrder());
            }
        }
        public ICommand FilterMoneyTransCommand
        {
            get
            {
                return new Command(() => FilterMoneyTrans());
            }
        }
        public ICommand FilterALLCommand
        {
            get
            {
                return new Command(() => FilterALL());
            }
        }

        public ICommand CustomIconCommand
        {
            get
            {
                return new Command(CustomIconClicked);
            }
        }

        /// <summary>
        /// Only enables the date and time pickers. Nothing in this class sets
        /// IsDateTimePickerEnabled back to false.
        /// </summary>
        private void CustomIconClicked()
        {
            IsDateTimePickerEnabled = true;
        }

        /// <summary>
        /// All of the work runs inside BeginInvokeOnMainThread because it reads picker controls on
        /// HistoryView, and controls belong to the UI thread. HistoryView must be assigned, or the
        /// first picker read throws.
        /// </summary>
        private void ReportClicked()
        {

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Clears the shared history buffer and marks the list empty before the new range
                // is requested.
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
                IsDisplayListEmpty = true;

                // The time pickers' hours, minutes and seconds are added onto the picked dates.
                // For example, 5 March at midnight plus 14:30:00 gives a start of 5 March
                // 14:30:00.
                var from = HistoryView.StartDatePicker.Date;
                var to = HistoryView.EndDatePicker.Date;
                from = from.AddHours(HistoryView.StartTimePicker.Time.Hours);
                from = from.AddMinutes(HistoryView.StartTimePicker.Time.Minutes);
                from = from.AddSeconds(HistoryView.StartTimePicker.Time.Seconds);
                to = to.AddHours(HistoryView.EndTimePicker.Time.Hours);
                to = to.AddMinutes(HistoryView.EndTimePicker.Time.Minutes);
                to = to.AddSeconds(HistoryView.EndTimePicker.Time.Seconds);
                string fromDate, toDate;
                // Both offsets are held in hours and converted to whole minutes; the int cast
                // drops any fraction of a minute. Adding serverGMT minus GMT moves the picked time
                // onto the server's offset. For example, ServerGmt 2 (120) and GmtOffset 3 (180)
                // give -60, so 10:00 is sent as 09:00.
                var serverGMT = (int)(VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt * 60d);
                var GMT = (int)(VertexAppManager.Instance.DataBuffer.GmtOffset * 60d);
                // For Arabic, ToString uses the thread's current culture. Every other language
                // formats with the localization manager's culture. In a custom format, the slashes
                // and colons are replaced by the chosen culture's date and time separators.
                if (VertexAppManager.Instance.SelectedLanguage.ToLower() == "ar")
                {
                     fromDate = from.AddMinutes(-GMT + serverGMT).ToString("dd/MM/yyy HH:mm:ss");
                     toDate = to.AddMinutes(-GMT + serverGMT).ToString("dd/MM/yyy HH:mm:ss");
                }
                else
                {
                     fromDate = from.AddMinutes(-GMT + serverGMT).ToString("dd/MM/yyy HH:mm:ss", LocalizationResourceManager.Current.CurrentCulture);
                     toDate = to.AddMinutes(-GMT + serverGMT).ToString("dd/MM/yyy HH:mm:ss", LocalizationResourceManager.Current.CurrentCulture);
                }
                
                // The range reaches the service as the culture-dependent text built above, not as
                // DateTime values.
                VertexAppManager.Instance.ClientService.GetAccountHistory(fromDate, toDate, -1);
            });


        }
        /// <summary>
        /// IsFilter, IsCalender and IsCustomRange start false and IsContentVisible starts true.
        /// CalenderAsync restores the last two to these values when the calendar closes.
        /// </summary>
        private bool _isFilter = false;
        private bool _isCalender = false;
        private bool _isCustomRange = false;
        private bool _isContentVisible = true;

        public bool IsFilter
        {
            get => _isFilter;
            set => SetProperty(ref _isFilter, value);
        }

        public bool IsCalender
        {
            get => _isCalender;
            set => SetProperty(ref _isCalender, value);
        }

        public bool IsCustomRange
        {
            get => _isCustomRange;
            set => SetProperty(ref _isCustomRange, value);
        }

        public bool IsContentVisible
        {
            get => _isContentVisible;
            set => SetProperty(ref _isContentVisible, value);
        }


        /// <summary>
        /// Only assigning a new collection recalculates the totals. Adding to or removing from the
        /// existing ObservableCollection runs no code here, so after in-place changes a CalcTotals
        /// method must be called explicitly.
        /// </summary>
        ObservableCollection<AccountHistory> _history = new ObservableCollection<AccountHistory>();
        public ObservableCollection<AccountHistory> History
        {
            get => _history;
            set
            {
                // SetProperty runs first so that CalcTotals reads the new collection. Assigning
                // null skips the loop and yields totals of 0.00.
                SetProperty(ref _history, value);
                CalcTotals();
            }
        }



        /// <summary>
        /// Can be set only from inside the assembly; this class itself never reads or writes it.
        /// </summary>
        public bool SelectedAccountChanged { get; internal set; }


        /// <summary>
        /// Sums the items of the given data source rather than History. History is only checked for
        /// null, so a null History gives zero totals even when the data source has items. Unlike
        /// the parameterless version, it negates the withdrawal sum before formatting (a sum of
        /// -250 shows as 250.00). It leaves the Adjustment and CreditOut strings untouched and does
        /// not update TCreditout or TAdjustment.
        /// </summary>
        public void CalcTotals(DataSource dataSource)
        {
            decimal TempProfit = decimal.Zero;
            decimal TempDeposit = decimal.Zero;
            decimal TempCredit = decimal.Zero;
            decimal TempWD = decimal.Zero;
            decimal TempCreditOut = decimal.Zero;
            decimal TempAdjustment = decimal.Zero;

            if (History != null)
                dataSource.Items.ForEach(history =>
                {
                    // The as cast yields null for any item that is not an AccountHistory, and the
                    // GeneralType read below would then throw. The source must therefore hold only
                    // AccountHistory objects.
                    var item = history as AccountHistory;

                    // Money movements arrive under the TransAction general type, told apart by a short
                    // Type code. Positions add only their ProfitLoss. Other general types add
                    // nothing.
                    switch (item.GeneralType)
                    {
                        case AccountHistory.Types.TransAction:
                            // ToLower makes the codes match in any case, so "DP" and "dp" both
                            // count as deposits. Codes other than the five listed add nothing, and
                            // a null Type throws here.
                            switch (item.Type.ToLower())
                            {
                                case "dp":
                                    TempDeposit += item.DpWdAj;
                                    break;
                                case "wd":
                                    TempWD += item.DpWdAj;
                                    break;
                                case "ci":
                                    TempCredit += item.DpWdAj;
                                    break;
                                case "co":
                                    TempCreditOut += item.DpWdAj;
                                    break;
                                case "aj":
                                    TempAdjustment += item.DpWdAj;
                                    break;

                            }
                            break;
                        case AccountHistory.Types.Position:
                            TempProfit += item.ProfitLoss;
                            break;
                    }
                });
            // #,##0.00 always gives two decimals and groups thousands. For example, 1234.5 becomes
            // 1,234.50 under a culture with comma grouping; the current culture supplies the
            // separators.
            TotalProfit = TempProfit.ToString("#,##0.00");
            Deposit = TempDeposit.ToString("#,##0.00");
            Withdrawal = (decimal.MinusOne * TempWD).ToString("#,##0.00");
            CreditIN = (TempCredit).ToString("#,##0.00");
            PL = TempProfit;
            TDeposit = TempDeposit;
            TWD = TempWD;
            TCreditIn = TempCredit;
        }

        /// <summary>
        /// Computes the same per-type sums, read straight from History, whose items are already
        /// typed so no cast is needed. This is the only variant run automatically, by the History
        /// setter. It updates all six display strings and all six decimal copies, and it shows the
        /// withdrawal sum with its own sign.
        /// </summary>
        public void CalcTotals()
        {
            decimal TempProfit = decimal.Zero;
            decimal TempDeposit = decimal.Zero;
            decimal TempCredit = decimal.Zero;
            decimal TempWD = decimal.Zero;
            decimal TempCreditOut = decimal.Zero;
            decimal TempAdjustment = decimal.Zero;

            if (History != null)
                History.ForEach(history =>
                {

                    switch (history.GeneralType)
                    {
                        case AccountHistory.Types.TransAction:
                            switch (history.Type.ToLower())
                            {
                                case "dp":
                                    TempDeposit += history.DpWdAj;
                                    break;
                                case "wd":
                                    TempWD += history.DpWdAj;
                                    break;
                                case "ci":
                                    TempCredit += history.DpWdAj;
                                    break;
                                case "co":
                                    TempCreditOut += history.DpWdAj;
                                    break;
                                case "aj":
                                    TempAdjustment += history.DpWdAj;
                                    break;

                            }
                            break;
                        case AccountHistory.Types.Position:
                            TempProfit += history.ProfitLoss;
                            break;
                    }
                });
            TotalProfit = TempProfit.ToString("#,##0.00");
            Deposit = TempDeposit.ToString("#,##0.00");
            Withdrawal = (TempWD).ToString("#,##0.00");
            CreditIN = (TempCredit).ToString("#,##0.00");
            Adjustment = TempAdjustment.ToString("#,##0.00");
            CreditOut = TempCreditOut.ToString("#,##0.00");
            PL = TempProfit;
            TDeposit = TempDeposit;
            TWD = TempWD;
            TCreditIn = TempCredit;
            TCreditout = TempCreditOut;
            TAdjustment = TempAdjustment;
        }


        /// <summary>
        /// Recomputes all six totals and decimal copies from the data source of the attached
        /// HistoryView rather than from History. HistoryView must be assigned; History only gates
        /// the loop through its null check.
        /// </summary>
        public void CalcTotalsAfterDelete()
        {
            decimal TempProfit = decimal.Zero;
            decimal TempDeposit = decimal.Zero;
            decimal TempCredit = decimal.Zero;
            decimal TempWD = decimal.Zero;
            decimal TempCreditOut = decimal.Zero;
            decimal TempAdjustment = decimal.Zero;

            if (History != null)
                HistoryView.HistoryListDataSource.Items.ForEach(history =>
                {
                    var item = history as AccountHistory;

                    switch (item.GeneralType)
                    {
                        case AccountHistory.Types.TransAction:
                            switch (item.Type.ToLower())
                            {
                                case "dp":
                                    TempDeposit += item.DpWdAj;
                                    break;
                                case "wd":
                                    TempWD += item.DpWdAj;
                                    break;
                                case "ci":
                                    TempCredit += item.DpWdAj;
                                    break;
                                case "co":
                                    TempCreditOut += item.DpWdAj;
                                    break;
                                case "aj":
                                    TempAdjustment += item.DpWdAj;
                                    break;
                            }
                            break;
                        case AccountHistory.Types.Position:
                            TempProfit += item.ProfitLoss;
                            break;
                    }
                });
            TotalProfit = TempProfit.ToString("#,##0.00");
            Deposit = TempDeposit.ToString("#,##0.00");
            Withdrawal = TempWD.ToString("#,##0.00");
            CreditIN = (TempCredit).ToString("#,##0.00");
            Adjustment = TempAdjustment.ToString("#,##0.00");
            CreditOut = TempCreditOut.ToString("#,##0.00");
            PL = TempProfit;
            TDeposit = TempDeposit;
            TWD = TempWD;
            TCreditIn = TempCredit;
            TCreditout = TempCreditOut;
            TAdjustment = TempAdjustment;
        }




        /// <summary>
        /// Set from outside this class. ReportClicked and CalcTotalsAfterDelete dereference it,
        /// while ExecuteHistorySearch goes through VertexAppManager.Instance.HistoryPage instead.
        /// </summary>
        public HistoryView HistoryView;
        /// <summary>
        /// The current search text and type filter, read by FilterHistory each time the data source
        /// re-evaluates. A type of -1 with an empty sub type means no type restriction.
        /// </summary>
        public string historySearch = "";
        public int HistoryFilterGeneralType = -1;
        public string HistoryFilterSubType = "";

        /// <summary>
        /// The three values must be stored before the filter is refreshed, because RefreshFilter
        /// calls FilterHistory for each item and that method reads these fields, not the arguments.
        /// The sums then run over the data source's Items. Only the six display strings are
        /// updated; the decimal copies keep the values from the last CalcTotals run.
        /// </summary>
        public void ExecuteHistorySearch(string query, int Type,string SubType)
        {
            IsFilter = false;
            historySearch = query;
            HistoryFilterGeneralType = Type;
            HistoryFilterSubType = SubType;

            // Assigning the same method again and then calling RefreshFilter makes the data source
            // test every item against the new field values.
            VertexAppManager.Instance.HistoryPage.HistoryListDataSource.Filter = FilterHistory;
            VertexAppManager.Instance.HistoryPage.HistoryListDataSource.RefreshFilter();
            decimal TempProfit = decimal.Zero;
            decimal TempDeposit = decimal.Zero;
            decimal TempCredit = decimal.Zero;
            decimal TempWD = decimal.Zero;
            decimal TempCreditOut = decimal.Zero;
            decimal TempAdjustment = decimal.Zero;

            VertexAppManager.Instance.HistoryPage.HistoryListDataSource.Items.ForEach(history =>
            {
                var item = history as AccountHistory;

                switch (item.GeneralType)
                {
                    case AccountHistory.Types.TransAction:
                        switch (item.Type.ToLower())
                        {
                            case "dp":
                                TempDeposit += item.DpWdAj;
                                break;
                            case "wd":
                                TempWD += item.DpWdAj;
                                break;
                            case "ci":
                                TempCredit += item.DpWdAj;
                                break;
                            case "co":
                                TempCreditOut += item.DpWdAj;
                                break;
                            case "aj":
                                TempAdjustment += item.DpWdAj;
                                break;

                        }
                        break;
                    case AccountHistory.Types.Position:
                        TempProfit += item.ProfitLoss;
                        break;
                }
            });
            TotalProfit = TempProfit.ToString("#,##0.00");
            Deposit = TempDeposit.ToString("#,##0.00");
            Withdrawal = TempWD.ToString("#,##0.00");
            CreditIN = (TempCredit).ToString("#,##0.00");
            Adjustment = TempAdjustment.ToString("#,##0.00");
            CreditOut = TempCreditOut.ToString("#,##0.00");

           
        }

        /// <summary>
        /// Returns whether an item stays visible. With no search text, only the type rules apply.
        /// With text, the item must also contain it in SymbolName or in the string form of Ticket,
        /// ignoring case. Type rules: -1 keeps every type. Otherwise GeneralType cast to int must
        /// equal the code, and then: sub type "" adds nothing, "BL" excludes items whose Type is
        /// exactly "SL/TP", and any other sub type must equal Type exactly.
        /// </summary>
        private bool FilterHistory(object obj)
        {

            // A non-AccountHistory object becomes null here. It still passes when there is no
            // search text and the type is -1; on every other path it throws.
            var history = obj as AccountHistory;


            if (string.IsNullOrEmpty(historySearch))
            {
                if (HistoryFilterGeneralType == -1)
                {
                    return true;
                }
                else
                {
                    if (HistoryFilterSubType == "")
                    {
                        if ((int)history.GeneralType == HistoryFilterGeneralType)
                        {
                            return true;
                        }
                    }
                    else if (HistoryFilterSubType == "BL")
                    {
                        // This is an exact, case-sensitive comparison, unlike the ToLower used in
                        // the totals, so a Type of "sl/tp" is not excluded.
                        if ((int)history.GeneralType == HistoryFilterGeneralType && history.Type != "SL/TP")
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if ((int)history.GeneralType == HistoryFilterGeneralType && history.Type == HistoryFilterSubType)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (HistoryFilterGeneralType == -1)
                {
                    // For example, a search of "eur" keeps symbol EURUSD, and a search of "105"
                    // keeps ticket 41052, because the ticket text is searched anywhere in its
                    // digits. A null SymbolName throws here.
                    if ((history.SymbolName.IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0) || (history.Ticket.ToString().IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        return true;
                    }
                }
                else
                {
                    if (HistoryFilterSubType == "")
                    {
                        if ((history.SymbolName.IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0) || (history.Ticket.ToString().IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            if ((int)history.GeneralType == HistoryFilterGeneralType)
                            {
                                return true;
                            }
                        }
                    }
                    else if (HistoryFilterSubType == "BL")
                    {
                        if ((history.SymbolName.IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0) || (history.Ticket.ToString().IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            if ((int)history.GeneralType == HistoryFilterGeneralType && history.Type != "SL/TP")
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // For example, type 2 with sub type "SL/TP" and search "eur" keeps an
                        // EURUSD item of general type 2 whose Type is "SL/TP". It drops the same
                        // symbol when its Type is "BL".
                        if ((history.SymbolName.IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0) || (history.Ticket.ToString().IndexOf(historySearch, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            if ((int)history.GeneralType == HistoryFilterGeneralType && history.Type== HistoryFilterSubType)
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            // Every item that matched none of the rules above is hidden.
            return false;
        }

        #region Color

        /// <summary>
        /// Field initializers read the application resource dictionary when the view model is
        /// created. Application.Current must exist and hold the OriantationBGColor entry by then,
        /// and both colors start from that same value.
        /// </summary>
        Color _filterColor = (Color)Xamarin.Forms.Application.Current.Resources["OriantationBGColor"];
        public Color FilterColor
        {
            get => _filterColor;
            set => SetProperty(ref _filterColor, value);
        }

        Color _calenderColor = (Color)Xamarin.Forms.Application.Current.Resources["OriantationBGColor"];
        public Color CalenderColor
        {
            get => _calenderColor;
            set => SetProperty(ref _calenderColor, value);
        }
        #endregion

        /// <summary>
        /// The override has an empty body, so the callback does nothing for this view model.
        /// </summary>
        public override void OnCallBack()
        {
            
        }

    }
}
