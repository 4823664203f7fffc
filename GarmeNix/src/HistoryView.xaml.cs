/*
 * Code-behind for the account history panel, bound to the shared HistoryPageViewModel held by
 * VertexAppManager, and registering itself with both the view model and the manager. Picking a
 * segment clears the shared HistoryBuffer, marks the list empty and asks
 * ClientService.GetAccountHistory for a day count (1, 7, 30 or -1), or opens the custom date
 * pickers instead. preSelectedIndex remembers the last segment handled, so tapping the same range
 * again sends no new request. Totals are recalculated whenever the list's data source changes, and
 * the action-sheet filter passes a type code and tag to ExecuteHistorySearch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Syncfusion.DataSource.Extensions;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryView : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Index of the last segment handled (0 day, 1 week, 2 month, 3 all, 4 custom); it starts
        /// at 0 to match the day segment.
        /// </summary>
        int preSelectedIndex = 0;
        /// <summary>
        /// Backing field for SelectedAccountChanged; it is put back to false as soon as a true
        /// value has been acted on.
        /// </summary>
        bool selectedAccountChanged = false;

        /// <summary>
        /// The order matters: InitializeComponent creates HistoryList and the pickers, and
        /// BindingContext must be set before the HistoryPageViewModel getter is used below.
        /// </summary>
        public HistoryView()
        {
            InitializeComponent();

            BindingContext = VertexAppManager.Instance.HistoryPageViewModel;

            // The HistoryPageViewModel getter casts BindingContext, so this line only works after
            // the assignment above.
            HistoryPageViewModel.HistoryView = this;
            VertexAppManager.Instance.HistoryPage = this;
            // Subscribing here keeps the totals in step with whatever the list data source
            // currently shows.
            HistoryList.DataSource.SourceCollectionChanged += DataSource_SourceCollectionChanged;
        }

        /// <summary>
        /// When the drawer closes, the filter colour is read from application resources, the
        /// selected colour if IsFilter is set and the background colour if not.
        /// </summary>
        private void navigationDrawer_Closing(object sender, Syncfusion.SfNavigationDrawer.XForms.CancelEventArgs e)
        {
            HistoryPageViewModel.FilterColor = HistoryPageViewModel.IsFilter ? (Color)Application.Current.Resources["FilterSelectedColor"] : (Color)Application.Current.Resources["FilterBgColor"];
        }

        void DataSource_SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // if the displayed history changes, then re-calculate the totals!
            HistoryPageViewModel.CalcTotals(HistoryList.DataSource);
        }

        /// <summary>
        /// Returns null if BindingContext is anything other than a HistoryPageViewModel, and
        /// callers here dereference it without a check.
        /// </summary>
        public HistoryPageViewModel HistoryPageViewModel
        {
            get
            {
                return BindingContext as HistoryPageViewModel;
            }
        }

        public DatePicker StartDatePicker { get { return startDatePicker; } }
        public DatePicker EndDatePicker { get { return endDatePicker; } }
        public TimePicker StartTimePicker { get { return startTimePicker; } }
        public TimePicker EndTimePicker { get { return endTimePicker; } }
        /// <summary>
        /// Reading this property has a side effect: it recalculates the totals from the list data
        /// source each time.
        /// </summary>
        public Syncfusion.DataSource.DataSource HistoryListDataSource
        {
            get
            {
                HistoryPageViewModel.CalcTotals(HistoryList.DataSource);
                return HistoryList.DataSource;
            }
        }

        public bool SelectedAccountChanged
        {
            get { return selectedAccountChanged; }
            // SetProperty notifies only when the value differs, but because the field is reset to
            // false straight away, every assignment of true is seen as a change. For example,
            // setting true notifies, resets to false and refetches, and the next true notifies
            // again.
            set
            {
                SetProperty(ref selectedAccountChanged, value);
                if (value)
                {
                    HistoryTab.SelectedIndex = 0;
                    selectedAccountChanged = false;
                    GetLastDayHistory();
                }
            }
        }

        /// <summary>
        /// Unlike the other ranges, this always clears the buffer and refetches, even when the day
        /// segment was already selected.
        /// </summary>
        public void LastDayHistory()
        {
            DatePickerImage.IsVisible = false;
            HistoryPageViewModel.IsDateTimePickerEnabled = false;
            preSelectedIndex= 0;

            VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
            HistoryPageViewModel.IsDisplayListEmpty = true;
            VertexAppManager.Instance.ClientService.GetAccountHistory("", "", 1);
        }

        /// <summary>
        /// Same request as LastDayHistory, but it leaves IsDateTimePickerEnabled and
        /// IsDisplayListEmpty untouched; it is used when the selected account changes.
        /// </summary>
        public void GetLastDayHistory()
        {
            DatePickerImage.IsVisible = false;

            preSelectedIndex = 0;

            VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
            VertexAppManager.Instance.ClientService.GetAccountHistory("", "", 1);
        }

        private void LastWeekHistory()
        {
            DatePickerImage.IsVisible = false;
            HistoryPageViewModel.IsDateTimePickerEnabled = false;
            // A request is sent only when the range picked differs from the one shown before.
            if (HistoryTab.SelectedIndex != preSelectedIndex)
            {
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
                HistoryPageViewModel.IsDisplayListEmpty = true;
                VertexAppManager.Instance.ClientService.GetAccountHistory("", "", 7);
            }
            // Updated after the comparison above, so the next tap is compared against this range.
            preSelectedIndex = 1;
        }

        private void LastMonthHistory()
        {
            DatePickerImage.IsVisible = false;
            HistoryPageViewModel.IsDateTimePickerEnabled = false;
            if (HistoryTab.SelectedIndex != preSelectedIndex)
            {
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
                HistoryPageViewModel.IsDisplayListEmpty = true;
                VertexAppManager.Instance.ClientService.GetAccountHistory("", "", 30);
            }
            preSelectedIndex = 2;
        }

        private void AllHistory()
        {
            DatePickerImage.IsVisible = false;
            HistoryPageViewModel.IsDateTimePickerEnabled = false;
            if (HistoryTab.SelectedIndex != preSelectedIndex)
            {
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
                HistoryPageViewModel.IsDisplayListEmpty = true;
                // -1 is the day count passed for the whole history.
                VertexAppManager.Instance.ClientService.GetAccountHistory("", "", -1);
            }
            preSelectedIndex = 3;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Shows a localized action sheet and matches the chosen text against the same localized
        /// strings. Cancel or dismissal matches no branch, so nothing is searched.
        /// </summary>
        async void ImageButton_Clicked(object sender, EventArgs e)
        {
            string result = await UserDialogs.Instance.ActionSheetAsync(LocalizationResourceManager.Current.GetValue("FilterBy"), LocalizationResourceManager.Current.GetValue("Cancel"), null, null,
                        LocalizationResourceManager.Current.GetValue("MarketOrders"),
                        LocalizationResourceManager.Current.GetValue("LimitEntryOrders"),
                        LocalizationResourceManager.Current.GetValue("SLTPExitOrders"),
                        LocalizationResourceManager.Current.GetValue("MoneyTransaction"),
                        LocalizationResourceManager.Current.GetValue("All"));

            if (result == LocalizationResourceManager.Current.GetValue("MarketOrders"))
            {
                // Each branch reuses the view model's current historySearch and passes a numeric
                // type plus a tag; here type 1 with an empty tag.
                VertexAppManager.Instance.HistoryPageViewModel.ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 1, "");
            }
            else if (result == LocalizationResourceManager.Current.GetValue("LimitEntryOrders"))
            {
                // Types 2 with "BL" and 2 with "SL/TP" are told apart only by the tag string.
                VertexAppManager.Instance.HistoryPageViewModel.ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 2, "BL");
            }
            else if (result == LocalizationResourceManager.Current.GetValue("SLTPExitOrders"))
            {
                VertexAppManager.Instance.HistoryPageViewModel.ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 2, "SL/TP");
            }
            else if (result == LocalizationResourceManager.Current.GetValue("MoneyTransaction"))
            {
                VertexAppManager.Instance.HistoryPageViewModel.ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, 0, "");
            }
            else if (result == LocalizationResourceManager.Current.GetValue("All"))
            {
                VertexAppManager.Instance.HistoryPageViewModel.ExecuteHistorySearch(VertexAppManager.Instance.HistoryPageViewModel.historySearch, -1, "");
            }
        }

        /// <summary>
        /// Only enables the pickers; no request is sent from here.
        /// </summary>
        private void DatePickerImage_Clicked(object sender, EventArgs e)
        {
            HistoryPageViewModel.IsDateTimePickerEnabled = true;
        }

        /// <summary>
        /// The custom segment sends no request. On first entry it clears the list and seeds the
        /// pickers with defaults, while repeat taps keep the dates already chosen.
        /// </summary>
        private void CustomTapped()
        {
            DatePickerImage.IsVisible = true;
            if (HistoryTab.SelectedIndex != preSelectedIndex)
            {
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
                HistoryPageViewModel.IsDisplayListEmpty = true;

                HistoryPageViewModel.IsDateTimePickerEnabled = true;
                SetDateTimeDefaultValue();
            }
            preSelectedIndex = 4;
        }

        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            SetDateTime();
        }

        /// <summary>
        /// Example: if now is 10 June, the end date is 10 June and capped at 10 June, while the
        /// start is 9 June and capped at 9 June, so the range spans at least one day.
        /// </summary>
        private void SetDateTimeDefaultValue()
        {
            EndDatePicker.Date = DateTime.Now;
            EndDatePicker.MaximumDate = DateTime.Now;

            StartDatePicker.Date = DateTime.Now.AddDays(-1);
            StartDatePicker.MaximumDate = EndDatePicker.Date.AddDays(-1);
        }

        /// <summary>
        /// Runs after each date pick to keep the start at least one day before the end. Example:
        /// with a start of 3 June, the end minimum becomes 4 June; with an end of 10 June, the
        /// start maximum becomes 9 June.
        /// </summary>
        private void SetDateTime()
        {
            EndDatePicker.MaximumDate = DateTime.Now;
            EndDatePicker.MinimumDate = StartDatePicker.Date.AddDays(1);

            StartDatePicker.MaximumDate = EndDatePicker.Date.AddDays(-1);
        }

        /// <summary>
        /// Returns false and does nothing when the default equality comparer finds the values
        /// equal. Otherwise it stores the value, runs onChanged and then raises PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
                [CallerMemberName]string propertyName = "",
                Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The class lists INotifyPropertyChanged again, so the interface maps to this event, which
        /// hides the one inherited from the base view. OnPropertyChanged below likewise hides the
        /// base method and raises only this event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void segmentTimeRange_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Segment indices 0 to 4 map to day, week, month, all and custom; any other index is
            // ignored.
            switch (e.Index)
            {
                case 0:
                    // Method to display today's history
                    LastDayHistory();
                    break;
                case 1:
                    // Method to display last week's history
                    LastWeekHistory();
                    break;
                case 2:
                    // Method to display last month's history
                    LastMonthHistory();
                    break;
                case 3:
                    // Method to display all history
                    AllHistory();
                    break;
                case 4:
                    CustomTapped();
                    break;
            }
        }
    }
}
