/*
 * Switches the app's look and language at run time by writing values into the shared application
 * resource dictionary under fixed string keys, which the rest of the program can look up by name.
 * SetAppMode writes one of two colour palettes, picked by the theme it is given. FillLanguage
 * writes one full set of labels and messages, plus a layout direction, for a two-letter language
 * code, and keeps that code in the static Lang field. The two methods are independent and may be
 * called in either order. Both need Application.Current to already exist, and each call overwrites
 * whatever the previous call stored under the same keys.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.Models
{
    /// <summary>
    /// Stateless apart from Lang; every effect lands in Application.Current.Resources, so results
    /// are visible app-wide rather than returned to the caller.
    /// </summary>
    public static class UserPreferences
    {
        /// <summary>
        /// Holds the last code FillLanguage accepted, either "EN" or "AR". It stays null until the
        /// first accepted call, and an unknown code leaves it as it was. Because it is a public
        /// mutable static, any code can also overwrite it without touching the resources.
        /// </summary>
        public static string Lang;

        /// <summary>
        /// Only AppTheme.Dark selects the dark palette. Every other value, including Light and
        /// Unspecified, falls through to the light palette, so an unknown system theme shows as
        /// light. The colours are stored as hex strings rather than Color objects, so whatever
        /// reads these keys has to accept or convert a string.
        /// </summary>
        public static void SetAppMode(AppTheme mode)
        {
            // Dark palette. Background and surface share one near-black, and the secondary colour
            // and its variant are identical, so dark mode does not tell those pairs apart.
            if (mode == AppTheme.Dark) {//В ТЕМНОЙ ТЕМЕ
                Application.Current.Resources["PrimaryColor"] = "#BB86FC"; //Light purple
                Application.Current.Resources["PrimaryVariantColor"] = "#3700B3"; //Dark purple
                Application.Current.Resources["SecondaryColor"] = "#03DAC6"; //Turquoise
                Application.Current.Resources["SecondaryVariantColor"] = "#03DAC6"; //Turquoise
                Application.Current.Resources["BackgroundColor"] = "#121212"; //Darkest
                Application.Current.Resources["SurfaceColor"] = "#121212"; //Darkest
                Application.Current.Resources["ErrorColor"] = "#CF6679"; //Red
                // The On* keys hold the contrasting colour for content drawn over the matching
                // base colour. Here black sits on the light purple primary and white sits on the
                // near-black background and surface.
                Application.Current.Resources["OnPrimaryColor"] = "#000000";
                Application.Current.Resources["OnSecondaryColor"] = "#000000";
                Application.Current.Resources["OnBackgroundColor"] = "#FFFFFF";
                Application.Current.Resources["OnSurfaceColor"] = "#FFFFFF";
                // Black over the pink-red error colour keeps the same dark-on-light pairing used
                // for primary and secondary.
                Application.Current.Resources["OnErrorColor"] = "#000000"; //Darkest
            }
            else {
                // Light palette. It writes exactly the same twelve keys as the dark branch, so
                // switching themes in either direction replaces every colour and leaves no value
                // from the other palette behind.
                Application.Current.Resources["PrimaryColor"] = "#6200EE"; //Light purple
                Application.Current.Resources["PrimaryVariantColor"] = "#3700B3"; //Dark purple
                Application.Current.Resources["SecondaryColor"] = "#03DAC6"; //Turquoise
                // Unlike the dark branch, the secondary variant here is a darker teal than the
                // secondary colour.
                Application.Current.Resources["SecondaryVariantColor"] = "#018786"; //Turquoise
                Application.Current.Resources["BackgroundColor"] = "#FFFFFF"; //White
                Application.Current.Resources["SurfaceColor"] = "#FFFFFF"; //White
                Application.Current.Resources["ErrorColor"] = "#B00020"; //Red
                // The On* values mostly flip compared with dark mode: white on the saturated
                // purple primary and error colours, black on the white background and surface.
                // OnSecondaryColor stays black in both themes because the turquoise secondary
                // colour is the same in both.
                Application.Current.Resources["OnPrimaryColor"] = "#FFFFFF";
                Application.Current.Resources["OnSecondaryColor"] = "#000000";
                Application.Current.Resources["OnBackgroundColor"] = "#000000";
                Application.Current.Resources["OnSurfaceColor"] = "#000000";
                Application.Current.Resources["OnErrorColor"] = "#FFFFFF"; //White
            }
        }


        /// <summary>
        /// The match is exact and case-sensitive on "EN" and "AR". Any other input, such as "en",
        /// "FR" or null, matches neither branch, so the method returns without writing anything and
        /// without changing Lang. Passing null does not throw, because string == handles null.
        /// </summary>
        public static void FillLanguage(string language)
        {
            if (language == "EN") {
                // Lang is updated before the resources are written, so code that reads Lang during
                // the call already sees the new code.
                Lang = "EN";
                // The "FlowDirction" key stores a FlowDirection enum value, not a string, so
                // consumers of this key get a layout direction: left-to-right here and
                // right-to-left in the AR branch.
                Application.Current.Resources["FlowDirction"] = FlowDirection.LeftToRight;
                Application.Current.Resources["Login"] = "Login";
                Application.Current.Resources["Server"] = "Server";
                Application.Current.Resources["Password"] = "Password";
                Application.Current.Resources["Username"] = "Username";
                // Writing through the dictionary indexer adds a key when it is missing and
                // replaces it when it exists. This is why calling FillLanguage again with the
                // other code swaps every label in place.
                Application.Current.Resources["AutoLogin"] = "AutoLogin";
                Application.Current.Resources["DemoRegestration"] = "Register for a free demo account";
                // Login-screen labels. The key names are used exactly as spelled, so a lookup
                // elsewhere has to use the same spelling, including case.
                Application.Current.Resources["OfflinePrices"] = "OFFLINE PRICESS";
                //Demo
                Application.Current.Resources["DemoPageTitle"] = "Register For Demo Account";
                // Labels for the demo-account registration form come next, followed by the
                // matching validation messages.
                Application.Current.Resources["FullName"] = "Full Name";
                Application.Current.Resources["Country"] = "Country";
                Application.Current.Resources["Deposit"] = "Deposit";
                // "AutoLogin" is assigned a second time with the same text it already holds, so
                // the stored value does not change.
                Application.Current.Resources["AutoLogin"] = "AutoLogin";
                Application.Current.Resources["Address"] = "Address";
                Application.Current.Resources["Phone"] = "Phone";
                Application.Current.Resources["Email"] = "Email";
                Application.Current.Resources["Create"] = "Create";
                Application.Current.Resources["OK"] = "OK";
                Application.Current.Resources["Alert"] = "Alert";
                // Form validation texts, one per rule: missing full name, address, mobile or
                // email, and badly formed mobile or email.
                Application.Current.Resources["FullNameError"] = "Full name cannot be empty";
                Application.Current.Resources["AddressError"] = "Address cannot be empty";
                Application.Current.Resources["InvalidMobileError"] = "Invalid mobile number";
                Application.Current.Resources["EmptyMobileError"] = "mobile cannot be empty";
                Application.Current.Resources["EmptyEmailError"] = "Email address cannot be empty";
                Application.Current.Resources["InvalidEmailError"] = "Invalid email address";
                Application.Current.Resources["DemoSuccesResult"] = "Please check your Email for login details";
                // Shown when a broker or server has not been chosen yet.
                Application.Current.Resources["SelectServer"] = "Select A Broker First";
                // Messages for failures while loading account data, such as the account summary,
                // amount units, orders, open positions, symbols and clients. Each failing fetch
                // has its own key.
                Application.Current.Resources["accountSummaryError"] = "Unable to get account summary";
                Application.Current.Resources["UnitsError"] = "Unable to get amount units"; ;
                Application.Current.Resources["OrdersError"] = "Unable to get Orders";
                Application.Current.Resources["PositionsError"] = "Unable to get open positions";
                Application.Current.Resources["SymbolsError"] = "Unable to get symbols";
                Application.Current.Resources["ClientsError"] = "Unable to get clients";
                // Fingerprint or Touch ID messages: one for a failed match, one for when no Touch
                // ID is available.
                Application.Current.Resources["InvalidTouchID"] = "Invalid Touch ID";
                Application.Current.Resources["NOTouchIDError"] = "No available touch ID";
                //Result
                Application.Current.Resources["TradingClosed"] = "Trading session is closed";
                // Texts for result conditions reported by trading operations, one key per outcome.
                // "LoginRequired" is assigned twice in this block with the same text, so the later
                // write changes nothing.
                Application.Current.Resources["OrderProcessed"] = "Request order is already processed";
                Application.Current.Resources["NoEnoughMoney"] = "Not enough money to make a position";
                Application.Current.Resources["PositionClosed"] = "Position is already closed";
                Application.Current.Resources["HedgingNotAllowed"] = "Hedging is not allowed";
                Application.Current.Resources["PositionPended"] = "Position in pending mode";
                Application.Current.Resources["MarketConditionViolated"] = "Market condition violated";
                Application.Current.Resources["LoginRequired"] = "Login is required";
                Application.Current.Resources["InvalidOrderIdentifier"] = "Invalid order identifier or order is not accessible by logged in client";
                Application.Current.Resources["InvalidAccountIdentifier"] = "Invalid account identifier or account is not accessible by logged in client ";
                Application.Current.Resources["LoginRequired"] = "Login is required";
                Application.Current.Resources["InvalidAmount"] = "Invalid amount";
                Application.Current.Resources["ClosingTicketsError"] = "Error closing given tickets with each other";
                Application.Current.Resources["InvalidUsernamePassword"] = "Invalid username or password";
                Application.Current.Resources["InvalidSymbolNameOrID"] = "Invalid symbol name or identifier";
                Application.Current.Resources["DateFormatError"] = "Date format must be in DD/MM/YYYY";
                Application.Current.Resources["NoDataforID"] = "No data found for given identifier";
                Application.Current.Resources["OrderTypeError"] = "Order type is not buy neither sell";
                Application.Current.Resources["UnableDeleteOrder"] = "Could not delete limit order";
                Application.Current.Resources["BadConnection"] = "Bad connection";
                Application.Current.Resources["WebServiceError"] = "Web Service internal error";
                Application.Current.Resources["InvalidTicketID"] = "Invalid ticket identifier or ticket is not accessible by logged in client";
                Application.Current.Resources["UnableDeleteSLTP"] = "Could not delete SLTP order";
                Application.Current.Resources["UnableUpdateSLTP"] = "Couldn't update SLTP order";
                Application.Current.Resources["UnablePlaceLimit"] = "Couldn’t place limit order";
                Application.Current.Resources["UnableUpdateLimit"] = "Couldn’t update limit order";
                Application.Current.Resources["LimitNotExist"] = "Limit order not exist or processed";
                Application.Current.Resources["ReadOnlyAccount"] = "Account is read-only, cannot trade";
                Application.Current.Resources["LockedAccount"] = "Account is locked, cannot trade";
                Application.Current.Resources["UnableSendMail"] = "Could not send mail to department";
                Application.Current.Resources["InvalidUserOrSending"] = "Invalid user /sending failure";
                Application.Current.Resources["CloseOnlySymbol"] = "Symbol is in just close only";
                Application.Current.Resources["BuyOnlySymbol"] = "Symbol in buy mode only";
                Application.Current.Resources["DateISNotLogical"] = "Not logical date";
                Application.Current.Resources["InvalidDepositeAmountError"] = "Deposit amount is not valid";
                Application.Current.Resources["InvalidOrMissingParametersError"] = "Missing parameters or invalid given value";
                Application.Current.Resources["InvalidPrice"] = "Invalid price";
                Application.Current.Resources["InvalidOrderID"] = "Invalid order ID";
                // "FullManaged" starts with a space, so it can be appended directly after other
                // text without adding a separator.
                Application.Current.Resources["AllLotsAreManaged"] = "Open managed order with a position previously had managed at the overall amount";
                Application.Current.Resources["FullManaged"] = " position previously had managed at the overall amount";
                Application.Current.Resources["NoAccount"] = "Login with a client does not have an account";
                //Registeration Result
                Application.Current.Resources["InvalidLogin"] = "Not valid login";
                // Texts for result conditions of registration, account and password operations.
                // They are stored the same way as the trading results above.
                Application.Current.Resources["InvalidOperationType"] = "Not valid money trans type";
                Application.Current.Resources["InvalidSerial"] = "Invalid serial";
                Application.Current.Resources["FreezedPosition"] = "Freezed position";
                Application.Current.Resources["InvalidNewOldSamePassword"] = "The old password is the same of the new password";
                Application.Current.Resources["InvalidPassword"] = "Invalid password";
                Application.Current.Resources["InvalidOldPassword"] = "Old password is invalid";
                Application.Current.Resources["InvalidUsername"] = "Invalid username";
                Application.Current.Resources["NoPrivilege"] = "No privilege";
                Application.Current.Resources["InvalidClient"] = "Invalid client";
                Application.Current.Resources["PositionHasSLTP"] = "Position has SLTP";
                Application.Current.Resources["Alreadyprocessed"] = "Already processed";
                Application.Current.Resources["UnexpectedDatabaseError"] = "Unexpected database error";
                Application.Current.Resources["Empty"] = "Empty";
                Application.Current.Resources["InvalidPeriod"] = "Invalid period";
                // The paging text refers to a row limit and an isPaging option of the service
                // being called. This code only stores the text and does not enforce either.
                Application.Current.Resources["IsPaging"] = "Operation has returned more than 3000 rows and so you’ll need to call it with isPaging=true to retrieve remaining rows";

                // Titles for the app's main sections and menu entries, from Quotes through Logout.
                Application.Current.Resources["Quotes"] = "Quotes";
                Application.Current.Resources["Trades"] = "Trades";
                Application.Current.Resources["Chart"] = "Chart";
                Application.Current.Resources["Accounts"] = "Accounts";
                Application.Current.Resources["History"] = "History";
                Application.Current.Resources["SocialTrading"] = "Social Trading";
                Application.Current.Resources["VStore"] = "VStore";
                Application.Current.Resources["NetTrade"] = "Net Trade";
                Application.Current.Resources["Settings"] = "Settings";
                Application.Current.Resources["About"] = "About";
                Application.Current.Resources["Logout"] = "Logout";

                // Labels for quote and trade screens: order kinds, bid and ask, amount,
                // bulk-selection actions and account figures such as balance, margin and credit.
                Application.Current.Resources["Market"] = "Market";
                Application.Current.Resources["Entry"] = "Entry";
                Application.Current.Resources["Bid"] = "Bid";
                Application.Current.Resources["Ask"] = "Ask";
                Application.Current.Resources["Amount"] = "Amount";
                Application.Current.Resources["SelectAll"] = "Select All";
                Application.Current.Resources["CloseSelected"] = "CLOSE SELECTED";
                Application.Current.Resources["Balance"] = "Balance";
                Application.Current.Resources["FloatingPL"] = "Floating PL";
                Application.Current.Resources["MarginLevel"] = "Margin Level";
                Application.Current.Resources["FreeMargin"] = "Free Margin";
                Application.Current.Resources["UsedMargin"] = "Used Margin";
                Application.Current.Resources["Credit"] = "Credit";

                Application.Current.Resources["Equity"] = "Equity";
                Application.Current.Resources["Buy"] = "Buy";
                Application.Current.Resources["Sell"] = "Sell";

                // Labels for pending order types, stop and limit, each on the buy and sell side.
                Application.Current.Resources["BuyStop"] = "Buy Stop";
                Application.Current.Resources["SellStop"] = "Sell Stop";

                Application.Current.Resources["SellLimit"] = "Sell Limit";
                Application.Current.Resources["BuyLimit"] = "Buy Limit";


                //Popup
                Application.Current.Resources["AccountNumber"] = "Account No";
                // The popup section writes Equity, FreeMargin, MarginLevel and Credit again with
                // the same text set just above. The stored values therefore do not change; only
                // "AccountNumber" is new here.
                Application.Current.Resources["Equity"] = "Equity";
                Application.Current.Resources["FreeMargin"] = "Free Margin";
                Application.Current.Resources["MarginLevel"] = "Margin Level";
                Application.Current.Resources["Credit"] = "Credit";

                //Filter
                Application.Current.Resources["Day"] = "Day";
                // Labels for the history filter: time ranges from Day to Custom, and the
                // transaction categories All, money transactions, limit or entry orders, and
                // market orders.
                Application.Current.Resources["Week"] = "Week";
                Application.Current.Resources["Month"] = "Month";
                Application.Current.Resources["Custom"] = "Custom";
                Application.Current.Resources["All"] = "All";
                Application.Current.Resources["MoneyTransaction"] = "Money Transaction";
                Application.Current.Resources["LimitEntryOrders"] = "Limit / Entry Orders";
                Application.Current.Resources["MarketOrders"] = "Market Orders";

            }
            else if (language == "AR") {
                // The AR branch writes the same keys as the EN branch, apart from the repeated
                // AutoLogin write. Switching from English to Arabic, or back, therefore replaces
                // each value instead of leaving text from the earlier language under some key.
                Lang = "AR";
                // Right-to-left direction for Arabic. Layouts bound to this key mirror when Arabic
                // is selected.
                Application.Current.Resources["FlowDirction"] = FlowDirection.RightToLeft;
                // Login and registration labels and validation messages in Arabic, under the same
                // keys as the English set.
                Application.Current.Resources["Login"] = "تسجيل الدخول";
                Application.Current.Resources["Server"] = "مزود الخدمة";
                Application.Current.Resources["Password"] = "كلمة المرور";
                Application.Current.Resources["Username"] = "اسم المستخدم";
                Application.Current.Resources["AutoLogin"] = "تسجيل دخول تلقائي";
                Application.Current.Resources["DemoRegestration"] = "انشىء حساب تجريبي";
                Application.Current.Resources["OfflinePrices"] = "الاسعار";
                //Demo
                Application.Current.Resources["DemoPageTitle"] = "إنشاء حساب تجريبي";
                Application.Current.Resources["FullName"] = "الاسم الكامل";
                Application.Current.Resources["Country"] = "البلد";
                Application.Current.Resources["Deposit"] = "الرصيد";
                Application.Current.Resources["Address"] = "العنوان";
                Application.Current.Resources["Phone"] = "رقم الهاتف";
                Application.Current.Resources["Email"] = "البريد الالكتروني";
                Application.Current.Resources["Create"] = "أنشىء";
                Application.Current.Resources["OK"] = "حسنا";
                Application.Current.Resources["Alert"] = "تنبيه";
                Application.Current.Resources["FullNameError"] = "يجب ادخال الاسم";
                Application.Current.Resources["AddressError"] = "يجب ادخال العنوان";
                Application.Current.Resources["InvalidMobileError"] = "رقم هاتف غير صحيح";
                Application.Current.Resources["EmptyMobileError"] = "يجب ادخال الهاتف";
                Application.Current.Resources["EmptyEmailError"] = "يجب ادخال البريد الالكتروني";
                Application.Current.Resources["InvalidEmailError"] = "بريد الكتروني خاطئ";
                Application.Current.Resources["DemoSuccesResult"] = " تم ارسال رسالة بمعلومات الدخول الى البريد الالكتروني";
                Application.Current.Resources["SelectServer"] = "اختر مزود الخدمة";
                // Arabic versions of the data-loading failure messages and the Touch ID messages.
                Application.Current.Resources["accountSummaryError"] = "حدث خطأ خلال تحصيل سجل المحفوظات";
                Application.Current.Resources["UnitsError"] = "حدث خطأ اثناء تحصيل وحدات الكمية"; ;
                Application.Current.Resources["OrdersError"] = "حدث خطأ خلال تحصيل الأوامر المعقة";
                Application.Current.Resources["PositionsError"] = "حدث خطا خلال تحصيل الصفقات";
                Application.Current.Resources["SymbolsError"] = "حدث خطأ خلال تحصيل العملات";
                Application.Current.Resources["ClientsError"] = "حدث خطأ خلال تحصيل الحسابات";
                Application.Current.Resources["InvalidTouchID"] = "بصمة غير صحيحة";
                Application.Current.Resources["NOTouchIDError"] = "لا يوجد بصمة";
                //Result
                Application.Current.Resources["TradingClosed"] = "Trading session is closed";
                // In this branch the trading and registration result messages keep the same
                // English text as the EN branch, so these keys read the same whichever language is
                // chosen. "ReadOnlyAccount" is the one exception: it differs from the English
                // branch only in the hyphen of "read-only".
                Application.Current.Resources["OrderProcessed"] = "Request order is already processed";
                Application.Current.Resources["NoEnoughMoney"] = "Not enough money to make a position";
                Application.Current.Resources["PositionClosed"] = "Position is already closed";
                Application.Current.Resources["HedgingNotAllowed"] = "Hedging is not allowed";
                Application.Current.Resources["PositionPended"] = "Position in pending mode";
                Application.Current.Resources["MarketConditionViolated"] = "Market condition violated";
                Application.Current.Resources["LoginRequired"] = "Login is required";
                Application.Current.Resources["InvalidOrderIdentifier"] = "Invalid order identifier or order is not accessible by logged in client";
                Application.Current.Resources["InvalidAccountIdentifier"] = "Invalid account identifier or account is not accessible by logged in client ";
                Application.Current.Resources["LoginRequired"] = "Login is required";
                Application.Current.Resources["InvalidAmount"] = "Invalid amount";
                Application.Current.Resources["ClosingTicketsError"] = "Error closing given tickets with each other";
                Application.Current.Resources["InvalidUsernamePassword"] = "Invalid username or password";
                Application.Current.Resources["InvalidSymbolNameOrID"] = "Invalid symbol name or identifier";
                Application.Current.Resources["DateFormatError"] = "Date format must be in DD/MM/YYYY";
                Application.Current.Resources["NoDataforID"] = "No data found for given identifier";
                Application.Current.Resources["OrderTypeError"] = "Order type is not buy neither sell";
                Application.Current.Resources["UnableDeleteOrder"] = "Could not delete limit order";
                Application.Current.Resources["BadConnection"] = "Bad connection";
                Application.Current.Resources["WebServiceError"] = "Web Service internal error";
                Application.Current.Resources["InvalidTicketID"] = "Invalid ticket identifier or ticket is not accessible by logged in client";
                Application.Current.Resources["UnableDeleteSLTP"] = "Could not delete SLTP order";
                Application.Current.Resources["UnableUpdateSLTP"] = "Couldn't update SLTP order";
                Application.Current.Resources["UnablePlaceLimit"] = "Couldn’t place limit order";
                Application.Current.Resources["UnableUpdateLimit"] = "Couldn’t update limit order";
                Application.Current.Resources["LimitNotExist"] = "Limit order not exist or processed";
                Application.Current.Resources["ReadOnlyAccount"] = "Account is readonly, cannot trade";
                Application.Current.Resources["LockedAccount"] = "Account is locked, cannot trade";
                Application.Current.Resources["UnableSendMail"] = "Could not send mail to department";
                Application.Current.Resources["InvalidUserOrSending"] = "Invalid user /sending failure";
                Application.Current.Resources["CloseOnlySymbol"] = "Symbol is in just close only";
                Application.Current.Resources["BuyOnlySymbol"] = "Symbol in buy mode only";
                Application.Current.Resources["DateISNotLogical"] = "Not logical date";
                Application.Current.Resources["InvalidDepositeAmountError"] = "Deposit amount is not valid";
                Application.Current.Resources["InvalidOrMissingParametersError"] = "Missing parameters or invalid given value";
                Application.Current.Resources["InvalidPrice"] = "Invalid price";
                Application.Current.Resources["InvalidOrderID"] = "Invalid order ID";
                Application.Current.Resources["AllLotsAreManaged"] = "Open managed order with a position previously had managed at the overall amount";
                Application.Current.Resources["FullManaged"] = " position previously had managed at the overall amount";
                Application.Current.Resources["NoAccount"] = "Login with a client does not have an account";
                //Registeration Result
                Application.Current.Resources["InvalidLogin"] = "Not valid login";
                Application.Current.Resources["InvalidOperationType"] = "Not valid money trans type";
                Application.Current.Resources["InvalidSerial"] = "Invalid serial";
                Application.Current.Resources["FreezedPosition"] = "Freezed position";
                Application.Current.Resources["InvalidNewOldSamePassword"] = "The old password is the same of the new password";
                Application.Current.Resources["InvalidPassword"] = "Invalid password";
                Application.Current.Resources["InvalidOldPassword"] = "Old password is invalid";
                Application.Current.Resources["InvalidUsername"] = "Invalid username";
                Application.Current.Resources["NoPrivilege"] = "No privilege";
                Application.Current.Resources["InvalidClient"] = "Invalid client";
                Application.Current.Resources["PositionHasSLTP"] = "Position has SLTP";
                Application.Current.Resources["Alreadyprocessed"] = "Already processed";
                Application.Current.Resources["UnexpectedDatabaseError"] = "Unexpected database error";
                Application.Current.Resources["Empty"] = "Empty";
                Application.Current.Resources["InvalidPeriod"] = "Invalid period";
                Application.Current.Resources["IsPaging"] = "Operation has returned more than 3000 rows and so you’ll need to call it with isPaging=true to retrieve remaining rows";

                // Section titles are partly translated. "Chart", "Social Trading", "Net Trade" and
                // "About" are stored in English, and the rest in Arabic.
                Application.Current.Resources["Quotes"] = "الاسعار";
                Application.Current.Resources["Trades"] = "الصفقات";
                Application.Current.Resources["Chart"] = "Chart";
                Application.Current.Resources["Accounts"] = "الحسابات";
                Application.Current.Resources["History"] = "سجل المحفوظات";
                Application.Current.Resources["SocialTrading"] = "Social Trading";
                Application.Current.Resources["VStore"] = "المتجر";
                Application.Current.Resources["NetTrade"] = "Net Trade";
                Application.Current.Resources["Settings"] = "ظبط";
                Application.Current.Resources["About"] = "About";
                Application.Current.Resources["Logout"] = "تسجيل خروح";
                                
                // The trading screen labels are stored in English in this branch as well, with the
                // same text as under EN.
                Application.Current.Resources["Market"] = "Market";
                Application.Current.Resources["Entry"] = "Entry";
                Application.Current.Resources["Bid"] = "Bid";
                Application.Current.Resources["Ask"] = "Ask";
                Application.Current.Resources["Amount"] = "Amount";
                Application.Current.Resources["SelectAll"] = "Select All";
                Application.Current.Resources["CloseSelected"] = "CLOSE SELECTED";
                Application.Current.Resources["Balance"] = "Balance";
                Application.Current.Resources["FloatingPL"] = "Floating PL";
                Application.Current.Resources["MarginLevel"] = "Margin Level";
                Application.Current.Resources["FreeMargin"] = "Free Margin";
                Application.Current.Resources["UsedMargin"] = "Used Margin";
                Application.Current.Resources["Credit"] = "Credit";

                Application.Current.Resources["Equity"] = "Equity";
                Application.Current.Resources["Buy"] = "Buy";
                Application.Current.Resources["Sell"] = "Sell";

                Application.Current.Resources["BuyStop"] = "Buy Stop";
                Application.Current.Resources["SellStop"] = "Sell Stop";

                Application.Current.Resources["SellLimit"] = "Sell Limit";
                Application.Current.Resources["BuyLimit"] = "Buy Limit";

                //Popup 
                Application.Current.Resources["AccountNumber"] = "رقم الحساب";
                // As in the English branch, the popup block repeats four keys with unchanged text,
                // and only "AccountNumber" gets an Arabic label.
                Application.Current.Resources["Equity"] = "Equity";
                Application.Current.Resources["FreeMargin"] = "Free Margin";
                Application.Current.Resources["MarginLevel"] = "Margin Level";
                Application.Current.Resources["Credit"] = "Credit";
                //Filter 
                Application.Current.Resources["Day"] = "Day";
                // The filter labels are written in English, identical to the EN branch, so the
                // history filter does not change text when the language switches.
                Application.Current.Resources["Week"] = "Week";
                Application.Current.Resources["Month"] = "Month";
                Application.Current.Resources["Custom"] = "Custom";
                Application.Current.Resources["All"] = "All";
                Application.Current.Resources["MoneyTransaction"] = "Money Transaction";
                Application.Current.Resources["LimitEntryOrders"] = "Limit / Entry Orders";
                Application.Current.Resources["MarketOrders"] = "Market Orders";



            }
        }
    }
}
