/*
 * Maps an RSS document for XmlSerializer: the rss root holds one channel, which holds the item
 * list, and each item keeps its title, link, description and publication date as plain strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarmeNix.Views.NewNews
{
    /// <summary>
    /// The world-news RSS feed that BloomNewsViewModel.GetRssWorldNews reads: rss, its channel and
    /// the channel's items.
    /// </summary>
    [XmlRoot(ElementName = "rss")]
    public class RssWorldNews
    {
        [XmlElement(ElementName = "channel")]
        public RssWorldNewsChannel Channel { get; set; }
    }

    public class RssWorldNewsChannel
    {
        /// <summary>
        /// Items sit directly under channel with no wrapper element; other channel elements are
        /// ignored.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<RssWorldNewsItem> Item { get; set; }
    }

    public class RssWorldNewsItem
    {
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "link")]
        public string Link { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        /// <summary>
        /// Kept as raw text, so deserialization never parses or rejects a date format.
        /// </summary>
        [XmlElement(ElementName = "pubDate")]
        public string PubDate { get; set; }
    }
}
