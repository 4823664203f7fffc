/*
 * Represents a price alert on one symbol. It keeps the alert's display text and live price in step
 * with that symbol. Assigning SymbolID looks up the symbol and subscribes to its changes. After
 * that, each symbol change copies its bid or ask into CurrentPrice and PriceColor, depending on
 * Condition. Condition values 1 and 2 use the bid, and 3 and 4 use the ask. HitTime decides
 * AlertHit, and a fixed date string marks an alert that has not fired.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.Responses
{
    public class Alert : INotifyPropertyChanged, INotifyCollectionChanged
    {
        bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                SetProperty(ref enabled, value);
            }
        }

        long id;
        public long AlertId
        {
            get { return id; }
            set
            {
                SetProperty(ref id, value);
            }
        }

        string SymId;
        public string SymbolID
        {
            get { return SymId; }
            set
            {
                // The id is stored first. It is then parsed with long.Parse, so a null or
                // non-numeric id throws after the store.
                SetProperty(ref SymId, value);

                #region getting symbol name
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(value), out mWSymbol);

                if (mWSymbol != null)
                {
                    // The handler is attached only when a symbol was found. If none was found,
                    // SymbolName becomes null and prices are never refreshed.
                    mWSymbol.PropertyChanged += MWSymbol_PropertyChanged;
                }
                SymbolName = mWSymbol?.Name;
                #endregion
            }
        }
        MWSymbol mWSymbol;
        private void MWSymbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the symbol refreshes the price. A Condition outside 1 to 4
            // leaves CurrentPrice and PriceColor untouched.
            switch (Condition)
            {
                case 1:
                    CurrentPrice = mWSymbol.FormattedBidWithSpread;
                    PriceColor = (Color)mWSymbol.BidColor;
                    break;
                case 2:
                    CurrentPrice = mWSymbol.FormattedBidWithSpread;
                    PriceColor = (Color)mWSymbol.BidColor;
                    break;
                case 3:
                    CurrentPrice = mWSymbol.FormattedAskWithSpread;
                    PriceColor = (Color)mWSymbol.AskColor;
                    break;
                case 4:
                    CurrentPrice = mWSymbol.FormattedAskWithSpread;
                    PriceColor = (Color)mWSymbol.AskColor;
                    break;

            }
        }
        string _CurrentPrice;

        public string CurrentPrice
        {
            get { return _CurrentPrice; }
            set { SetProperty(ref _CurrentPrice, value); }
        }

        Color _PriceColor;
        public Color PriceColor
        {
            get { return _PriceColor; }
            set
            {
                SetProperty(ref _PriceColor, value);
            }
        }
        string symbolName;
        public string SymbolName {
            get { return symbolName; }
            set { SetProperty(ref symbolName, value); }
        }
        
        int condition;
        public int Condition
        {
            get { return condition; }
            set
            {
                SetProperty(ref condition, value);
                // The condition is stored even when no symbol is known, but the price fill below
                // then gets skipped. Assigning SymbolID before Condition fills the price at once.
                if (mWSymbol == null)
                    return;
                switch (condition)
                {
                    case 1:
                        // For example, condition 1 with Value 1.25 gives the localized
                        // BidGreaterThan text followed by " 1.25".
                        ConditionDescription = LocalizationResourceManager.Current.GetValue("BidGreaterThan") + String.Format(" {0}", Value);
                        CurrentPrice = mWSymbol.FormattedBidWithSpread;
                        PriceColor = (Color)mWSymbol.BidColor;
                        break;
                    case 2:
                        ConditionDescription = LocalizationResourceManager.Current.GetValue("BidLessThan") + String.Format(" {0}", Value);
                        CurrentPrice = mWSymbol.FormattedBidWithSpread;
                        PriceColor = (Color)mWSymbol.BidColor;
                        break;
                    case 3:
                        ConditionDescription = LocalizationResourceManager.Current.GetValue("AskGreaterThan") + String.Format(" {0}", Value);
                        CurrentPrice = mWSymbol.FormattedAskWithSpread;
                        PriceColor = (Color)mWSymbol.AskColor;
                        break;
                    case 4:
                        ConditionDescription = LocalizationResourceManager.Current.GetValue("AskLessThan") + String.Format(" {0}", Value);
                        CurrentPrice = mWSymbol.FormattedAskWithSpread;
                        PriceColor = (Color)mWSymbol.AskColor;
                        break;

                }
            }
        }
        string condDesc;
        public string ConditionDescription {
            get
            {

                // The text is rebuilt from condition and Value on every read, so the stored
                // condDesc is never returned. Assigning ConditionDescription only serves to raise
                // its change notification.
                switch (condition)
                {
                    case 1:
                        return LocalizationResourceManager.Current.GetValue("BidGreaterThan") + String.Format(" {0}", Value);
                    case 2:
                        return LocalizationResourceManager.Current.GetValue("BidLessThan") + String.Format(" {0}", Value);
                    case 3:
                        return LocalizationResourceManager.Current.GetValue("AskGreaterThan") + String.Format(" {0}", Value);
                    case 4:
                        return LocalizationResourceManager.Current.GetValue("AskLessThan") + String.Format(" {0}", Value);
                    default:
                        return "";
                }

            }
            set { SetProperty(ref condDesc, value); }
        }
        decimal val;
        public decimal Value 
        {
            get { return val; }
            // Changing Value alters what ConditionDescription returns but raises no notification
            // for it.
            set { SetProperty(ref val, value); }
        }
        int type;
        public int Type {
            get { return type; }
            set { SetProperty(ref type, value); }
        }
        string hitTime;
        public string HitTime
        {
            get { return hitTime; }
            set {
                // The string 1/1/1900 means the alert has not fired, so AlertHit becomes false.
                // Any other value, including null, sets it true.
                if (value == "1/1/1900")
                {
                    SetProperty(ref hitTime, value);
                    AlertHit = false;
                }
                else
                {
                    SetProperty(ref hitTime, value);
                    AlertHit = true;
                }
                
            }
        }
        public string HitDate
        {
            // HitDate is computed on each read with no notification of its own. It is empty for
            // the not-fired marker and otherwise shows the localized label, a colon and the time.
            get
            {
                if (HitTime == "1/1/1900")
                {
                    return "";
                }
                else
                {
                    return LocalizationResourceManager.Current.GetValue("HitTime")+ ": " + HitTime;
                }
            }
        }
        bool _ALertHit;
        public bool AlertHit
        {
            get { return _ALertHit; }
            set { SetProperty(ref _ALertHit, value); }
        }
        public string HitPrice { get ; set ; }

        /// <summary>
        /// Assigns and raises PropertyChanged only when EqualityComparer&lt;T&gt;.Default reports a
        /// difference, and returns whether a change happened.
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
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed(this, new PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
