using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Newtonsoft.Json;
using VFXConnections;
using Xamarin.Forms;
using System.Collections.Specialized;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.Responses
{
    /// <summary>
    /// Represents a marketwatch symbol. Holds information about the symbol and its properties.
    /// </summary>
    public class MWSymbol : INotifyPropertyChanged, INotifyCollectionChanged
    {
        public DateTime LastQuote;
        public DateTime LocalLastAskQuote;
        public DateTime LocalLastBidQuote;
        /// <summary>
        /// Initializes a new objecct of type <see cref="MWSymbol"/>
        /// </summary>
        public MWSymbol()
        {
            // Both timestamps start at construction time and advance only when the matching price
            // moves.
            LocalLastAskQuote = DateTime.Now;
            LocalLastBidQuote = DateTime.Now;
        }

        /// <summary>
        /// Trading Types.
        /// </summary>
        public enum TrdaingTypeEnum
        {
            /// <summary>
            /// Indicates <see cref="Fulltrade"/>
            /// </summary>
            Fulltrade,
            /// <summary>
            /// Indicates <see cref="BuyOnly"/>
            /// </summary>
            BuyOnly,
            /// <summary>
            /// Indicates <see cref="Fixing"/>
            /// </summary>
            Fixing
        }

        /// <summary>
        /// Trading type of the symbol
        /// </summary>
        [JsonProperty("TradingType")]
        public TrdaingTypeEnum TradingType
        {
            get { return _TradingType; }
            set
            {
                SetProperty(ref _TradingType, value);
                // Fixing and BuyOnly both disable selling, but only Fixing changes the buy text.
                // Switching back to Fulltrade re-enables selling. BuyText and SellButtonDisabled
                // follow TradingType, not the separate BuyOnly flag.
                if (value == TrdaingTypeEnum.Fixing)
                {
                    BuyText = "BuyFixing";
                    SellButtonDisabled = true;
                }
                else if (value == TrdaingTypeEnum.BuyOnly)
                {
                    SellButtonDisabled = true;
                    BuyText = "BUY";
                }
                else
                {
                    SellButtonDisabled = false;
                    BuyText = "BUY";
                }
            }
        }
        private TrdaingTypeEnum _TradingType;

        /// <summary>
        /// BUY text displayed in MW details. It changes based on the symbol <see cref="TrdaingTypeEnum"/>
        /// </summary>
        [JsonIgnore]
        public string BuyText
        {
            get { return _BuyText; }
            set { SetProperty(ref _BuyText, value); }
        }
        private string _BuyText;

        /// <summary>
        /// A flag that indicates whether sell button is disabled or not
        /// </summary>
        public bool SellButtonDisabled
        {
            get { return _SellButtonDisabled; }
            set { SetProperty(ref _SellButtonDisabled, value); }
        }
        private bool _SellButtonDisabled;


        /// <summary>
        /// It is used in the chart. It used as the minimum value of the chart data cruve.
        /// </summary>
        public Double DataMinimum
        {
            get { return dataminimum; }
            set { SetProperty(ref dataminimum, value); }
        }
        double dataminimum;

        /// <summary>
        /// Refreshes the chart data
        /// </summary>
        public void UpdateData()
        {
            VertexAppManager.Instance.ClientService.GetChartHistory(this.Id);
        }

        /// <summary>
        /// Data for the simple chart.
        /// </summary>
        public ObservableCollection<Model> SimpleChartData { get; set; } = new ObservableCollection<Model>();

        /// <summary>
        /// Chached data
        /// </summary>
        public List<MWSymbol> ChildSymbols = new List<MWSymbol>();
        public List<DeliveryItem> DeliveryItems = new List<DeliveryItem>();



        /// <summary>
        /// The group header of the symbol
        /// </summary>
        [JsonIgnore]
        public string GroupHeader
        {
            get { return _groupHeader; }
            set { SetProperty(ref _groupHeader, value); }
        }
        string _groupHeader;

        /// <summary>
        /// A flag that indicates favorite status
        /// </summary>
        [JsonIgnore]
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                // The label names the action the user can take next, so a watched symbol offers
                // "Unwatch". It is set before the flag changes and looked up in the language
                // current at that moment.
                if (value)
                    FavoriteDesc = LocalizationResourceManager.Current.GetValue("Unwatch");
                else
                    FavoriteDesc = LocalizationResourceManager.Current.GetValue("Watch");

                SetProperty(ref _isFavorite, value);
            }
        }
        bool _isFavorite;

        public string FavoriteDesc
        {
            get { return _FavoriteDesc; }
            set { SetProperty(ref _FavoriteDesc, value); }
        }
        /// <summary>
        /// This initialiser runs for every instance, so LocalizationResourceManager.Current has to
        /// be usable before any MWSymbol is created, including by JSON deserialisation.
        /// </summary>
        string _FavoriteDesc = LocalizationResourceManager.Current.GetValue("Watch");

        /// <summary>
        /// A flag that indicates whether the symbol is visible or not. Showing/Hiding symbols in MW directly effects this flag.
        /// </summary>
        public bool IsVisible
        {
            get { return _Isvisible; }
            set { SetProperty(ref _Isvisible, value); }
        }

        bool _Isvisible;

        /// <summary>
        /// A flag that indicates whether the symbol is displayed or not due to searching in the same time.
        /// </summary>
        public bool IsDisplay
        {
            get { return isDisplay; }
            set
            {
                SetProperty(ref isDisplay, value);


            }
        }

        public bool TempIsDisplay
        {
            get { return tempisDisplay; }
            set
            {
                SetProperty(ref tempisDisplay, value);
            }
        }

        bool tempisDisplay = true;
        bool isDisplay;

        /// <summary>
        /// The index of the symbol in all sorted symbols
        /// </summary>
        public int AllIndex
        {
            get { return _AllIndex; }
            set
            {
                _AllIndex = value;
            }
        }
        int _AllIndex;

        /// <summary>
        /// The index of the symbol in favorite sorted symbols
        /// </summary>
        public int FavoritIndex { get; set; }

        /// <summary>
        /// The index of the symbol in grouping sorted symbols
        /// </summary>
        public int GroupingIndex { get; set; }

        /// <summary>
        /// The reference symbol of the symbol
        /// </summary>
        [JsonProperty("RefSymbol")]
        public int RefSymbol { get; set; }

        /// <summary>
        /// The factor of the symbol
        /// </summary>
        [JsonProperty("SymbolFactor")]
        public decimal SymbolFactor { get; set; }

        /// <summary>
        /// IndicatesPriceCase
        /// </summary>
        [JsonProperty("PriceCase")]
        public decimal PriceCase { get; set; }

        /// <summary>
        /// IndicatesRefPriceCase
        /// </summary>
        [JsonProperty("RefPriceCase")]
        public decimal RefPriceCase { get; set; }

        /// <summary>
        /// The type of the symbol
        /// </summary>
        [JsonProperty("Type")]
        public long Type { get; set; }
        /// <summary>
        /// The name of the symbol
        /// </summary>
        [JsonProperty("Name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        string _name;

        /// <summary>
        /// Replaces the latest chart data with the given data candle.
        /// </summary>
        /// <param name="previousCandle">Previouse caldle</param>
        /// <param name="newCandle">    new chart data candle which will substitutes the last candle on the chart</param>
        /// <param name="period">       period of the chart; must be equal to the current period of the chart
        ///                             </param>
        internal void RefreshChartData(ChartData previousCandle, ChartData newCandle, int period)
        {
            if (ChartPeriod == period)
            {
                // Only the last candle is replaced, and only when the period matches the chart's
                // current period. A candle for any other period is dropped.
                this.ChartHalfTick = newCandle;
            }
        }

        /// <summary>
        /// The unit of the amount field 
        /// </summary>
        public long AmountUnitId
        {
            get { return unitId; }
            set { SetProperty(ref unitId, value); }
        }
        private long unitId;

        /// <summary>
        /// Unit discription of the amount field
        /// </summary>
        public string AmountUnitDescription
        {
            get { return UnitDescription; }
            set { SetProperty(ref UnitDescription, value); }
        }
        string UnitDescription;


        /// <summary>
        /// the spread of the symbol
        /// </summary>
        [JsonProperty("SpreadOffset")]
        public long SpreadOffset { get; set; }
        /// <summary>
        /// the price of the symbol
        /// </summary>
        [JsonProperty("PriceOffset")]
        public decimal PriceOffset { get; set; }


        /// <summary>
        /// the spread type of the symbol
        /// </summary>
        [JsonProperty("SpreadType")]
        public int SpreadType { get; set; }

        /// <summary>
        /// A flag indicates whether to stop trading if there are no prices for the symbol
        /// </summary>
        [JsonProperty("StopTradeIfNoPrices")]
        public bool StopTradeIfNoPrices { get; set; }
        /// <summary>
        /// Indicates the period in which to stop trading if there are no prices for the symbol
        /// </summary>
        [JsonProperty("StopTradeAfterSeconds")]
        public string StopTradeAfterSeconds { get; set; }
        /// <summary>
        /// Maximum allowed deal for the symbol
        /// </summary>
        [JsonProperty("MaxAmountPerDeal")]
        public decimal MaxAmountPerDeal
        {
            get { return _MaxAmountPerDeal; }
            set
            {
                SetProperty(ref _MaxAmountPerDeal, value);
                // Same ordering rule as MinAmountPerDeal: MaxAmountWithUnit is built from the unit
                // description current at this moment.
                FormattedMaxAmount = VFXUtils.SetAmmount(value, this);
            }
        }
        private decimal _MaxAmountPerDeal;


        /// <summary>
        /// The trading status of the symbol; if it is true the symbol is closed
        /// </summary>
        public bool TradingStatus
        {
            get { return tradingStatus; }
            set
            {
                SetProperty(ref tradingStatus, value);
                // SymbolIsLocked is recomputed from both flags in both setters, so it is true
                // whenever either TradingStatus or JustClose is true.
                SymbolIsLocked = TradingStatus || JustClose;
            }
        }
        bool tradingStatus;


        /// <summary>
        /// Text of the trading status boolean
        /// </summary>
        public string TradingStatusDesc
        {
            get
            {
                if (TradingStatus)
                    return LocalizationResourceManager.Current.GetValue("Close");
                else
                    return LocalizationResourceManager.Current.GetValue("Open");
            }
        }

        /// <summary>
        /// indicates whether the symbol is locked or not based on the market opening and position opening availability
        /// </summary>
        public bool SymbolIsLocked
        {
            get
            {
                return _SymbolIsLocked;
            }
            set
            {
                SetProperty(ref _SymbolIsLocked, value);
            }
        }
        private bool _SymbolIsLocked;

        /// <summary>
        ///  Minimum allowed deal for the symbol
        /// </summary>
        [JsonProperty("MinAmountPerDeal")]
        public decimal MinAmountPerDeal
        {
            get { return _MinAmountPerDeal; }
            set
            {
                SetProperty(ref _MinAmountPerDeal, value);
                // FormattedMinAmount also rebuilds MinAmountWithUnit from the unit description
                // held at this moment. AmountUnitDescription therefore has to be set before the
                // amount for the unit text to be right, and changing the unit afterwards does not
                // refresh it.
                this.FormattedMinAmount = VFXUtils.SetAmmount(value, this);

                if (value != 0)
                {
                    // Derives the number of digits from the magnitude of the minimum deal. 0.01
                    // gives |log10| = 2, and 0.5 gives ceil(0.301) = 1. Amounts of 1 or more also
                    // yield a count: 1000 gives 3, and exactly 1 gives 0. The zero branch is
                    // needed because log10(0) is negative infinity.
                    this.MaxDigits = (int)Math.Ceiling(Math.Abs(Math.Log10((double)value)));
                }
                else
                    MaxDigits = 1;

            }
        }
        private decimal _MinAmountPerDeal;

        /// <summary>
        /// Maxmum allowed digits for buy and sale lots
        /// </summary>
        public int MaxDigits
        {
            get { return maxDigits; }
            set { SetProperty(ref maxDigits, value); }
        }
        int maxDigits;

        /// <summary>
        /// Represents an offset for the limit order price
        /// </summary>
        public decimal LimitOffsetValue { get; set; }
        /// <summary>
        /// Represents an offset for the stop order price
        /// </summary>
        public decimal StopOffsetValue { get; set; }


        /// <summary>
        /// indicates the pip value of the symbol
        /// </summary>
        public decimal PipValue { get { return 1 * (decimal)Math.Pow(10, PipLocation); } }


        /// <summary>
        /// The commission of the symbol
        /// </summary>
        [JsonProperty("Commission")]
        public decimal Commission { get; set; }
        /// <summary>
        /// Tick order limit order offset
        /// </summary>
        [JsonProperty("LimitOffset")]
        public decimal LimitOffset { get; set; }
        /// <summary>
        /// Tick order stop order offset
        /// </summary>
        [JsonProperty("StopOffset")]
        public decimal StopOffset { get; set; }
        /// <summary>
        /// The pip value of the symbol
        /// </summary>
        [JsonProperty("PipLocation")]
        public int PipLocation
        {
            get { return _pipLocation; }
            set { SetProperty(ref _pipLocation, value); }
        }

        [JsonIgnore]
        int _pipLocation;

        /// <summary>
        /// The spread of the symbol
        /// </summary>
        [JsonProperty("Spread")]
        public string Spread
        {
            get { return spread; }
            set
            {
                // Null or empty is kept as given, and everything else is normalised to an integer
                // string. Spread raises no change notification.
                if (string.IsNullOrEmpty(value))
                {
                    spread = value;
                    return;
                }

                decimal s;
                decimal.TryParse(value, out s);
                if (s != 0)
                {
                    // Rounds to a whole number with midpoints away from zero, so "2.5" becomes "3"
                    // and "2.4" becomes "2". Text that fails to parse leaves s at 0 and is stored
                    // as "0". Parsing uses the current culture.
                    s = Math.Round(s, 0, MidpointRounding.AwayFromZero);
                }
                spread = s.ToString();
            }
        }
        string spread;

        /// <summary>
        /// The plus value for the source
        /// </summary>
        public decimal SourcePlus { get; set; }

        /// <summary>
        /// Indicates the offset type of the symbol
        /// </summary>
        public string OffsetType { get; set; }

        /// <summary>
        /// Indicates whether the symbol is used or not
        /// </summary>
        [JsonProperty("IsUsed")]
        public bool IsUsed { get; set; }
        /// <summary>
        /// Indicates private key of the symbol
        /// </summary>
        [JsonProperty("HasPriv")]
        public bool HasPriv { get; set; }
        /// <summary>
        /// Indicates whether the symbol is suspended for new positions or not
        /// </summary>
        [JsonProperty("JustClose")]
        public bool JustClose
        {
            get { return justclose; }
            set
            {
                SetProperty(ref justclose, value);
                // Mirrors the TradingStatus setter. Any new locking condition has to be added in
                // both places.
                SymbolIsLocked = TradingStatus || JustClose;
            }
        }
        bool justclose;
        /// <summary>
        /// Indicates whther the symbol is in buy only mode or not
        /// </summary>
        [JsonProperty("BuyOnly")]
        public bool BuyOnly { get; set; }
        /// <summary>
        /// Indicates whether the symbol is deliverable or not
        /// </summary>
        [JsonProperty("IsDelivery")]
        public bool IsDelivery { get; set; }
        /// <summary>
        /// Factor for the symbol's main amount unit given in the account currency.
        /// </summary>
        [JsonProperty("MainUnitFactor")]
        public decimal MainUnitFactor { get; set; }
        /// <summary>
        /// Binary payout for the symbol
        /// </summary>
        [JsonProperty("BinaryPayout")]
        public string BinaryPayout { get; set; }
        /// <summary>
        /// Binary period for the symbol
        /// </summary>
        [JsonProperty("BinaryPeriod")]
        public string BinaryPeriod { get; set; }
        /// <summary>
        /// The maximum allowed lot per symbol according to the quantity volume group
        /// </summary>
        [JsonProperty("MaxQuantity")]
        public string MaxQuantity
        {
            get { return maxQuantity; }
            // MaxQuantity is stored first so that the formatter parses the new value rather than
            // the previous one.
            set { SetProperty(ref maxQuantity, value); FormattedMaxQuantity = value; }
        }
        string maxQuantity;

        public string FormattedMaxQuantity
        {
            get { return formattedMaxQuantity; }
            set
            {
                // "-1" marks the absence of a limit and is shown as the localised "None".
                if (value == "-1")
                    value = LocalizationResourceManager.Current.GetValue("None");
                else if (!string.IsNullOrEmpty(value))
                    value = VFXUtils.SetAmmount(decimal.Parse(this.MaxQuantity), this);

                SetProperty(ref formattedMaxQuantity, value);

            }
        }

        string formattedMaxQuantity;

        /// <summary>
        /// The difference between bid and ask prices expressed in points
        /// </summary>
        [JsonProperty("TickPip")]
        public long TickPip { get; set; }
        /// <summary>
        /// The expire date of the symbol if is a futures symbol
        /// </summary>
        public string ExpDate
        {
            get { return _ExpDate; }
            set
            {
                // Null is stored as an empty string, so ExpDate is never null once assigned. No
                // change notification is raised.
                if (value == null) value = "";
                _ExpDate = value;
            }
        }

        string _ExpDate;

        /// <summary>
        /// The parent ID of the symbol
        /// </summary>
        [JsonProperty("ParentID")]
        public long ParentId { get; set; }
        /// <summary>
        /// Description of the symbol if it is a futures symbol
        /// </summary>
        [JsonProperty("SymbolDesc")]
        public string SymbolDesc { get; set; }
        /// <summary>
        /// The default color of the symbol that the server has set
        /// </summary>
        [JsonProperty("MWColor")]
        public long MwColor { get; set; }
        /// <summary>
        /// Indicates whether the symbol is requotable or not
        /// </summary>
        [JsonProperty("Reqoutable")]
        public bool Reqoutable { get; set; }
        /// <summary>
        /// The ID of the symbol
        /// </summary>
        [JsonProperty("ID")]
        public long Id { get; set; }
        /// <summary>
        /// The bid of the symbol
        /// </summary>
        [JsonProperty("Bid")]
        public decimal Bid { get; set; }
        /// <summary>
        /// The ask of the symbol
        /// </summary>
        [JsonProperty("Ask")]
        public decimal Ask { get; set; }
        /// <summary>
        /// The high value of the symbol
        /// </summary>
        [JsonProperty("High")]
        public decimal High
        {
            get { return high; }
            set
            {
                SetProperty(ref high, value);
                // The text is regenerated on every set, even when SetProperty found the value
                // unchanged.
                TextHigh = VFXUtils.SetPrice(value, this);
            }
        }
        decimal high;

        /// <summary>
        /// The low value of the symbol
        /// </summary>
        [JsonProperty("Low")]
        public decimal Low
        {
            get { return low; }

            set
            {
                SetProperty(ref low, value);
                // Same as High: TextLow is rebuilt on each assignment.
                TextLow = VFXUtils.SetPrice(value, this);
            }
        }
        decimal low;

        /// <summary>
        /// The date and time for the last price of the symbol
        /// </summary>
        [JsonProperty("LastQuoteTime")]
        public string LastQuoteTime
        {
            get { return lastquotetime; }
            set { lastquotetime = value; }
        }
        string lastquotetime = "";

        public string LastQuoteTime1
        {
            get { return lastquotetime1; }
            set { SetProperty(ref lastquotetime1, value); }
        }
        public string lastquotetime1;



        /// <summary>
        /// The color of the bid price in the market watch
        /// </summary>
        public Color BidColor
        {
            get { return bidcolor; }
            set { SetProperty(ref bidcolor, value); }
        }

        Color bidcolor = Color.Gray;

        public Color BidProMWBgColor
        {
            get
            {
                return _bidProMWBgColor;
            }
            set
            {
                SetProperty(ref _bidProMWBgColor, value);
            }
        }
        Color _bidProMWBgColor = Color.Gray;

        /// <summary>
        /// The color of the ask price in the market watch
        /// </summary>
        public Color AskColor
        {
            get { return askcolor; }
            set { SetProperty(ref askcolor, value); }
        }

        Color askcolor = Color.Gray;

        public Color AskProMWBgColor
        {
            get { return askProMWBgColor; }
            set { SetProperty(ref askProMWBgColor, value); }
        }

        Color askProMWBgColor = Color.Gray;

        public Color AskProMWTextColor
        {
            get { return _askProMWTextColor; }
            set { SetProperty(ref _askProMWTextColor, value); }
        }

        Color _askProMWTextColor = Color.Gray;

        public Color BidProMWTextColor
        {
            get { return _bidProMWTextColor; }
            set { SetProperty(ref _bidProMWTextColor, value); }
        }

        Color _bidProMWTextColor = Color.Gray;

        /// <summary>
        /// Ask calculated using the spread
        /// </summary>
        [JsonProperty("AskWithSpread")]
        public decimal AskWithSpread
        {
            get { return askWithSpread; }
            set
            {
                // The previous value must be read before SetProperty overwrites the field, because
                // the direction colours are derived from it.
                decimal previous = this.askWithSpread;
                // The formatted text is set before the numeric value, so a listener on
                // FormattedAskWithSpread still reads the previous AskWithSpread.
                FormattedAskWithSpread = VFXUtils.SetPrice(value, this);

                SetProperty(ref askWithSpread, value);

                // Colours change only for symbols that are both displayed and used. Other symbols
                // still receive the new price and formatted text. IsDisplay starts false, so no
                // colouring happens until it is set.
                if (isDisplay && IsUsed)
                {
                    if (this.Name.ToLower() == "bitcoin")
                    {
                        Debug.WriteLine(((int)value).ToString().Length);
                    }

                    decimal diff = (previous - value);

                    // A first quote (previous 0) or an unchanged one shows no direction. Only the
                    // text colour goes back to grey, while AskColor and the background keep the
                    // last direction.
                    if ((diff) == 0 || previous == 0)
                    {
                        this.AskProMWTextColor = Color.Gray;
                        return;
                    }
                    else if (diff > 0)
                    {
                        // diff is previous minus new, so a positive diff means the ask fell and is
                        // shown in red. A rise is shown in green in the branch below.
                        if (this.AskColor != Color.FromHex("C4453E"))
                            this.AskColor = Color.FromHex("C4453E"); //red

                        if (this.AskProMWBgColor != Color.FromHex("C4453E"))
                            this.AskProMWBgColor = Color.FromHex("C4453E");

                        if (this.AskProMWTextColor != Color.White)
                            this.AskProMWTextColor = Color.White;
                        // LocalLastAskQuote is stamped only when the ask actually moves, so it
                        // keeps the construction time until the first move.
                        this.LocalLastAskQuote = DateTime.Now;
                    }
                    else
                    {
                        if (this.AskColor != Color.FromHex("66A659"))
                            this.AskColor = Color.FromHex("66A659"); //green

                        if (this.AskProMWBgColor != Color.FromHex("66A659"))
                            this.AskProMWBgColor = Color.FromHex("66A659");

                        if (this.AskProMWTextColor != Color.White)
                            this.AskProMWTextColor = Color.White;
                        this.LocalLastAskQuote = DateTime.Now;
                    }
                }
            }
        }
        decimal askWithSpread;

        /// <summary>
        /// The percentage of the price change
        /// </summary>
        public string PriceChangedPercentage
        {
            get { return priceChanged; }
            set { SetProperty(ref priceChanged, value); }
        }
        string priceChanged;

        /// <summary>
        /// The color of the price change
        /// </summary>
        public Color PriceChangedPercentageColor
        {
            get { return _PriceChangedPercentageColor; }
            set { SetProperty(ref _PriceChangedPercentageColor, value); }
        }
        private Color _PriceChangedPercentageColor;

        /// <summary>
        /// Bid calculated using the spread
        /// </summary>
        [JsonProperty("BidWithSpread")]
        public decimal BidWithSpread
        {
            get { return bidWithSpread; }
            set
            {
                decimal previous = this.bidWithSpread;
                // Same order as the ask: formatted text first, numeric value second.
                FormattedBidWithSpread = VFXUtils.SetPrice(value, this);

                SetProperty(ref bidWithSpread, value);

                // Same colouring rules as AskWithSpread: only displayed and used symbols are
                // coloured, and a drop shows red while a rise shows green.
                if (isDisplay && IsUsed)
                {
                    decimal diff = previous - value;
                    // A first or unchanged bid resets only the text colour. BidColor and the
                    // background keep the last direction.
                    if ((diff) == 0 || previous == 0)
                    {
                        this.BidProMWTextColor = Color.Gray;
                        return;
                    }
                    else if ((diff) > 0)
                    {
                        if (bidcolor != Color.FromHex("C4453E")) //red
                            BidColor = Color.FromHex("C4453E");

                        if (this.BidProMWBgColor != Color.FromHex("C4453E"))
                            this.BidProMWBgColor = Color.FromHex("C4453E");

                        if (this.BidProMWTextColor != Color.White)
                            this.BidProMWTextColor = Color.White;
                        // Stamped only on a real move, so this stays at the construction time
                        // until the bid first changes.
                        this.LocalLastBidQuote = DateTime.Now;
                    }
                    else
                    {
                        if (bidcolor != Color.FromHex("66A659")) // green
                            BidColor = Color.FromHex("66A659");

                        if (this.BidProMWBgColor != Color.FromHex("66A659"))
                            this.BidProMWBgColor = Color.FromHex("66A659");

                        if (this.BidProMWTextColor != Color.White)
                            this.BidProMWTextColor = Color.White;
                        this.LocalLastBidQuote = DateTime.Now;
                    }
                }
            }
        }
        decimal bidWithSpread;

        /// <summary>
        /// Formatted ask with spread
        /// </summary>
        [JsonIgnore]
        public string FormattedAskWithSpread
        {
            get { return formattedaskwithspread; }
            set { SetProperty(ref formattedaskwithspread, value); }
        }
        [JsonIgnore]
        string formattedaskwithspread;

        /// <summary>
        /// Formatted low price
        /// </summary>
        /// <value>formatted low</value>
        public string TextLow
        {
            get { return textlow; }
            set { SetProperty(ref textlow, value); }
        }
        string textlow;
        /// <summary>
        /// Formatted high price
        /// </summary>
        /// <value>formatted high</value>
        public string TextHigh
        {
            get { return texthigh; }
            set { SetProperty(ref texthigh, value); }
        }
        string texthigh;
        /// <summary>
        /// Formatted minimum amount
        /// </summary>
        /// <value>The formatted minimum amount</value>
        public string FormattedMinAmount
        {
            get { return _FormattedMinAmount; }
            // This runs on every assignment, even when SetProperty found the text unchanged, so
            // the unit suffix is rebuilt each time the amount setter runs.
            set { SetProperty(ref _FormattedMinAmount, value); MinAmountWithUnit = value + " " + UnitDescription; }
        }
        string _FormattedMinAmount;

        /// <summary>
        /// Formatted maximum amount
        /// </summary>
        /// <value>The formatted maximum amount</value>
        public string FormattedMaxAmount
        {
            get { return _FormattedMaxAmount; }
            set { SetProperty(ref _FormattedMaxAmount, value); MaxAmountWithUnit = value + " " + UnitDescription; }
        }

        string _FormattedMaxAmount;


        string AskPricePrefix;


        string AskPriceMain;


        string AskPricePostfix;

        /// <summary>
        /// Bid price prefix
        /// </summary>
        string BidPricePrefix;

        /// <summary>
        /// Bid price main part
        /// </summary>
        string BidPriceMain;

        /// <summary>
        /// Bid price postfix
        /// </summary>
        string BidPricePostfix;

        string askPricePrefix;
        string askPriceMain;
        string askPricePostfix;

        string bidPricePrefix;
        string bidPriceMain;
        string bidPricePostfix;

        string formattedbidwithspread;
        /// <summary>
        /// Bid with formatted bid with spread
        /// </summary>
        public string FormattedBidWithSpread
        {
            get { return formattedbidwithspread; }
            set { SetProperty(ref formattedbidwithspread, value); }
        }


        /// <summary>
        /// The price spread of the symbol
        /// </summary>
        public string PriceSpread
        {
            get { return priceSpread; }
            set { SetProperty(ref priceSpread, value); }
        }
        string priceSpread;

        /// <summary>
        /// The initial margin of the symbol
        /// </summary>
        public string InitialMargin
        {
            get { return initMargin; }
            set { SetProperty(ref initMargin, value); }
        }
        string initMargin;

        /// <summary>
        /// The price difference of the symbol
        /// </summary>
        public string PriceDiff
        {
            get { return _PriceDiff; }
            set { SetProperty(ref _PriceDiff, value); }
        }

        string _PriceDiff;

        /// <summary>
        /// The max amount with unit
        /// </summary>
        public string MaxAmountWithUnit
        {
            get { return _MaxAmountWithUnit; }
            set { SetProperty(ref _MaxAmountWithUnit, value); }
        }

        string _MaxAmountWithUnit;

        /// <summary>
        /// The min amount with unit
        /// </summary>
        public string MinAmountWithUnit
        {
            get { return _MinAmountWithUnit; }
            set { SetProperty(ref _MinAmountWithUnit, value); }
        }

        string _MinAmountWithUnit;

        /// <summary>
        /// Spread between ask and bid
        /// </summary>
        public decimal SpreadDifference { get; internal set; }
        /// <summary>
        /// chart history
        /// </summary>
        public string ChartHistory { get; internal set; }
        /// <summary>
        /// chart history List
        /// </summary>
        public List<ChartData> ChartHistoryList { get; internal set; }
        /// <summary>
        /// The last candle of the chart
        /// </summary>
        public ChartData ChartHalfTick { get; internal set; }
        /// <summary>
        /// Period in which the chart data is recieved
        /// </summary>
        public int ChartPeriod { get; internal set; }
        /// <summary>
        /// Indicates wheteher the symbol is closed today
        /// </summary>
        public bool SymbolIsClosed
        {
            get { return _symIsClosed; }
            set { SetProperty(ref _symIsClosed, value); }
        }
        bool _symIsClosed;
        /// <summary>
        /// Indicates wheteher the symbol is closed today based on the market opening and closing date
        /// </summary>
        public bool SymbolIsClosedToday
        {
            get { return _symIsClosedToday; }
            set { SetProperty(ref _symIsClosedToday, value); }
        }
        bool _symIsClosedToday;

        /// <summary>
        /// Calculates the symbol profit according to the given info
        /// </summary>
        /// <param name="Price">position open price</param>
        /// <param name="close_price">the current price</param>
        /// <param name="lots">volume</param>
        /// <param name="BuySell">buy or sell</param>
        /// <param name="Interest">daily interest of th position</param>
        /// <param name="RemainOpenComm">remaining commission to be collected</param>
        /// <param name="ComputeCommInt">flag whether to calculate or not</param>
        /// <returns>profit amoount</returns>
        public decimal DealProfit(decimal Price, decimal close_price, decimal lots, int BuySell, decimal Interest, decimal RemainOpenComm, bool ComputeCommInt = true)
        {
            decimal _divid_cur_price;
            if (this.ReferenceSymbol == null || this.RefSymbol == 1)
                _divid_cur_price = 1;
            else if (BuySell == 1)
                _divid_cur_price = this.ReferenceSymbol.BidWithSpread;
            else
                _divid_cur_price = this.ReferenceSymbol.AskWithSpread;

            decimal comminrange = 0;
            decimal intrestInRange = 0;

            // Commission and interest enter the result only for accounts that charge commission on
            // close, and only when the caller asks for it. Otherwise the figure is the pure price
            // profit. Commission is taken as an absolute value, so its sign in the input does not
            // matter. DataBuffer.CurrentAccount has to be set before this is called.
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE && ComputeCommInt)
            {
                comminrange = Math.Abs(RemainOpenComm);
                intrestInRange = Interest;
            }

            // Rounded to 2 decimals with midpoints away from zero, so 12.345 becomes 12.35 and
            // -12.345 becomes -12.35.
            return Math.Round(ProfitEquation(Price, close_price, lots, BuySell, _divid_cur_price) - comminrange + intrestInRange, 2, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// The core profit equation
        /// </summary>
        /// <param name="_open_price"></param>
        /// <param name="_close_price"></param>
        /// <param name="_lots"></param>
        /// <param name="vBuySell"></param>
        /// <param name="divide_cur_price"></param>
        /// <returns></returns>

        private decimal ProfitEquation(decimal _open_price, decimal _close_price, decimal _lots, int vBuySell, decimal divide_cur_price)
        {
            try
            {
                if (vBuySell == 1 || vBuySell == 2)
                {
                    // Direction 1 or 2 counts as a buy, and close minus open is taken as it is.
                    // Any other value flips the sign. Both legs use the reference price passed in
                    // as divide_cur_price. Example with PriceCase and RefPriceCase both 1 and a
                    // reference bid of 1: open 1.1000, close 1.1050, lots 2 and SymbolFactor
                    // 100000 give (1.1050 - 1.1000) * 2 * 100000 = 1000.
                    return ((PriceCaseVal(_close_price) * RefPriceCaseVal(divide_cur_price)) - (PriceCaseVal(_open_price) * RefPriceCaseVal(divide_cur_price))) * _lots * SymbolFactor;
                }
                else
                {
                    // The sell side uses the same reference price and multiplies by
                    // -1, so the same prices as the buy example give -1000.
                    return ((PriceCaseVal(_close_price) * RefPriceCaseVal(divide_cur_price)) - (PriceCaseVal(_open_price) * RefPriceCaseVal(divide_cur_price))) * _lots * (-1) * SymbolFactor;
                }
            }

            catch (Exception e)
            {
                // Any exception, including decimal overflow on very large lots or factors, is
                // swallowed and the method falls through to return 0. A zero profit can therefore
                // mean a flat position or a failed calculation.
                Debug.WriteLine(e.StackTrace);
            }

            return 0;
        }



        /// <summary>
        ///  Calculates the close price for the symbol based on the given profit-loss
        /// </summary>
        /// <param name="Price">position open price</param>
        /// <param name="ProfitLoss">position profit or loss</param>
        /// <param name="lots">volume</param>
        /// <param name="BuySell">buy or sell</param>
        /// <param name="Interest">daily interest of th position</param>
        /// <param name="RemainOpenComm">remaining commission to be collected</param>
        /// <param name="ComputeCommInt">flag whether to calculate or not</param>
        /// <returns>close price</returns>
        public decimal CalcClosePriceByPL(decimal Price, decimal ProfitLoss, decimal lots, int BuySell, decimal Interest, decimal RemainOpenComm, bool ComputeCommInt = true)
        {
            decimal comminrange = 0;
            decimal intrestInRange = 0;

            // Same account and flag condition as in DealProfit. Keep both in step, or a price
            // solved here will not reproduce the requested profit there.
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE && ComputeCommInt)
            {
                decimal unusedComm = Math.Abs(RemainOpenComm);
                comminrange = unusedComm;
                intrestInRange = Interest;
            }

            // This reverses the adjustments DealProfit makes. There, commission is subtracted and
            // interest added after the price equation. Here, commission is added back and interest
            // removed before solving for the price. Unlike DealProfit, the result is not rounded.
            ProfitLoss = ProfitLoss + comminrange - intrestInRange;
            decimal Left, PriceCaseLeft, RightRefMinusLeft, TotalRight, ClosePrice;
            if (BuySell == 1 || BuySell == 2)
            {
                Left = PriceCaseVal(Price) * RefPriceCaseVal(this.ReferenceSymbol == null ? 1 : this.ReferenceSymbol.bidWithSpread);
                RightRefMinusLeft = RefPriceCaseVal(this.ReferenceSymbol == null ? 1 : this.ReferenceSymbol.bidWithSpread);
                // Solves the buy equation for the close term as profit / (lots * SymbolFactor). If
                // lots or SymbolFactor is zero, this is a decimal division by zero, which throws
                // DivideByZeroException, and nothing in this method catches it.
                PriceCaseLeft = (ProfitLoss / (lots * SymbolFactor));
            }
            else
            {
                Left = PriceCaseVal(Price) * RefPriceCaseVal(this.ReferenceSymbol == null ? 1 : this.ReferenceSymbol.askWithSpread);
                RightRefMinusLeft = RefPriceCaseVal(this.ReferenceSymbol == null ? 1 : this.ReferenceSymbol.askWithSpread);
                PriceCaseLeft = (ProfitLoss / (lots * -1 * SymbolFactor));
            }

            // Worked example with PriceCase and RefPriceCase 1 and a reference price of 1: open
            // 1.1000, profit 1000, lots 2 and SymbolFactor 100000 give Left 1.1, PriceCaseLeft
            // 0.005, TotalRight 1.105 and ClosePrice 1.105. This is the inverse of the DealProfit
            // example.
            TotalRight = Left + PriceCaseLeft;
            // If the reference price term is zero (RefPriceCaseVal returns 0 for a zero price),
            // this division throws. A null ReferenceSymbol is taken as a reference price of 1.
            ClosePrice = TotalRight / RightRefMinusLeft;
            // When prices are inverted, the equation was solved for 1 / price, so the result is
            // inverted back. A zero stays 0 to avoid dividing by zero.
            if (this.PriceCase != 1)
            {
                if (ClosePrice == 0)
                {
                    return 0;
                }
                else
                {
                    return 1 / ClosePrice;
                }
            }
            else
            {
                return ClosePrice;
            }
        }
        /// <summary>
        /// Calculates the inverse value for the given price case value
        /// </summary>
        /// <param name="v_price"></param>
        /// <returns></returns>
        private decimal PriceCaseVal(decimal v_price)
        {
            // Any PriceCase other than exactly 1 makes the equations work on the reciprocal of the
            // price; for example, 1.25 becomes 0.8. A zero price maps to 0 instead of throwing.
            if (this.PriceCase != 1)
            {
                if (v_price == 0)
                {
                    return 0;
                }
                else
                {
                    return 1 / v_price;
                }
            }
            else
            {
                return v_price;
            }
        }
        /// <summary>
        /// Calculates the inverse value for the given reference price case value
        /// </summary>
        /// <param name="v_price"></param>
        /// <returns></returns>
        public decimal RefPriceCaseVal(decimal v_price)
        {
            // Same rule as PriceCaseVal, but driven by RefPriceCase. A zero reference price yields
            // 0, which zeroes both legs of the profit equation and so the whole profit.
            if (this.RefPriceCase != 1)
            {
                if (v_price == 0)
                {
                    return (0);
                }
                else
                {
                    return (1 / v_price);
                }
            }
            else
            {
                return (v_price);
            }
        }


        /// <summary>
        /// The open day of the symbol
        /// </summary>
        [JsonIgnore]
        public string WeeklyOpenDay
        {
            get
            {
                // Stores the day number as given, but reads back whatever GetDayOfWeekByNumber
                // makes of it. Reading this property and assigning the result back does not
                // round-trip.
                return VFXUtils.GetDayOfWeekByNumber(_WeeklyOpenDay);
            }
            set
            {
                SetProperty(ref _WeeklyOpenDay, value);
            }
        }
        [JsonIgnore]
        public string _WeeklyOpenDay;

        /// <summary>
        /// The close day of the symbol
        /// </summary>
        [JsonIgnore]
        public string WeeklyCloseDay
        {
            get
            {
                // Same rule as WeeklyOpenDay: the stored number and the value read back differ.
                return VFXUtils.GetDayOfWeekByNumber(_WeeklyCloseDay);
            }
            set
            {
                SetProperty(ref _WeeklyCloseDay, value);
            }
        }
        public string _WeeklyCloseDay;

        /// <summary>
        /// opne day number
        /// </summary>
        public string OpenDayNumber { get; set; }
        /// <summary>
        /// close day number
        /// </summary>
        public string CloseDayNumber { get; set; }
        /// <summary>
        /// weekly open time
        /// </summary>
        public TimeSpan WeeklyOpenTime { get; set; }
        /// <summary>
        /// weekly close time
        /// </summary>
        public TimeSpan WeeklyCloseTime { get; set; }
        /// <summary>
        /// daily close time 1
        /// </summary>
        public TimeSpan DailyCloseTime1 { get; set; }
        public TimeSpan DailyOpenTime1 { get; set; }
        public TimeSpan DailyCloseTime2 { get; set; }
        public TimeSpan DailyOpenTime2 { get; set; }
        public TimeSpan DailyCloseTime3 { get; set; }
        public TimeSpan DailyOpenTime3 { get; set; }

        /// <summary>
        /// reference to the reference symbol
        /// </summary>
        [JsonIgnore]
        public MWSymbol ReferenceSymbol;

        /// <summary>
        /// the close price of the symbol
        /// </summary>
        public decimal ClosePrice
        {
            get
            {
                return _ClosePrice;
            }
            set
            {
                SetProperty(ref _ClosePrice, value);
            }
        }

        private decimal _ClosePrice;

        protected bool SetProperty<T>(ref T backingStore, T value,
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // Equal values are ignored: nothing is stored, onChanged does not run, PropertyChanged
            // is not raised, and false is returned. Setters that do extra work after SetProperty,
            // such as the amount, price and trading flag setters, still do that work when nothing
            // changed.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // onChanged runs after the field is stored but before listeners are notified, so it
            // already sees the new value.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raised when a property value of the MWSymbol is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Fires PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Copying the handler first means a listener that removes itself between the check and
            // the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
