/*
 * Turns one account-history record into display-ready fields as its JSON values are assigned, with
 * the work done inside the property setters. Type classifies the record as a cash transaction, a
 * closed position or an order, and it sets either a localized SymbolName with a signed amount or a
 * localized FormattedType. OpenTicket then reads FormattedType, SymbolId, Amount, prices, BuySell,
 * ProfitLoss and Note to fill in formatted prices, amount and a buy/sell label, so those must be
 * assigned before it. The date setters convert server times and record an OADate number for the
 * row. Only the properties routed through SetProperty raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using GarmeNix;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.Responses
{
    public class AccountHistory : INotifyPropertyChanged, INotifyCollectionChanged
    {
        private string type;
        /// <summary>
        /// Holds the row time as an OLE Automation date number. Both DateTime and DateTime1 write
        /// it, so whichever is assigned last decides it.
        /// </summary>
        private double _OADate;
        private DateTime transactiondate;
        [JsonIgnore]
        private string dateTime;
        private string dateTime1;

        [JsonProperty("Ticket")]
        public long Ticket { get; set; }

        [JsonProperty("Type")]
        public string Type
        {

            get { return type; }
            set
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {

                    Color PLColor;
                    if (Xamarin.Forms.Application.Current.UserAppTheme == Xamarin.Forms.OSAppTheme.Dark || (Xamarin.Forms.Application.Current.UserAppTheme == Xamarin.Forms.OSAppTheme.Unspecified && AppInfo.RequestedTheme == AppTheme.Dark))
                    {
                        PLColor = Color.White;
                    }
                    else
                    {
                        PLColor = Color.Black;
                    }

                });
                type = value;
                // Codes are matched case-insensitively through ToLower, and a null value throws
                // here. An unknown code changes nothing, so GeneralType keeps its default of
                // TransAction, the first enum member.
                switch (value.ToLower())
                {
                    case "dp":
                        // With OpenSl equal to 1, a deposit is shown as a Delivery and its amount
                        // is negated. For example, DpWdAj 250 is formatted as -250.00, so DpWdAj
                        // and OpenSl must be set before Type.
                        if (OpenSl == 1)
                        {
                            SymbolName = LocalizationResourceManager.Current.GetValue("Delivery");
                            GeneralType = Types.TransAction;
                            FormattedProfitLoss = ((decimal)-1 * DpWdAj).ToString("#,##0.00");
                            HasPL = false;

                        }
                        else
                        {
                            SymbolName = LocalizationResourceManager.Current.GetValue("Deposit");
                            GeneralType = Types.TransAction;
                            // An ordinary deposit keeps the sign it arrived with. For example, 250
                            // is shown as 250.00.
                            FormattedProfitLoss = Convert.ToDecimal(DpWdAj).ToString("#,##0.00");
                            HasPL = false;
                        }

                        break;
                    case "wd":
                        if (OpenSl == 1)
                        {
                            SymbolName = LocalizationResourceManager.Current.GetValue("Delivery");
                            GeneralType = Types.TransAction;
                            FormattedProfitLoss = ((decimal)-1 * DpWdAj).ToString("#,##0.00");
                            HasPL = false;
                        }
                        else
                        {
                            SymbolName = LocalizationResourceManager.Current.GetValue("Withdrawal");
                            GeneralType = Types.TransAction;
                            // A withdrawal is always shown with its sign flipped. For example, 100
                            // becomes -100.00, and an incoming -100 becomes 100.00.
                            FormattedProfitLoss = ((decimal)-1 * DpWdAj).ToString("#,##0.00");
                            HasPL = false;
                        }


                        break;

                    case "co":
                        SymbolName = LocalizationResourceManager.Current.GetValue("CreditOut");
                        GeneralType = Types.TransAction;
                        // Credit out is negated, while credit in (below) and adjustments keep
                        // their sign.
                        FormattedProfitLoss = ((decimal)-1 * DpWdAj).ToString("#,##0.00");
                        HasPL = false;
                        break;

                    case "ci":
                        SymbolName = LocalizationResourceManager.Current.GetValue("CreditIn");
                        GeneralType = Types.TransAction;
                        FormattedProfitLoss = ((decimal)1 * DpWdAj).ToString("#,##0.00");
                        HasPL = false;
                        break;
                    case "aj":
                        SymbolName = LocalizationResourceManager.Current.GetValue("Adjustment");
                        GeneralType = Types.TransAction;
                        FormattedProfitLoss = Convert.ToDecimal(DpWdAj).ToString("#,##0.00");
                        HasPL = false;
                        break;
                    case "l":
                        // Trade codes set FormattedType rather than SymbolName. OpenTicket later
                        // compares FormattedType against these same localized strings to choose
                        // how to format the row.
                        FormattedType = LocalizationResourceManager.Current.GetValue("Close");
                        GeneralType = Types.Position;
                        break;
                    case "bl":
                        FormattedType = LocalizationResourceManager.Current.GetValue("BUYLIMIT");
                        GeneralType = Types.Orders;
                        break;
                    case "sl":
                        FormattedType = LocalizationResourceManager.Current.GetValue("SELLLIMIT");
                        GeneralType = Types.Orders;
                        break;

                    case "bs":
                        FormattedType = LocalizationResourceManager.Current.GetValue("BUYSTOP");
                        GeneralType = Types.Orders;
                        break;
                    case "ss":
                        FormattedType = LocalizationResourceManager.Current.GetValue("SELLSTOP");
                        GeneralType = Types.Orders;
                        break;
                    case "sl/tp":
                        FormattedType = LocalizationResourceManager.Current.GetValue("SLTP");
                        GeneralType = Types.Orders;
                        break;
                    default:
                        break;
                }



            }
        }

        public double OADate
        {
            get
            {
                return _OADate;
            }
            set
            {
                // Setting OADate raises PropertyChanged only when the number differs from the
                // stored one.
                SetProperty(ref _OADate, value);
            }
        }
        public DateTime TransactionDate
        {
            get
            {
                return transactiondate;
            }
            set
            {
                SetProperty(ref transactiondate, value);
            }
        }
        public string DateTime
        {
            get { return dateTime; }
            set
            {
                // A non-empty value is passed through VFXUtils.FormatDate with the server GMT and
                // local offset. The returned string is kept as the display text.
                if (!String.IsNullOrEmpty(value))
                {
                    // time starts at the current moment and is passed by ref, so FormatDate can
                    // replace it. Whatever it holds afterwards becomes OADate.
                    System.DateTime time = System.DateTime.Now;
                    dateTime = VFXUtils.FormatDate(value, VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "dd/MM/yyyy HH:mm:ss", ref time, "Account History Date Time");
                    OADate = time.ToOADate();
                }
                else
                {
                    // An empty or null value gives empty text, and the row is stamped with the
                    // current time.
                    dateTime = "";
                    OADate = System.DateTime.Now.ToOADate();
                }


            }
        }
        public string DateTime1
        {
            get { return dateTime1; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    System.DateTime time = System.DateTime.Now;
                    // This works like DateTime but uses the yy/MM/dd input pattern. It writes the
                    // same OADate, so assigning both leaves the value from whichever was assigned
                    // last.
                    dateTime1 = VFXUtils.FormatDate(value, VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "yy/MM/dd HH:mm:ss", ref time, "Account History Date Time");
                    OADate = time.ToOADate();
                }
                else
                {
                    dateTime1 = "";
                    OADate = System.DateTime.Now.ToOADate();
                }


            }
        }
        public string BS { get; set; }

        [JsonProperty("SymbolID")]
        public long SymbolId { get; set; }

        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("BuySell")]
        public string BuySell { get; set; }
        private string openTime;
        public string OpenTime
        {
            get
            {
                return openTime;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {

                    // OpenTime is formatted the same way but does not touch OADate. Empty or null
                    // becomes an empty string.
                    openTime = VFXUtils.FormatDate(value, VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "dd/MM/yyyy HH:mm:ss", "Account History");
                }
                else
                {
                    openTime = "";
                }
            }
        }
        [JsonProperty("OpenSL")]
        public decimal OpenSl { get; set; }

        [JsonProperty("CloseTP")]
        public decimal CloseTp { get; set; }
        private decimal dpw;
        /// <summary>
        /// A plain value with no notification. Type reads it, so it has to be assigned before Type
        /// for the signed amount to appear.
        /// </summary>
        public decimal DpWdAj
        {
            get
            {
                return dpw;
            }
            set
            {
                dpw = value;
            }
        }

        [JsonProperty("Commission")]
        public string Commission
        {
            get
            {
                return _Commission;
            }
            set
            {
                // Empty or null is treated as zero. Any other text goes through decimal.Parse
                // under the current culture, so non-numeric text throws here.
                if (String.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                // The property name is passed explicitly, so the notification is raised under
                // Commission.
                SetProperty(ref _Commission, VFXUtils.FormatNumber(decimal.Parse(value), 2), "Commission");
            }
        }
        string _Commission;


        /// <summary>
        /// The field starts as "0", so a record that never sets Interest still displays a number.
        /// </summary>
        string _interest = "0";
        [JsonProperty("Interest")]
        public string Interest
        {
            get
            {
                return _interest;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                // The value is reformatted with grouping and two decimals. For example, 1234.5
                // becomes 1,234.50 when the culture groups with commas and uses a dot as the
                // decimal separator.
                SetProperty(ref _interest, decimal.Parse(value).ToString("#,##0.00"));
            }
        }


        public decimal ProfitLoss
        {
            get { return PL; }
            set
            {
                PL = value;
                // Only values above zero get the first color. Zero and losses both get the second
                // color.
                if (value > 0)
                {
                    // The color is assigned later on the main thread, so reading ProfitColor right
                    // after setting ProfitLoss can still return the previous color.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ProfitColor = (Color)Xamarin.Forms.Color.FromHex("66A659");
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ProfitColor = (Color)Xamarin.Forms.Color.FromHex("C4453E");
                    });
                }

            }
        }
        decimal PL;
        string symbolname;

        [JsonProperty("SymbolName")]
        public string SymbolName
        {
            get
            {
                return symbolname;
            }
            set { SetProperty(ref symbolname, value); }
        }

        string note;
        [JsonProperty("Note")]
        public string Note
        {
            get { return note; }
            set
            {
                SetProperty(ref note, value);
            }
        }

        public string NetPL { get; internal set; }
        public MWSymbol symbol;
        string _OpenTicket;
        [JsonProperty("OpenTicket")]
        public string OpenTicket
        {
            get { return _OpenTicket; }
            // The formatting below depends on FormattedType, SymbolId, Amount, OpenSl, CloseTp,
            // BuySell, ProfitLoss and Note already being assigned. With JSON input, that means
            // they must come before OpenTicket in the payload.
            set
            {
                try
                {

                    // The symbol is looked up by SymbolId into the public symbol field. It
                    // supplies the precision used by SetAmmount and SetPrice.
                    VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymbolId, out symbol);

                    _OpenTicket = value;
                    // The branch is chosen by comparing against localized text. The localization
                    // must return the same strings here as it did when Type ran.
                    if (FormattedType == LocalizationResourceManager.Current.GetValue("Close"))
                    {

                        // For closed positions, prices, amount and P/L are formatted only when the
                        // symbol was found. The buy/sell label is set either way.
                        if (symbol != null)
                        {
                            FormattedAmount = VFXUtils.SetAmmount(Amount, symbol);
                            FormattedCloseTp = VFXUtils.SetPrice(CloseTp, symbol);
                            FormattedOpenPrice = VFXUtils.SetPrice(OpenSl, symbol);

                            FormattedProfitLoss = Convert.ToDecimal(ProfitLoss).ToString("#,##0.00");
                            // The arrow text is built only when both prices are non-zero. For
                            // example, open 1.1000 and close 1.1050 give 1.1000-->1.1050.
                            if (OpenSl != 0 && CloseTp != 0)
                            {
                                OpenAndClosePrice = FormattedOpenPrice + "-->" + FormattedCloseTp;
                            }
                        }
                        // A BuySell of exactly "1" means buy. Every other value, including null,
                        // is labelled sell.
                        if (BuySell == "1")
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("BUY");
                        }
                        else
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("SELL");
                        }
                    }
                    else if (FormattedType == LocalizationResourceManager.Current.GetValue("BUYLIMIT") || FormattedType == LocalizationResourceManager.Current.GetValue("SELLLIMIT")
                        || FormattedType == LocalizationResourceManager.Current.GetValue("BUYSTOP") || FormattedType == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                    {
                        // For pending orders, the note is shown in place of an open-to-close price
                        // pair and P/L is blanked. The buy/sell label comes from the order type,
                        // not from BuySell.
                        OpenAndClosePrice = Note;
                        FormattedCloseTp = VFXUtils.SetPrice(CloseTp, symbol);
                        FormattedOpenPrice = VFXUtils.SetPrice(OpenSl, symbol);
                        FormattedProfitLoss = "";
                        FormattedAmount = VFXUtils.SetAmmount(Amount, symbol);
                        if (FormattedType == LocalizationResourceManager.Current.GetValue("BUYLIMIT") || FormattedType == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("BUY");
                        }
                        else if (FormattedType == LocalizationResourceManager.Current.GetValue("SELLLIMIT") || FormattedType == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("SELL");
                        }
                    }
                    else if (FormattedType == LocalizationResourceManager.Current.GetValue("SLTP"))
                    {
                        FormattedCloseTp = VFXUtils.SetPrice(CloseTp, symbol);
                        FormattedOpenPrice = VFXUtils.SetPrice(OpenSl, symbol);
                        FormattedAmount = VFXUtils.SetAmmount(Amount, symbol);
                        if (BuySell == "1")
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("BUY");
                        }
                        else
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("SELL");
                        }
                    }
                    if (type.ToLower() == "dp" || type.ToLower() == "wd" || type.ToLower() == "aj" || type.ToLower() == "co" || type.ToLower() == "ci")
                    {

                    }
                }
                catch (Exception e)
                {
                    // Any exception in this setter, including a null type reaching ToLower, is
                    // passed to TrackError and not rethrown. Fields not reached before the failure
                    // keep their previous values.
                    VertexAppManager.Instance.TrackError(e);

                }
            }
        }
        string method;

        [JsonProperty("method")]
        public string Method
        {
            get { return method; }
            set
            {
                method = value;
            }
        }

        public Color ProfitColor
        {
            get { return profitColor; }
            set
            {
                profitColor = value;
            }
        }
        Color profitColor;

        /// <summary>
        /// HasPL starts true, and only the cash transaction codes in Type set it to false.
        /// </summary>
        bool _HasPL = true;
        public bool HasPL
        {
            get { return _HasPL; }
            set { _HasPL = value; }
        }
        /// <summary>
        /// This and the other Formatted fields below are plain fields with no change notification.
        /// A bound view sees them only when it reads them again.
        /// </summary>
        string _FormattedOpenPrice;
        public string FormattedOpenPrice
        {
            get { return _FormattedOpenPrice; }
            set { _FormattedOpenPrice = value; }
        }
        string _FormattedCloseTp;
        public string FormattedCloseTp
        {
            get { return _FormattedCloseTp; }
            set { _FormattedCloseTp = value; }
        }
        string _FormattedProfitLoss;
        public string FormattedProfitLoss
        {
            get { return _FormattedProfitLoss; }
            set { _FormattedProfitLoss = value; }
        }
        string _OpenAndClosePrice;
        public string OpenAndClosePrice
        {
            get { return _OpenAndClosePrice; }
            set { _OpenAndClosePrice = value; }
        }
        string _FormattedOpenDate;
        public string FormattedOpenDate
        {
            get { return _FormattedOpenDate; }
            set { _FormattedOpenDate = value; }
        }
        string _FormattedAmount;
        public string FormattedAmount
        {
            get { return _FormattedAmount; }
            set { _FormattedAmount = value; }
        }
        string _FormattedDpWdAj;
        public string FormattedDpWdAj
        {
            get { return _FormattedDpWdAj; }
            set { _FormattedDpWdAj = value; }
        }
        private string _FormattedType;
        /// <summary>
        /// Set by Type. Its default is TransAction.
        /// </summary>
        public Types GeneralType;
        public string FormattedType
        {
            get { return _FormattedType; }
            set { _FormattedType = value; }
        }
        string _FormattedUnitPrice;
        public string FormattedUnitPrice
        {
            get { return _FormattedUnitPrice; }
            set { _FormattedUnitPrice = value; }
        }
        string _BuySellDesc;
        public string BuySellDesc
        {
            get { return _BuySellDesc; }
            set { _BuySellDesc = value; }
        }

        /// <summary>
        /// Assigns and raises PropertyChanged only when EqualityComparer&lt;T&gt;.Default reports a
        /// difference, and returns whether it did.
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
        public enum Types
        {
            TransAction,
            Position,
            Orders
        }

        /// <summary>
        /// Deserializes with the shared settings, which keep date-like strings as strings. The date
        /// setters therefore receive the raw text.
        /// </summary>
        public static AccountHistory FromJson(string json) => JsonConvert.DeserializeObject<AccountHistory>(json, GarmeNix.Responses.Converter.Settings);
    }
}
