/*
 * Fetches one news feed picked by a stored NewsDetail, turns its XML into MarketNews items and
 * serves them to a list page with search, tap-to-read and a back command. The constructor restores
 * the chosen NewsDetail from Preferences as JSON, and setting NewsDetail to one with another
 * InternalName saves it back and reloads. GetNewsList resolves the feed URL, downloads it with
 * RestSharp and passes the response to one parser chosen by InternalName. Each parser deserializes
 * with XmlSerializer through SafeXmlSettings and appends to BloomNewsList. The classes at the end
 * map the rss, channel and item elements of two of those feed shapes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeNix.ViewModels;
using Acr.UserDialogs;
using Newtonsoft.Json;
using RestSharp;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Xml.Serialization;
using System.Xml;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    public class BloomNewsViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by every parser: DTDs in fetched XML are skipped and no resolver is set, so the
        /// reader does not act on document type declarations or load external resources while
        /// deserializing.
        /// </summary>
        private static readonly XmlReaderSettings SafeXmlSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

        /// <summary>
        /// Last query passed to ExecuteNewsSearch; FilterNews reads it each time the page's
        /// DataSource re-runs its filter.
        /// </summary>
        string searchText;
        private NewsDetail _NewsDetail;
        private bool _isListEmpty;
        ObservableCollection<MarketNews> _bloomNewsList;
        public BloomNewsPage BloomNewsPage { get; internal set; }
        /// <summary>
        /// Identifies the feed that is currently loaded; the NewsDetail setter compares against it
        /// to decide whether a reload is needed.
        /// </summary>
        public string InternalName { get; internal set; }
        public IList<NewsDetail> NewsDetails
        {
            get
            {
                // Builds a new list on every read; GetNewsList uses it only when the selected
                // NewsDetail has no URL of its own.
                return VertexAppManager.Instance.GetNewsDetails().ToList();
            }
        }

        public NewsDetail NewsDetail
        {
            get { return _NewsDetail; }
            set
            {
                // SetProperty runs first so that GetNewsList, called below, already sees the new
                // value in NewsDetail.
                SetProperty(ref _NewsDetail, value);
                // Reload only on a change of feed: selecting the same InternalName again just
                // raises the property change, while a different one is stored and fetched.
                if (InternalName != value.InternalName)
                {
                    InternalName = value.InternalName;
                    var newsdetail = JsonConvert.SerializeObject(value);
                    // Saved under the same key the constructor reads, so the next instance of this
                    // view model opens on this feed.
                    Preferences.Set("newsdetail", newsdetail);
                    GetNewsList();
                }
            }
        }

        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set
            {
                SetProperty(ref _isListEmpty, value);
            }
        }

        public ObservableCollection<MarketNews> BloomNewsList
        {
            get { return _bloomNewsList; }
            set
            {
                SetProperty(ref _bloomNewsList, value);
            }
        }

        public ICommand NewsSearchCommand { get; private set; }
        public ICommand TapCommand { get; private set; }
        public ICommand BackToHomeCommand { get; private set; }

        public BloomNewsViewModel()
        {
            // Gives the list an empty collection before anything binds to it, so the page never
            // sees null.
            if (BloomNewsList == null)
                BloomNewsList = new ObservableCollection<MarketNews>();
            NewsSearchCommand = new Command<string>((text) =>
            {
                ExecuteNewsSearch(text);
            });
            // The tapped row's ItemData is cast to MarketNews and handed to NavigateToNews.
            TapCommand = new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>((obj) =>
            {
                NavigateToNews((MarketNews)obj.ItemData);
            });
            BackToHomeCommand = new Command(GoToHome);
            
            // Reads the feed chosen earlier, stored as JSON under "newsdetail" by the NewsDetail
            // setter.
            var selectdNewsDetail = Preferences.Get("newsdetail", string.Empty);
            var newsdetail = JsonConvert.DeserializeObject<NewsDetail>(selectdNewsDetail);
            // InternalName is set before NewsDetail, so the setter finds equal names and skips its
            // own reload; the single load then comes from GetNewsList below.
            InternalName = newsdetail.InternalName;
            NewsDetail = newsdetail;

            GetNewsList();
        }

        /// <summary>
        /// With a stack of Home, NewsOptionPage, this page, the option page is removed first and
        /// PopAsync then drops this page, so the user lands on Home rather than on the option page.
        /// </summary>
        public void GoToHome(object obj)
        {
            var newsOption = VertexAppManager.Instance.Navigation.NavigationStack.FirstOrDefault(p => p is NewsOptionPage);
            if (newsOption != null)
            {
                VertexAppManager.Instance.Navigation.RemovePage(newsOption);
            }
            VertexAppManager.Instance.Navigation.PopAsync();
        }

        /// <summary>
        /// Clears the list, fetches the feed URL and lets a parser fill the list, then sets
        /// IsListEmpty from the final count; any exception is shown as an alert and the loading
        /// indicator is hidden in every case.
        /// </summary>
        public async Task GetNewsList()
        {
            try
            {
                if (NewsDetail != null)
                {
                    UserDialogs.Instance.ShowLoading();
                    // A new collection replaces the old one, so the bound list empties at once and
                    // the parsers append to the fresh instance.
                    BloomNewsList = new ObservableCollection<MarketNews>();
                    // Uses NewsDetail.NewsUrl when it is non-empty; otherwise takes the URL of the
                    // first entry in NewsDetails whose InternalName matches.
                    string newsUrl = string.IsNullOrEmpty(NewsDetail?.NewsUrl) ? NewsDetails.Where(x => x.InternalName == NewsDetail?.InternalName).FirstOrDefault().NewsUrl : NewsDetail?.NewsUrl;
                    var options = new RestClientOptions(new Uri(newsUrl))
                    {
                        Timeout = System.Threading.Timeout.InfiniteTimeSpan
                    };
                    var client = new RestClient(options);
                    var request = new RestRequest(newsUrl, Method.Get);
                    RestResponse response = await client.GetAsync(request);
                    if (response.IsSuccessful)
                    {

                        // Exact, case-sensitive match on InternalName picks the parser; a name
                        // outside this chain adds nothing and leaves the list empty.
                        if (this.NewsDetail?.InternalName == "bloomberg")
                        {
                            await GetBloomNews(response);
                        }
                        else if (this.NewsDetail?.InternalName == "dailyfx")
                        {
                            await GetDailyFXNews(response);
                        }
                        else if (this.NewsDetail?.InternalName == "rttnews")
                        {
                            await GetRTTNews(response);
                        }
                        else if (this.NewsDetail?.InternalName == "forexliveorders")
                        {
                            await GetForexLiveOrders(response);
                        }
                        else if (this.NewsDetail?.InternalName == "rssworldnews")
                        {
                            await GetRssWorldNews(response);
                        }
                        else if (this.NewsDetail?.InternalName == "dailyforex")
                        {
                            await GetDailyForexNews(response);
                        }
                        else if (this.NewsDetail?.InternalName == "forexlivenews")
                        {
                            await GetForexLiveNews(response);
                        }
                        else
                        {
                            IsListEmpty = BloomNewsList?.Count == 0;
                        }
                    }
                }
                // Also runs when the response was not successful or NewsDetail is null; the list
                // then has no items and IsListEmpty becomes true.
                IsListEmpty = BloomNewsList?.Count == 0;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                // The parsers hide the indicator too; this call covers the paths where no parser
                // ran.
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Reads a Urlset document whose Url entries each give a link in Loc plus optional News and
        /// Image parts, and adds one MarketNews per entry.
        /// </summary>
        public async Task GetBloomNews(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(Urlset));
                    // The response text is re-encoded as UTF-8 bytes so XmlReader.Create can read
                    // it as a stream with SafeXmlSettings.
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var urlSet = (Urlset)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        foreach (var item in urlSet.Url)
                        {
                            var image = item.Image;
                            // An entry without an image, or whose image has an empty Loc, gets the
                            // bundled logo file instead.
                            string imageUrl = (image != null && !string.IsNullOrEmpty(image.Loc)) ? image.Loc : "logoBloomberg.png";
                            // The date is formatted day first, then month, four-digit year and
                            // 24-hour time; the title doubles as the description.
                            var newsObj = new MarketNews { Title = item.News?.Title, NewsDate = item.News?.PublicationDate.ToString("dd/MM/yyyy HH:mm:ss"), Link = item.Loc, Description = item.News?.Title, ImageUrl = imageUrl };
                            BloomNewsList.Add(newsObj);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Parses an rss document into DailyFxNews and adds one MarketNews per channel item, each
        /// with the same bundled logo.
        /// </summary>
        public async Task GetDailyFXNews(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(DailyFxNews));
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var news = (DailyFxNews)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        if (news != null)
                        {
                            foreach (var item in news.Channel?.Item)
                            {
                                // PubDate is kept as the raw string from the feed and shown
                                // unchanged.
                                var newsObj = new MarketNews { Title = item.Title, NewsDate = item.PubDate, Link = item.Link, Description = item.Description, ImageUrl = "logoDailyFx.png" };
                                BloomNewsList.Add(newsObj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Parses the response as ForexNews; item links are trimmed so whitespace around the
        /// element text does not end up in the URL.
        /// </summary>
        public async Task GetRTTNews(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(ForexNews));
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var news = (ForexNews)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        foreach (var item in news.Channel?.Item)
                        {
                            var newsObj = new MarketNews { Title = item.Title, NewsDate = item.PubDate, Link = item.Link.Trim(), Description = item.Description.ToString(), ImageUrl = "logoMyFxBook.png" };
                            BloomNewsList.Add(newsObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reads the same ForexLiveNews shape as GetForexLiveNews, but a failure here shows no
        /// alert: items added before the exception stay in the list.
        /// </summary>
        public async Task GetForexLiveOrders(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(ForexLiveNews));
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var news = (ForexLiveNews)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        foreach (var item in news.Channel?.Item)
                        {
                            // The lazy pattern removes each tag separately, so "<p>Rates
                            // <b>up</b></p>" becomes "Rates up" while text between tags is kept.
                            var newsObj = new MarketNews { Title = item.Title, NewsDate = item.PubDate, Link = item.Link, Description = Regex.Replace(item.Description, "<.*?>", string.Empty), ImageUrl = "logoForexLive.png" };
                            BloomNewsList.Add(newsObj);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Parses RssWorldNews and copies title, date, link and description of each item unchanged,
        /// with a fixed logo.
        /// </summary>
        public async Task GetRssWorldNews(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(RssWorldNews));
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var news = (RssWorldNews)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        foreach (var item in news.Channel?.Item)
                        {
                            var newsObj = new MarketNews { Title = item.Title, NewsDate = item.PubDate, Link = item.Link, Description = item.Description, ImageUrl = "logoWorldNews.png" };
                            BloomNewsList.Add(newsObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Parses the DailyForex classes below; links are trimmed and every item gets the same
        /// logo.
        /// </summary>
        public async Task GetDailyForexNews(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(DailyForex));
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var news = (DailyForex)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        foreach (var item in news.Channel?.Item)
                        {
                            var newsObj = new MarketNews { Title = item.Title, NewsDate = item.PubDate, Link = item.Link.Trim(), Description = item.Description, ImageUrl = "logoDailyForex.png" };
                            BloomNewsList.Add(newsObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Same parsing as GetForexLiveOrders, with tags removed from descriptions, but errors are
        /// reported in an alert.
        /// </summary>
        public async Task GetForexLiveNews(RestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var content = response.Content;
                    XmlSerializer serializer = new XmlSerializer(typeof(ForexLiveNews));
                    using (Stream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    {
                        var news = (ForexLiveNews)serializer.Deserialize(XmlReader.Create(reader, SafeXmlSettings));
                        foreach (var item in news.Channel?.Item)
                        {
                            var newsObj = new MarketNews { Title = item.Title, NewsDate = item.PubDate, Link = item.Link, Description = Regex.Replace(item.Description, "<.*?>", string.Empty), ImageUrl = "logoForexLive.png" };
                            BloomNewsList.Add(newsObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Tapping an item with no link does nothing; otherwise its detail page is pushed on the
        /// shared navigation stack.
        /// </summary>
        private void NavigateToNews(MarketNews news)
        {
            if (news != null && !string.IsNullOrEmpty(news.Link))
                VertexAppManager.Instance.Navigation.PushAsync(new NewsReadMorePage(news));
        }

        /// <summary>
        /// Needs BloomNewsPage to be set. The filter is set and re-run on the page's DataSource,
        /// and IsListEmpty then reflects the filtered rows, so a query matching nothing shows the
        /// empty state although BloomNewsList still holds items.
        /// </summary>
        private void ExecuteNewsSearch(string query)
        {
            searchText = query;
            if (BloomNewsPage.DataSource != null)
            {
                BloomNewsPage.DataSource.Filter = FilterNews;
                BloomNewsPage.DataSource.RefreshFilter();
                IsListEmpty = (BloomNewsPage.DataSource.DisplayItems.Count == 0);
            }
        }

        /// <summary>
        /// An empty query keeps every row. Otherwise the title must contain the query in any letter
        /// case, so "usd" keeps "EUR/USD falls". A row that is not a MarketNews, or has no title,
        /// compares null and is dropped.
        /// </summary>
        bool FilterNews(object obj)
        {
            if (string.IsNullOrEmpty(searchText))
                return true;

            if (((obj as MarketNews)?.Title?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))
                return true;
            return false;
        }

        /// <summary>
        /// The base class hook is overridden with an empty body, so calling it here has no effect.
        /// </summary>
        public override void OnCallBack()
        {
        }
    }

    #region Daily Forex
    /// <summary>
    /// One item element of the channel. XmlRoot only applies when item is the document root; here
    /// it is reached through DailyForexChannel.Item.
    /// </summary>
    [XmlRoot(ElementName = "item")]
    public class DailyForexItem
    {
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "author")]
        public string Author { get; set; }
        [XmlElement(ElementName = "link")]
        public string Link { get; set; }
        [XmlElement(ElementName = "pubDate")]
        public string PubDate { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
    }

    [XmlRoot(ElementName = "channel")]
    public class DailyForexChannel
    {
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        [XmlElement(ElementName = "link")]
        public string Link { get; set; }
        /// <summary>
        /// XmlElement on a list binds each item element directly under channel to one entry, with
        /// no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<DailyForexItem> Item { get; set; }
    }

    /// <summary>
    /// Root of the feed handled by GetDailyForexNews; it binds only when the document root is named
    /// rss.
    /// </summary>
    [XmlRoot(ElementName = "rss")]
    public class DailyForex
    {
        [XmlElement(ElementName = "channel")]
        public DailyForexChannel Channel { get; set; }
        /// <summary>
        /// Parsed as a double, so a version attribute of "2.0" becomes 2 and a non-numeric value
        /// makes deserialization fail.
        /// </summary>
        [XmlAttribute(AttributeName = "version")]
        public double Version { get; set; }
        /// <summary>
        /// Receives any text placed directly inside the rss element, outside channel.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }
    #endregion

    #region DailyFx
    /// <summary>
    /// One item of the feed handled by GetDailyFXNews; the parser reads only Title, Link,
    /// Description and PubDate.
    /// </summary>
    [XmlRoot(ElementName = "item")]
    public class DailyFxItem
    {
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "link")]
        public string Link { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        /// <summary>
        /// The creator element is matched only in the namespace given here; an element with the
        /// same local name in another namespace is left out.
        /// </summary>
        [XmlElement(ElementName = "creator", Namespace = "http://purl.org/dc/elements/1.1/")]
        public string Creator { get; set; }
        [XmlElement(ElementName = "guid")]
        public string Guid { get; set; }
        [XmlElement(ElementName = "pubDate")]
        public string PubDate { get; set; }
    }

    [XmlRoot(ElementName = "channel")]
    public class DailyFxChannel
    {
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "link")]
        public string Link { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        [XmlElement(ElementName = "language")]
        public string Language { get; set; }
        [XmlElement(ElementName = "pubDate")]
        public string PubDate { get; set; }
        /// <summary>
        /// Each repeated item element under channel becomes one entry; a channel with no items
        /// leaves this list null.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<DailyFxItem> Item { get; set; }
    }

    /// <summary>
    /// Root element read by GetDailyFXNews; Channel carries the items, and the attributes are bound
    /// but not used by the parser.
    /// </summary>
    [XmlRoot(ElementName = "rss")]
    public class DailyFxNews
    {
        [XmlElement(ElementName = "channel")]
        public DailyFxChannel Channel { get; set; }
        [XmlAttribute(AttributeName = "dc", Namespace = "http://purl.org/dc/elements/1.1/")]
        public string Dc { get; set; }
        [XmlAttribute(AttributeName = "version")]
        public double Version { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
    #endregion
}
