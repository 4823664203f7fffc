/*
 * Builds per-symbol profit and loss charts for an analytics screen from account history held in a
 * shared data buffer. Picking a period filter calls LoadData, which shows a loading dialog and
 * asks the client service for that many days of history, passing this view model along. OnCallBack
 * then totals ProfitLoss by symbol, fills a pie series with the biggest gains and a bar series
 * with the biggest gains and losses, sets the empty-data flags and hides the dialog. The first
 * LoadData call, made when the constructor selects the default filter, loads nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix
{
    public class AnalyticsViewModel : BaseViewModel
    {
        /// <summary>
        /// Period choices; each ID is the day count sent with the history request, and -1 goes with
        /// the AllHistory label.
        /// </summary>
        private ObservableCollection<KeyPair> _filters;
        private KeyPair _selectedFilter;

        private ObservableCollection<KeyPair> _pieChartSeries;
        private ObservableCollection<KeyPair> _barChartSeries;

        /// <summary>
        /// Set from the shared history buffer in the constructor; the HistoryList getter reads the
        /// buffer directly instead of this field.
        /// </summary>
        public ObservableCollection<AccountHistory> _historyList;

        private bool _noPieChartData;
        private bool _noBarChartData;

        public AnalyticsViewModel()
        {
            _filters = new ObservableCollection<KeyPair>
            {
                new KeyPair { ID = "1", Name = LocalizationResourceManager.Current.GetValue("LastDay")  },
                new KeyPair { ID = "7", Name = LocalizationResourceManager.Current.GetValue("LastWeek")  },
                new KeyPair { ID = "30", Name = LocalizationResourceManager.Current.GetValue("LastMonth")  },
                new KeyPair { ID = "-1", Name = LocalizationResourceManager.Current.GetValue("AllHistory")  },
            };
            _pieChartSeries = new ObservableCollection<KeyPair>();
            _barChartSeries = new ObservableCollection<KeyPair>();
            
            _historyList = VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer;
            // Selecting the second filter, the seven-day one, goes through the setter and so calls
            // LoadData once; that first call only sets notFirstTime, so construction sends no
            // request.
            this.SelectedFilter = this.Filters[1];
        }

        public ObservableCollection<KeyPair> Filters
        {
            get { return _filters; }
            set
            {
                SetProperty(ref _filters, value);
            }
        }

        public KeyPair SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                // Re-selecting the same item does nothing, so there is no reload; LoadData
                // receives the new value only after SetProperty has stored it.
                if (_selectedFilter != value)
                {
                    SetProperty(ref _selectedFilter, value);
                    LoadData(_selectedFilter);
                }
            }
        }

        public ObservableCollection<KeyPair> PieChartSeries
        {
            get { return _pieChartSeries; }
            set { SetProperty(ref _pieChartSeries, value); }
        }

        public ObservableCollection<KeyPair> BarChartSeries
        {
            get { return _barChartSeries; }
            set { SetProperty(ref _barChartSeries, value); }
        }

        public ObservableCollection<AccountHistory> HistoryList
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer;
            }
            set
            {
                SetProperty(ref _historyList, value);
            }
        }

        public bool NoPieChartData
        {
            get { return _noPieChartData; }
            set { SetProperty(ref _noPieChartData, value); }
        }

        public bool NoBarChartData
        {
            get { return _noBarChartData; }
            set { SetProperty(ref _noBarChartData, value); }
        }

        public long AccountID;
        /// <summary>
        /// Stays false until LoadData has run once; the first call returns early so the
        /// constructor's default selection starts no request.
        /// </summary>
        bool notFirstTime = false;
        public void LoadData(KeyPair _SelectedFilter)
        {
            try
            {
                if (notFirstTime)
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("");
                }
                else
                {
                    notFirstTime = true;
                    return;
                }
                // Copied from the app manager on every load; nothing else in this class reads it.
                AccountID = VertexAppManager.Instance.SelectedAccount;
                if (_SelectedFilter != null
                       && !string.IsNullOrWhiteSpace(_SelectedFilter.ID))
                {
                    // Falls back to 1 day when the ID is not an integer; "30" gives 30, and "-1"
                    // is passed on unchanged.
                    var dayFilter = 1;
                    try
                    {
                        dayFilter = int.Parse(_SelectedFilter.ID);
                    }
                    catch (Exception)
                    {

                    }

                    // Passes this view model to the service; the charts are built in OnCallBack,
                    // which reads the shared buffer and hides the loading dialog shown above.
                    VertexAppManager.Instance.ClientService.GetAccountAnaltyicsHistoryInChart(dayFilter, this);

                }
            }
            catch (Exception ex)
            {
                // Hiding the dialog here keeps it from staying open after a failed request.
                VertexAppManager.Instance.TrackError(ex);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        public override void OnCallBack()
        {
            // Marshalled to the main thread because it replaces bound collections and flags.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Cleared first, though both are replaced by new collections further down.
                    PieChartSeries.Clear();
                    BarChartSeries.Clear();
                    // Holds one KeyPair per symbol name, with Value as the summed ProfitLoss; null
                    // items and items with a blank symbol name are skipped.
                    var symbolProfitLossAll = new ObservableCollection<KeyPair>();
                    foreach (var item in VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer)
                    {
                        try
                        {
                            if (item != null && !string.IsNullOrWhiteSpace(item.SymbolName))
                            {
                                try
                                {
                                    // Linear search by name; at most one entry per symbol exists,
                                    // because a new one is added only when none matches.
                                    var item1 = symbolProfitLossAll.Where(p => p.Name == item.SymbolName.ToString());
                                    if (item1 != null && item1.Count() > 0)
                                    {
                                        // Adds this record's ProfitLoss to the symbol's running
                                        // total, so records of +30 and -10 for one symbol give 20.
                                        item1.First().Value = (double)(item1.First().Value + (double)item.ProfitLoss);
                                    }
                                    else
                                    {
                                        symbolProfitLossAll.Add(new KeyPair { ID = item.SymbolName, Name = item.SymbolName, Value = (double)item.ProfitLoss });
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // Pie keeps up to ten symbols with positive totals, highest first; with totals
                    // A=+50, B=-20, C=0, D=+10 it holds [A, D].
                    this.PieChartSeries =
                       new ObservableCollection<KeyPair>(symbolProfitLossAll.Where(p => p.Value > 0).OrderByDescending(p => p.Value).Take(10));

                    // Bar starts with up to five top gains; with the totals above it begins as [A,
                    // D].
                    this.BarChartSeries =
                        new ObservableCollection<KeyPair>(symbolProfitLossAll.Where(p => p.Value > 0).OrderByDescending(p => p.Value).Take(5));

                    // Appends up to five losses, most negative first, so the example bar becomes
                    // [A, D, B]; zero totals appear in neither chart.
                    foreach (var item in symbolProfitLossAll.Where(p => p.Value < 0).OrderBy(p => p.Value).Take(5))
                    {
                        this.BarChartSeries.Add(item);
                    }
                    
                    // Both flags start true and are cleared only when their series has entries.
                    this.NoPieChartData = true;
                    this.NoBarChartData = true;

                    if (this.PieChartSeries.Count > 0)
                    {
                        this.NoPieChartData = false;
                    }

                    if (this.BarChartSeries.Count > 0)
                    {
                        this.NoBarChartData = false;
                    }
                }
                catch (Exception ex)
                {
                    VertexAppManager.Instance.TrackError(ex);
                }
                // Outside the try, so the dialog is hidden even when building the series fails.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            });
        }
    }
}
