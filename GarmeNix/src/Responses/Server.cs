/*
 * Declares the JSON shapes of several server responses and one bindable catalog item. ChartCandle
 * and ChartScrollData share identical fields for a single price bar, ClientTree describes a client
 * with nested child clients, and Globals carries server-wide settings. Each of these, plus the
 * GetChartScrollDataD wrapper, has a static FromJson that deserializes through the shared
 * Converter.Settings. JsonProperty attributes bind the server's member names, which sometimes
 * differ from the C# names. DeliveryItem combines JSON-mapped catalog data with UI state marked
 * JsonIgnore, and raises PropertyChanged on every set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using GarmeNix.Responses;

namespace GarmeNix.Responses
{
    /// <summary>
    /// One price bar for a symbol. Prices are doubles, volume is a whole number, and CandleDate
    /// stays as the server's text with no parsing here.
    /// </summary>
    public class ChartCandle
    {
        [JsonProperty("SymID")]
        public long SymId { get; set; }

        [JsonProperty("OpenPrice")]
        public double OpenPrice { get; set; }

        [JsonProperty("HighPrice")]
        public double HighPrice { get; set; }

        [JsonProperty("LowPrice")]
        public double LowPrice { get; set; }

        [JsonProperty("ClosePrice")]
        public double ClosePrice { get; set; }

        [JsonProperty("Volume")]
        public long Volume { get; set; }

        [JsonProperty("CandleSym")]
        public string CandleSym { get; set; }

        [JsonProperty("CandleDate")]
        public string CandleDate { get; set; }
        public static ChartCandle FromJson(string json) => JsonConvert.DeserializeObject<ChartCandle>(json, GarmeNix.Responses.Converter.Settings);
    }

    
    

    /// <summary>
    /// Has the same members and JSON names as ChartCandle, so a payload for one type deserializes
    /// into the other unchanged.
    /// </summary>
    public class ChartScrollData
    {
        [JsonProperty("SymID")]
        public long SymId { get; set; }

        [JsonProperty("OpenPrice")]
        public double OpenPrice { get; set; }

        [JsonProperty("HighPrice")]
        public double HighPrice { get; set; }

        [JsonProperty("LowPrice")]
        public double LowPrice { get; set; }

        [JsonProperty("ClosePrice")]
        public double ClosePrice { get; set; }

        [JsonProperty("Volume")]
        public long Volume { get; set; }

        [JsonProperty("CandleSym")]
        public string CandleSym { get; set; }

        [JsonProperty("CandleDate")]
        public string CandleDate { get; set; }
        public static ChartScrollData FromJson(string json) => JsonConvert.DeserializeObject<ChartScrollData>(json, GarmeNix.Responses.Converter.Settings);
    }

    /// <summary>
    /// A recursive client record: ChildClients maps long keys to further ClientTree nodes, so a
    /// whole nested hierarchy deserializes in one FromJson call.
    /// </summary>
    public class ClientTree
    {
        [JsonProperty("Accounts")]
        public Account[] Accounts { get; set; }

        /// <summary>
        /// Members typed as object, like this one, receive whatever Json.NET builds for them, such
        /// as a JObject, a JArray or a primitive. Readers must cast or inspect them.
        /// </summary>
        [JsonProperty("Alerts")]
        public object Alerts { get; set; }

        [JsonProperty("ChildClients")]
        public ObservableDictionary<long, ClientTree> ChildClients { get; set; }

        [JsonProperty("EnableInterest")]
        public bool EnableInterest { get; set; }

        [JsonProperty("FullName")]
        public string FullName { get; set; }

        [JsonProperty("LiqPoint")]
        public long LiqPoint { get; set; }

        [JsonProperty("LiqType")]
        public long LiqType { get; set; }

        [JsonProperty("ClientParams")]
        public object ClientParams { get; set; }

        [JsonProperty("Parent")]
        public object Parent { get; set; }

        [JsonProperty("SymbolParam")]
        public object SymbolParam { get; set; }

        [JsonProperty("ComCalcType")]
        public long ComCalcType { get; set; }

        [JsonProperty("ClientID")]
        public long ClientId { get; set; }

        [JsonProperty("ParentID")]
        public long ParentId { get; set; }

        [JsonProperty("UserName")]
        public string UserName { get; set; }

        [JsonProperty("ClientType")]
        public long ClientType { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }

        [JsonProperty("Phone")]
        public string Phone { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Address")]
        public string Address { get; set; }

        [JsonProperty("Country")]
        public string Country { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("SecondName")]
        public string SecondName { get; set; }

        [JsonProperty("ThirdName")]
        public string ThirdName { get; set; }

        /// <summary>
        /// This JSON name starts in lowercase. On reading, Json.NET still matches 'LastName'
        /// because it falls back to a case-insensitive match, but on writing it emits 'lastName'.
        /// </summary>
        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("Mobile")]
        public string Mobile { get; set; }

        [JsonProperty("TelFax")]
        public string TelFax { get; set; }

        [JsonProperty("Pop")]
        public string Pop { get; set; }

        [JsonProperty("Fax")]
        public string Fax { get; set; }

        /// <summary>
        /// Demo and ReadOnly are plain booleans. ForceChangePw, BoPercent and the calculation-type
        /// codes stay as raw longs, and nothing here interprets them.
        /// </summary>
        [JsonProperty("Demo")]
        public bool Demo { get; set; }

        /// <summary>
        /// Maps the server's 'Read_Only' member.
        /// </summary>
        [JsonProperty("Read_Only")]
        public bool ReadOnly { get; set; }

        [JsonProperty("ForceChangePW")]
        public long ForceChangePw { get; set; }

        [JsonProperty("BOPercent")]
        public long BoPercent { get; set; }

        [JsonProperty("CommCalcType")]
        public long CommCalcType { get; set; }

        [JsonProperty("AccountsInfo")]
        public object AccountsInfo { get; set; }
        public static ClientTree FromJson(string json) => JsonConvert.DeserializeObject<ClientTree>(json, GarmeNix.Responses.Converter.Settings);
    }


    /// <summary>
    /// Holds only the 'd' member as raw text; nothing in this type parses what that text contains.
    /// </summary>
    public class GetChartScrollDataD
    {
        [JsonProperty("d")]
        public string D { get; set; }
        public static GetChartScrollDataD FromJson(string json) => JsonConvert.DeserializeObject<GetChartScrollDataD>(json, GarmeNix.Responses.Converter.Settings);
    }

    /// <summary>
    /// Server-wide settings. The timers, flags and type codes are kept exactly as received, with no
    /// units or ranges checked here.
    /// </summary>
    public class Globals
    {
        [JsonProperty("ClientConnectTimer")]
        public long ClientConnectTimer { get; set; }

        [JsonProperty("ClientTimeoutTimer")]
        public long ClientTimeoutTimer { get; set; }

        [JsonProperty("CustumizeTradeMsg")]
        public bool CustumizeTradeMsg { get; set; }

        [JsonProperty("DealerTreePriv")]
        public long DealerTreePriv { get; set; }

        [JsonProperty("FirstWhiteLabeledOffice")]
        public string FirstWhiteLabeledOffice { get; set; }

        [JsonProperty("MultiSessionsAllowed")]
        public bool MultiSessionsAllowed { get; set; }

        [JsonProperty("PriceChangedTimer")]
        public long PriceChangedTimer { get; set; }

        [JsonProperty("ValidLotsLocation")]
        public long ValidLotsLocation { get; set; }

        [JsonProperty("WebSecurityID")]
        public string WebSecurityId { get; set; }
        /// <summary>
        /// ServerGmt and DefaultLots are doubles, so fractional offsets and lot sizes survive
        /// deserialization.
        /// </summary>
        [JsonProperty("ServerGMT")]
        public double ServerGmt { get; set; }
        [JsonProperty("DefaultLots")]
        public double DefaultLots { get; set; }




        [JsonProperty("CommCalcType")]
        public long CommCalcType { get; set; }

        /// <summary>
        /// Has no JsonProperty and an internal setter, so only code in this assembly can assign it.
        /// </summary>
        public int RequoteTimer { get; internal set; }

        public static Globals FromJson(string json) => JsonConvert.DeserializeObject<Globals>(json, GarmeNix.Responses.Converter.Settings);
    }

    /// <summary>
    /// Catalog item bound to the UI. Unlike FixedOrder and Mail, every setter here stores the value
    /// and raises PropertyChanged without comparing it to the old value, so reassigning the same
    /// value still notifies.
    /// </summary>
    public class DeliveryItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so a new or deserialized item is enabled until IsEnabled is set otherwise.
        /// ItemEnabled is a separate flag whose field starts false.
        /// </summary>
        private bool _isEnabled = true;
        [JsonProperty("SymbolNumber")]
        public long SymbolID { get; set; }

        [JsonProperty("ItemNumber")]
        public string ItemNumber { get; set; }

        private string _ImageLink;
        [JsonProperty("ImageLink")]
        public string ImageLink
        {
            get
            {
                return _ImageLink;
            }
            // An empty string or '#' is replaced by a fixed default image address before it is
            // stored. Null and any other text are kept as given.
            set
            {
                if (value == "" || value == "#")
                {
                    value = "https://assets.example/images/deliverydefault.png";
                }
                _ImageLink = value;
                OnPropertyChanged("ImageLink");
            }
        }

        private string _ItemName;
        [JsonProperty("ItemName")]
        public string ItemName { get
            {
                return _ItemName;
            } 
            set
            {
                _ItemName = value;
                OnPropertyChanged("ItemName");
            }
        }

        [JsonProperty("ItemDesc")]
        public string ItemDesc { get; set; }

        [JsonProperty("ItemWeight")]
        public double ItemWeight { get; set; }
        /// <summary>
        /// ItemEnabled has neither JsonProperty nor JsonIgnore, so Json.NET reads and writes it
        /// under its own name. The same holds for ItemID, Quantity, MaximumQuantity, NOP,
        /// ProviderName and CurrentMarkup.
        /// </summary>
        private bool enabled;

        public bool ItemEnabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                OnPropertyChanged("ItemEnabled");
            }
        }

        public string ItemID { get; set; }
        private long _quantity;

        public long Quantity {
            get
            {
                return _quantity;
            }
            // Nothing is checked against MaximumQuantity; any long value is stored and announced.
            set
            {
                _quantity = value;
                OnPropertyChanged("Quantity");
            }
        }
        private long _maximumQuantity;

        public long MaximumQuantity {
            get {
                return _maximumQuantity;
            }
            set
            {
                _maximumQuantity = value;
                OnPropertyChanged("MaximumQuantity");
            }
        }

        /// <summary>
        /// JsonIgnore keeps this flag and the UI-state properties below out of both reading and
        /// writing JSON. After deserialization they still hold their field defaults.
        /// </summary>
        [JsonIgnore]
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }


        private bool _isAddtoCartButtonClicked;
        [JsonIgnore]
        public bool IsAddtoCartButtonClicked
        {
            get
            {
                return _isAddtoCartButtonClicked;
            }
            set
            {
                _isAddtoCartButtonClicked = value;
                OnPropertyChanged("IsAddtoCartButtonClicked");
            }
        }

        private bool _isInputLayoutError;
        [JsonIgnore]
        public bool IsInputLayoutError
        {
            get
            {
                return _isInputLayoutError;
            }
            set
            {
                _isInputLayoutError = value;
                OnPropertyChanged("IsInputLayoutError");
            }
        }

        private string _errorText;
        [JsonIgnore]
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        private string _hintText;
        [JsonIgnore]
        public string HintText
        {
            get
            {
                return _hintText;
            }
            set
            {
                _hintText = value;
                OnPropertyChanged("HintText");
            }
        }

        /// <summary>
        /// ItemProvider and Markup have internal setters and raise no notification, unlike
        /// ProviderName and CurrentMarkup.
        /// </summary>
        public string ItemProvider { get; internal set; }

        private long nop;

        public long NOP
        {
            get
            {
                return nop;
            }
            set
            {
                nop = value;
                OnPropertyChanged("NOP");
            }
        }

        private string _ProviderName;

        public string ProviderName {
            get
            {
                return _ProviderName;
            }
            set
            {
                _ProviderName = value;

                OnPropertyChanged("ProviderName");
            }
        }

        public decimal Markup { get; internal set; }

        private decimal _currentMarkup;

        public decimal CurrentMarkup {
            get
            {
                return _currentMarkup;
            }
            set
            {
                _currentMarkup = value;
                OnPropertyChanged("CurrentMarkup");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its name as a string literal, so renaming a property means updating
        /// its string too, or bindings stop refreshing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
