/*
 * Drives an analytics screen that totals profit and loss per symbol over a chosen time window.
 * Choosing a filter calls LoadData, which shows a loading dialog and asks the client service for
 * account history over that many days, passing this view model along. OnCallBack reads the shared
 * history buffer on the main thread and groups it by symbol. It then fills the pie and bar series
 * and raises OnDataupdate so the view can redraw. The first selection, made in the constructor, is
 * skipped, so no request goes out during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;
using System.ComponentModel;
using Acr.UserDialogs;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;
using System.Xml.Serialization;
using GarmeNix.Models;
using GarmeNix.Views;
using System.Security;
using System.Net.Http;

namespace GarmeNix.ViewModels
{
    /// <summary>
    /// A label/number pair used both as a time filter (ID is a day count) and as a chart point (ID
    /// and Name are the symbol).
    /// </summary>
    public class KeyPair
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Formats as the name plus the value to two decimals, for example Value 12.5 gives "ABC:
        /// 12.50".
        /// </summary>
        public string Description { get { return this.Name + ": " + this.Value.ToString("0.00"); } }
        public double Value { get; set; }
    }
    public class VertexAnalyticsViewModel : BaseViewModel, INotifyPropertyChanged
    {

        ObservableCollection<KeyPair> m_Filters;
        public ObservableCollection<KeyPair> Filters { get { return m_Filters; } set { SetProperty(ref m_Filters, value); } }

        private KeyPair m_SelectedFilter;
        public KeyPair SelectedFilter
        {
            get { return m_SelectedFilter; }
            set
            {
                // Only a different filter triggers a reload, so selecting the current filter again
                // sends no request.
                if (m_SelectedFilter != value)
                {
                    SetProperty(ref m_SelectedFilter, value);
                    LoadData(m_SelectedFilter);
                }
            }
        }

        private ObservableCollection<KeyPair> m_PieChartSeries;
        public ObservableCollection<KeyPair> PieChartSeries { get { return m_PieChartSeries; } set { SetProperty(ref m_PieChartSeries, value); } }

        private ObservableCollection<KeyPair> m_BarChartSeries;
        public ObservableCollection<KeyPair> BarChartSeries { get { return m_BarChartSeries; } set { SetProperty(ref m_BarChartSeries, value); } }

        public ObservableCollection<AccountHistory> _HistoryList;
        /// <summary>
        /// The getter returns the shared buffer directly, not _HistoryList. Assigning a value
        /// raises a change notification, but reading it still gives the buffer.
        /// </summary>
        public ObservableCollection<AccountHistory> HistoryList { get { return VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer; } set { SetProperty(ref _HistoryList, value); } }
        private bool m_NoPieChartData = false;
        public bool NoPieChartData { get { return m_NoPieChartData; } set { SetProperty(ref m_NoPieChartData, value); } }

        public VertexAnalyticsViewModel()
        {
            // Each ID is a number of days to look back, and "-1" stands for all history. LoadData
            // parses these IDs.
            Filters = new ObservableCollection<KeyPair>()
            {
                new KeyPair{ID="1",Name="Last Day"},
                new KeyPair{ID="7",Name="Last Week"},
                new KeyPair{ID="30",Name="Last Month"},
                new KeyPair{ID="-1",Name="ALL History"}
            };
            PieChartSeries = new ObservableCollection<KeyPair>();
            BarChartSeries = new ObservableCollection<KeyPair>();
            HistoryList = VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer;
            // This assignment runs the setter and therefore LoadData. Since notfirsttime is still
            // false, it only sets the flag and returns.
            SelectedFilter = Filters[1];

        }
        public event EventHandler OnDataupdate;

        /// <summary>
        /// False until the first LoadData call, which is swallowed. Every later call makes a
        /// request.
        /// </summary>
        bool notfirsttime = false;
        public long AccountID;
        public void LoadData(KeyPair _SelectedFilter)
        {
            try
            {
                if (notfirsttime)
                {
                    UserDialogs.Instance.ShowLoading("");
                }
                else
                {
                    notfirsttime = true;
                    return;
                }

                AccountID = VertexAppManager.Instance.SelectedAccount;

                // A missing filter or blank ID makes no request, and the loading dialog shown
                // above stays open.
                if (_SelectedFilter != null && !string.IsNullOrWhiteSpace(_SelectedFilter.ID))
                {
                    int days = 1;
                    try
                    {
                        // An ID that fails to parse falls back to one day.
                        days = int.Parse(_SelectedFilter.ID);
                    }
                    catch { }
                    VertexAppManager.Instance.ClientService.GetAccountAnaltyicsHistory(days, this);

                }
            }
            catch { UserDialogs.Instance.HideLoading(); }
        }

        #region INotify
        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one. Otherwise it
        /// stores the value, runs onChanged, then raises PropertyChanged for the calling property.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Runs on the main thread because it replaces collections bound to the view. HideLoading
        /// runs at the end even if building the series throws.
        /// </summary>
        public override void OnCallBack()
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    PieChartSeries.Clear();
                    BarChartSeries.Clear();
                    // Sums ProfitLoss per symbol: two entries for one symbol of +3 each become a
                    // single point of +6. Entries without a symbol name are skipped.
                    ObservableCollection<KeyPair> Series = new ObservableCollection<KeyPair>();
                    foreach (var item in VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer)
                    {

                        try
                        {
                            if (item != null && !string.IsNullOrWhiteSpace(item.SymbolName))
                            {
                                try
                                {
                                    var currentItem = Series.Where(p => p.Name == item.SymbolName.ToString());
                                    if (currentItem != null && currentItem.Count() > 0)
                                        currentItem.First().Value = currentItem.First().Value + ((double)item.ProfitLoss);
                                    else
                                        Series.Add(new KeyPair { ID = item.SymbolName, Name = item.SymbolName, Value = (double)item.ProfitLoss });
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // The pie shows up to ten symbols with positive totals, largest first. Zero
                    // and negative totals are left out.
                    PieChartSeries = new ObservableCollection<KeyPair>(Series.Where(p => p.Value > 0).OrderByDescending(p => p.Value).Take(10));
                    // The bar chart holds up to five gainers, largest first, followed by up to
                    // five losers, largest loss first. For totals B +6, A +5, C −4 and D −1, the
                    // bars are B, A, C, D. Symbols totalling zero appear in neither chart.
                    BarChartSeries = new ObservableCollection<KeyPair>(Series.Where(p => p.Value > 0).OrderByDescending(p => p.Value).Take(5));
                    foreach (var item in Series.Where(p => p.Value < 0).OrderBy(p => p.Value).Take(5))
                        BarChartSeries.Add(item);
                    // True when no symbol has a positive total, even if there are losses to show
                    // on the bar chart.
                    NoPieChartData = true;
                    if (PieChartSeries.Count > 0)
                        NoPieChartData = false;

                    // The sender passed to listeners is the boxed value true, not this view model.
                    if (OnDataupdate != null)
                        OnDataupdate(true, new EventArgs());
                }
                catch
                { }
                UserDialogs.Instance.HideLoading();
            });
        }
    }
}
