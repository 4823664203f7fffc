using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Serialization;
using GarmeNix.Views.NewNews;
using Xamarin.Forms;

namespace GarmeNix
{
    /// <summary>
    /// The app's single shared state: the trading session, the data buffers, the local store, the
    /// broker list, and the pages and view models that other parts of the app reach. Instance is
    /// created on first use and again after KillInstance.
    /// </summary>
    public class VertexAppManager
    {
        static VertexAppManager _instance;
        static readonly object _instanceLock = new object();

        public static VertexAppManager Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance ?? (_instance = new VertexAppManager());
                }
            }
        }

        VertexAppManager()
        {
            DBConn = new SqliteDB();
        }

        /// <summary>
        /// Ends the session and drops every page, view model and buffer, so the next use of
        /// Instance starts from nothing. The broker list, the language and the local store are app
        /// data, not session data: the new instance keeps them, so the login page can still offer
        /// the brokers, the next session's pages (the chart's among them) read the language applied
        /// at start, and the store keeps its connections to its file.
        /// </summary>
        public void KillInstance()
        {
            ClientService?.Logout();
            lock (_instanceLock)
            {
                if (_instance == this)
                {
                    _instance = new VertexAppManager(this);
                }
            }
        }

        VertexAppManager(VertexAppManager last)
        {
            Servers = last.Servers;
            SelectedLanguage = last.SelectedLanguage;
            DBConn = last.DBConn;
        }

        /// <summary>
        /// The side of an order or position, with the values of its BuySell field.
        /// </summary>
        public enum BUYSELL
        {
            BUY = 1,
            SELL = -1
        }

        public Buffers DataBuffer { get; set; } = new Buffers();
        public SqliteDB DBConn { get; set; }

        /// <summary>
        /// The trading session with the broker's server.
        /// </summary>
        public ClientSession ClientService { get; set; }

        /// <summary>
        /// The broker's web service that opens demo accounts.
        /// </summary>
        public ClientService ClientDemoService { get; set; }

        public ViewModels.LoginViewModel LoginViewModel { get; set; }
        public UserInfo CurrentUserData { get; set; }
        public Responses.Server SelectedServer { get; set; }
        public Responses.Servers Servers { get; set; }
        public long SelectedAccount { get; set; }
        public string SelectedLanguage { get; set; }
        public INavigation Navigation { get; set; }
        public Page RootPage { get; set; }
        public bool InfoboxFocused { get; set; }
        public bool IsCartVisible { get; set; }
        public bool LangChanged { get; set; }
        public bool ReloadChart { get; set; }
        public bool ReloadHistory { get; set; }
        public bool ReloadMW { get; set; }
        public bool ReloadNetTrade { get; set; }
        public bool ReloadTrade { get; set; }

        public MainPage MainPage { get; set; }
        public FlyoutPage1 FlyoutPage1 { get; set; }
        public FlyoutPage1Flyout FlyoutPage1Flyout { get; set; }
        public QuoteView QuotePage { get; set; }
        public TradeView TradePage { get; set; }
        public NetTradeView NetTradePage { get; set; }
        public HistoryView HistoryPage { get; set; }
        public WebChartPage WebChartPage { get; set; }
        public Views.AddTradePage AddTradePage { get; set; }
        public Views.AlertPage AlertPage { get; set; }
        public Views.AlertsPage AlertsPage { get; set; }
        public Views.EditAlertPage EditAlertPage { get; set; }
        public Views.JournalPage JournalPage { get; set; }
        public Views.MailPage MailPage { get; set; }
        public Views.ManagePage ManagePage { get; set; }
        public Views.ModifyManagePage ModifyManagePage { get; set; }
        public Views.ModifyOrderPage ModifyOrderPage { get; set; }
        public Views.NewsPage NewsPage { get; set; }
        public Views.PartialClosePage PartialClosePage { get; set; }
        public Views.UsersPage UsersPage { get; set; }
        public BloomNewsPage BloomNewsPage { get; set; }
        public NewsOptionPage NewsOptionPage { get; set; }

        public FlyoutPage1FlyoutViewModel FlyoutPage1FlyoutViewModel { get; set; } = new FlyoutPage1FlyoutViewModel();
        public ViewModels.QuoteViewModel QuoteViewModel { get; set; }
        public ViewModels.TradeViewModel TradeViewModel { get; set; }
        public ViewModels.NetTradeViewModel NetTradeViewModel { get; set; }
        public ViewModels.SettingViewModel SettingViewModel { get; set; }
        public ViewModels.TreeViewModel TreeViewModel { get; set; }
        public ViewsModels.AlertsViewModel AlertsViewModel { get; set; }
        public ViewsModels.CartViewModel CartViewModel { get; set; }
        public ViewsModels.HistoryPageViewModel HistoryPageViewModel { get; set; }
        public ViewsModels.JournalViewModel JournalViewModel { get; set; }
        public ViewsModels.MailViewModel MailViewModel { get; set; }
        public ViewsModels.NewsViewModel NewsViewModel { get; set; }
        public ViewsModels.UsersViewModel UsersViewModel { get; set; }
        public BloomNewsViewModel BloomNewsViewModel { get; set; }
        public NewsOptionViewModel NewsOptionViewModel { get; set; }

        /// <summary>
        /// Downloads the broker list (the servers XML) from the address in the ServersListUrl
        /// preference, loads it into Servers and re-selects the selected broker by its company
        /// name. Returns the XML for the caller to save at serversFilePath, or "" when there is no
        /// address or the download or the XML fails; Servers is then left as it was.
        /// </summary>
        public string GetAllServers(string serversFilePath)
        {
            try
            {
                string url = App.ReadPreferences("ServersListUrl");
                if (string.IsNullOrEmpty(url))
                {
                    return "";
                }

                string xml;
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    xml = client.GetStringAsync(url).GetAwaiter().GetResult();
                }

                XmlSerializer serializer = new XmlSerializer(typeof(Responses.Servers));
                Servers = (Responses.Servers)serializer.Deserialize(new XmlTextReader(new StringReader(xml)));
                if (SelectedServer != null)
                {
                    SelectedServer = Servers.ServersList.FirstOrDefault(x => x.CompanyName == SelectedServer.CompanyName);
                }
                return xml;
            }
            catch (Exception e)
            {
                TrackError(e);
                return "";
            }
        }

        /// <summary>
        /// The market-news feeds the news pages offer. Each feed is read from the address in the
        /// NewsFeedsUrl preference followed by the feed's internal name, the name the news page
        /// picks its parser by.
        /// </summary>
        public ObservableCollection<NewsDetail> GetNewsDetails()
        {
            string baseUrl = App.ReadPreferences("NewsFeedsUrl").TrimEnd('/') + "/";
            return new ObservableCollection<NewsDetail>
            {
                new NewsDetail { NewsName = "Bloomberg", InternalName = "bloomberg", NewsLogo = "logoBloomberg.png", NewsUrl = baseUrl + "bloomberg" },
                new NewsDetail { NewsName = "DailyFX", InternalName = "dailyfx", NewsLogo = "logoDailyFx.png", NewsUrl = baseUrl + "dailyfx" },
                new NewsDetail { NewsName = "RTTNews", InternalName = "rttnews", NewsLogo = "logoMyFxBook.png", NewsUrl = baseUrl + "rttnews" },
                new NewsDetail { NewsName = "ForexLive Orders", InternalName = "forexliveorders", NewsLogo = "logoForexLive.png", NewsUrl = baseUrl + "forexliveorders" },
                new NewsDetail { NewsName = "World News", InternalName = "rssworldnews", NewsLogo = "logoWorldNews.png", NewsUrl = baseUrl + "rssworldnews" },
                new NewsDetail { NewsName = "DailyForex", InternalName = "dailyforex", NewsLogo = "logoDailyForex.png", NewsUrl = baseUrl + "dailyforex" },
                new NewsDetail { NewsName = "ForexLive News", InternalName = "forexlivenews", NewsLogo = "logoForexLive.png", NewsUrl = baseUrl + "forexlivenews" }
            };
        }

        /// <summary>
        /// Writes the error to the journal. It never throws, since it is called from catch blocks.
        /// </summary>
        public void TrackError(Exception e)
        {
            try
            {
                App.SaveInJournal(e.ToString());
            }
            catch
            {
            }
        }
    }
}
