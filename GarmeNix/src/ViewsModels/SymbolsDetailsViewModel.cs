/*
 * Turns one symbol record into display-ready text and visibility flags for a symbol details page,
 * and offers a back command that pops the navigation stack. All the work happens in the Symbol
 * setter, which the constructor calls. It derives the digits text, the parent symbol name and
 * trading type, the weekly session text and three daily break ranges, and stores each in its own
 * bound property. Each of those properties goes through SetProperty, so the view is notified only
 * when a derived value actually changes.
 */
namespace GarmeNix.ViewsModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using GarmeNix.Responses;
    using Xamarin.CommunityToolkit.Helpers;
    using Xamarin.Forms;

    /// <summary>
    /// Bound to a details page. The collection-changed event is declared here, but the code shown
    /// only raises PropertyChanged.
    /// </summary>
    class SymbolsDetailsViewModel : INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// The symbol must be non-null, because the Symbol setter reads its members right away.
        /// </summary>
        public SymbolsDetailsViewModel(MWSymbol symbol)
        {

            Symbol = symbol;
        }

        MWSymbol _MWSymbol;
        /// <summary>
        /// The derived fields are recomputed on every assignment, even when SetProperty finds the
        /// value unchanged. A flag pair or break text is only written on the branch that applies,
        /// so text from an earlier symbol is not cleared.
        /// </summary>
        public MWSymbol Symbol
        {
            get => _MWSymbol;
            set
            {
                SetProperty(ref _MWSymbol, value);

                // The sign is dropped, so a PipLocation of -4 and one of 4 both show as "4".
                Digits = Math.Abs(value.PipLocation).ToString();

                // Parent name and trading type are filled only for a ParentId other than 1. If the
                // buffer has no entry for the parent, ParentSymbolName keeps whatever value it
                // held before.
                if (value.ParentId != 1)
                {
                    if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(value.ParentId, out MWSymbol symbol))
                    {
                        ParentSymbolName = symbol.Name;
                    }
                    if (value.JustClose)
                    {
                        TradingType = LocalizationResourceManager.Current.GetValue("JustClose");
                    }
                    else
                    {
                        TradingType = LocalizationResourceManager.Current.GetValue("FullTrade");
                    }
                }

                // Day and time are joined into strings before comparing, so both the day and the
                // time must match. When they are equal, the session strings are left untouched and
                // only the AlwaysVisible pair is switched.
                if ((value.WeeklyOpenDay + " " + value.WeeklyOpenTime) == (value.WeeklyCloseDay + " " + value.WeeklyCloseTime))
                {
                    // AlwaysVisible and AlwaysNotVisible are always set as opposites, giving the
                    // view one flag for each of the two layouts.
                    AlwaysVisible = true;
                    AlwaysNotVisible = false;
                }

                else
                {
                    AlwaysNotVisible = true;
                    AlwaysVisible = false;
                    // The hh\:mm format prints only the hours and minutes parts, so 9 hours 5
                    // minutes becomes "09:05".
                    WeeklyClosingSession = value.WeeklyCloseDay + " " + value.WeeklyCloseTime.ToString(@"hh\:mm");
                    WeeklyOpeningSession = value.WeeklyOpenDay + " " + value.WeeklyOpenTime.ToString(@"hh\:mm");
                }
                // A break whose close and open times are both zero counts as absent. Only its
                // visibility flag changes, and the old BreakTime1 text stays in place.
                if (value.DailyCloseTime1 == new TimeSpan(0, 0, 0) && value.DailyOpenTime1 == new TimeSpan(0, 0, 0))
                {
                    Break1Visible = false;
                }
                else
                {
                    Break1Visible = true;
                    // A close time of 12:00 and an open time of 13:00 produce "12:00-13:00".
                    BreakTime1 = value.DailyCloseTime1.ToString(@"hh\:mm") + "-" + value.DailyOpenTime1.ToString(@"hh\:mm");
                }

                // Uses the same zero-means-absent rule as the first break.
                if (value.DailyCloseTime2 == new TimeSpan(0, 0, 0) && value.DailyOpenTime2 == new TimeSpan(0, 0, 0))
                {
                    Break2Visible = false;
                }
                else
                {
                    Break2Visible = true;
                    BreakTime2 = value.DailyCloseTime2.ToString(@"hh\:mm") + "-" + value.DailyOpenTime2.ToString(@"hh\:mm");
                }
                // Uses the same zero-means-absent rule, applied to the third break.
                if (value.DailyCloseTime3 == new TimeSpan(0, 0, 0) && value.DailyOpenTime3 == new TimeSpan(0, 0, 0))
                {
                    Break3Visible = false;
                }
                else
                {
                    Break3Visible = true;
                    BreakTime3 = value.DailyCloseTime3.ToString(@"hh\:mm") + "-" + value.DailyOpenTime3.ToString(@"hh\:mm");
                }
            }
        }
        string _WeeklyOpeningSession;
        public string WeeklyOpeningSession
        {
            get => _WeeklyOpeningSession;
            set => SetProperty(ref _WeeklyOpeningSession, value);
        }

        string _WeeklyClosingSession;
        public string WeeklyClosingSession
        {
            get => _WeeklyClosingSession;
            set => SetProperty(ref _WeeklyClosingSession, value);
        }
        bool _AlwaysVisible;
        public bool AlwaysVisible
        {
            get => _AlwaysVisible;
            set => SetProperty(ref _AlwaysVisible, value);
        }
        bool _AlwaysNotVisible;
        public bool AlwaysNotVisible
        {
            get => _AlwaysNotVisible;
            set => SetProperty(ref _AlwaysNotVisible, value);
        }

        bool _Break1Visible;
        public bool Break1Visible
        {
            get => _Break1Visible;
            set => SetProperty(ref _Break1Visible, value);
        }
        bool _Break2Visible;
        public bool Break2Visible
        {
            get => _Break2Visible;
            set => SetProperty(ref _Break2Visible, value);
        }
        bool _Break3Visible;
        public bool Break3Visible
        {
            get => _Break3Visible;
            set => SetProperty(ref _Break3Visible, value);
        }

        string _BreakTime1;
        public string BreakTime1
        {
            get => _BreakTime1;
            set => SetProperty(ref _BreakTime1, value);
        }

        string _BreakTime2;
        public string BreakTime2
        {
            get => _BreakTime2;
            set => SetProperty(ref _BreakTime2, value);
        }

        string _BreakTime3;
        public string BreakTime3
        {
            get => _BreakTime3;
            set => SetProperty(ref _BreakTime3, value);
        }
        string _ParentSymbolName;
        public string ParentSymbolName
        {
            get => _ParentSymbolName;
            set => SetProperty(ref _ParentSymbolName, value);
        }

        string _Digits;
        public string Digits
        {
            get => _Digits;
            set => SetProperty(ref _Digits, value);
        }

        string _TradingType;
        public string TradingType
        {
            get => _TradingType;
            set => SetProperty(ref _TradingType, value);
        }

        #region Handle Back Button

        /// <summary>
        /// The getter builds a new Command each time it is read. The PopAsync task is not awaited,
        /// so the back navigation finishes after the command returns.
        /// </summary>
        public ICommand BackCommand => new Command(ExecuteBackButton);
        void ExecuteBackButton()
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }

        #endregion

        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value, runs onChanged, then raises PropertyChanged under the
        /// caller's property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs changeAction)
        {
            if (CollectionChanged == null)
                return;
            CollectionChanged(this, changeAction);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied into a local first, so a handler removed between the null
            // check and the call cannot cause a null dereference.
            var changed = PropertyChanged;
            if (changed == null)
                return;
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
