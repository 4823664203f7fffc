using System.Xml.Serialization;

namespace GarmeNix.Views.NewNews
{
    /// <summary>
    /// One &lt;url&gt; entry of a news sitemap: the article's address, its news data and its image.
    /// </summary>
    public class Url
    {
        [XmlElement(ElementName = "loc")]
        public string Loc { get; set; }

        [XmlElement(ElementName = "news", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
        public NewsModel News { get; set; }

        [XmlElement(ElementName = "image", Namespace = "http://www.google.com/schemas/sitemap-image/1.1")]
        public SitemapImage Image { get; set; }

        public class SitemapImage
        {
            [XmlElement(ElementName = "loc", Namespace = "http://www.google.com/schemas/sitemap-image/1.1")]
            public string Loc { get; set; }
        }
    }
}
