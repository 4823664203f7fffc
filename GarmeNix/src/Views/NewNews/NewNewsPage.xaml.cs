/*
 * Maps three XML layouts onto classes for XmlSerializer: two RSS feed shapes and a sitemap url set
 * with news entries. Each rss root, ForexLiveNews and ForexNews, is the top-level type for its
 * feed. Its Channel holds feed metadata and a list of items, and items nest further mapped types
 * such as guid or description. Elements and attributes bind to properties by the names in the
 * attributes, not by the property names. The classes hold no logic and share no state, so readers
 * just walk the populated properties after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarmeNix.Views.NewNews
{
    /// <summary>
    /// Has no XmlText member, so only the href, rel and type attributes of a link element are kept
    /// and any text inside the element is dropped.
    /// </summary>
    [XmlRootAttribute(ElementName = "link")]
    public class ForexLiveLink
    {
        [XmlAttributeAttribute(AttributeName = "href")]
        public string Href { get; set; }
        [XmlAttributeAttribute(AttributeName = "rel")]
        public string Rel { get; set; }
        [XmlAttributeAttribute(AttributeName = "type")]
        public string Type { get; set; }
    }

    [XmlRootAttribute(ElementName = "image")]
    public class ForexLiveImage
    {
        [XmlElementAttribute(ElementName = "url")]
        public string Url { get; set; }
        [XmlElementAttribute(ElementName = "title")]
        public string Title { get; set; }
        [XmlElementAttribute(ElementName = "link")]
        public string Link { get; set; }
    }

    /// <summary>
    /// Inside this namespace, a bare Guid resolves to this class rather than System.Guid, because
    /// types of the enclosing namespace win over the using System import.
    /// </summary>
    [XmlRootAttribute(ElementName = "guid")]
    public class Guid
    {
        /// <summary>
        /// Parsed as an XML boolean, so "true", "false", "1" or "0" are accepted; when the
        /// attribute is absent the value stays false.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "isPermaLink")]
        public bool IsPermaLink { get; set; }
        /// <summary>
        /// Receives the text content of the guid element itself, alongside the attribute above.
        /// </summary>
        [XmlTextAttribute()]
        public string Text { get; set; }
    }

    [XmlRootAttribute(ElementName = "item")]
    public class ForexLiveItem
    {
        [XmlElementAttribute(ElementName = "title")]
        public string Title { get; set; }
        [XmlElementAttribute(ElementName = "comments")]
        public string Comments { get; set; }
        [XmlElementAttribute(ElementName = "pubDate")]
        public string PubDate { get; set; }
        /// <summary>
        /// A List with XmlElement takes each repeated creator element directly under item, in
        /// document order, with no wrapper element.
        /// </summary>
        [XmlElementAttribute(ElementName = "creator")]
        public List<string> Creator { get; set; }
        [XmlElementAttribute(ElementName = "category")]
        public string Category { get; set; }
        [XmlElementAttribute(ElementName = "guid")]
        public Guid Guid { get; set; }
        [XmlElementAttribute(ElementName = "link")]
        public string Link { get; set; }
        [XmlElementAttribute(ElementName = "description")]
        public string Description { get; set; }
    }

    [XmlRootAttribute(ElementName = "channel")]
    public class ForexLiveChannel
    {
        [XmlElementAttribute(ElementName = "title")]
        public string Title { get; set; }
        /// <summary>
        /// Every link child of the channel becomes one ForexLiveLink, whether it carries attributes
        /// or only text, and text-only links end up with null fields.
        /// </summary>
        [XmlElementAttribute(ElementName = "link")]
        public List<ForexLiveLink> Link { get; set; }
        [XmlElementAttribute(ElementName = "id")]
        public string Id { get; set; }
        [XmlElementAttribute(ElementName = "description")]
        public string Description { get; set; }
        [XmlElementAttribute(ElementName = "lastBuildDate")]
        public string LastBuildDate { get; set; }
        [XmlElementAttribute(ElementName = "language")]
        public string Language { get; set; }
        [XmlElementAttribute(ElementName = "copyright")]
        public string Copyright { get; set; }
        [XmlElementAttribute(ElementName = "category")]
        public string Category { get; set; }
        [XmlElementAttribute(ElementName = "updatePeriod")]
        public string UpdatePeriod { get; set; }
        /// <summary>
        /// Read as an int, so an empty or non-numeric value makes deserialization throw; a missing
        /// element leaves 0.
        /// </summary>
        [XmlElementAttribute(ElementName = "updateFrequency")]
        public int UpdateFrequency { get; set; }
        /// <summary>
        /// Declared as object, so the element is not converted to a string like the neighbouring
        /// fields.
        /// </summary>
        [XmlElementAttribute(ElementName = "generator")]
        public object Generator { get; set; }
        [XmlElementAttribute(ElementName = "image")]
        public ForexLiveImage Image { get; set; }
        /// <summary>
        /// Collects every item element of the channel in feed order; the other metadata fields hold
        /// one value each.
        /// </summary>
        [XmlElementAttribute(ElementName = "item")]
        public List<ForexLiveItem> Item { get; set; }
    }

    /// <summary>
    /// XmlRoot takes effect only for the outermost element, so the XmlRoot names on the nested
    /// classes here matter only when one of them is deserialized on its own.
    /// </summary>
    [XmlRootAttribute(ElementName = "rss")]
    public class ForexLiveNews
    {
        [XmlElementAttribute(ElementName = "channel")]
        public ForexLiveChannel Channel { get; set; }
        /// <summary>
        /// Parsed as a double, so version="2.0" yields 2.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "version")]
        public double Version { get; set; }
        /// <summary>
        /// These bind only to unprefixed attributes with these local names on the rss element.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "content")]
        public string Content { get; set; }
        [XmlAttributeAttribute(AttributeName = "wfw")]
        public string Wfw { get; set; }
        [XmlAttributeAttribute(AttributeName = "dc")]
        public string Dc { get; set; }
        [XmlAttributeAttribute(AttributeName = "atom")]
        public string Atom { get; set; }
        [XmlAttributeAttribute(AttributeName = "sy")]
        public string Sy { get; set; }
        [XmlAttributeAttribute(AttributeName = "slash")]
        public string Slash { get; set; }
        [XmlTextAttribute()]
        public string Text { get; set; }
    }

    /// <summary>
    /// Differs from ForexLiveImage by the width and height elements, which are read as ints and
    /// stay 0 when absent.
    /// </summary>
    [XmlRootAttribute(ElementName = "image")]
    public class ForexImage
    {
        [XmlElementAttribute(ElementName = "title")]
        public string Title { get; set; }
        [XmlElementAttribute(ElementName = "url")]
        public string Url { get; set; }
        [XmlElementAttribute(ElementName = "link")]
        public string Link { get; set; }
        [XmlElementAttribute(ElementName = "width")]
        public int Width { get; set; }
        [XmlElementAttribute(ElementName = "height")]
        public int Height { get; set; }
    }

    /// <summary>
    /// Captures one anchor inside a description div: its href, class and style attributes plus its
    /// link text.
    /// </summary>
    [XmlRootAttribute(ElementName = "a")]
    public class A
    {
        [XmlAttributeAttribute(AttributeName = "href")]
        public string Href { get; set; }
        [XmlAttributeAttribute(AttributeName = "class")]
        public string Class { get; set; }
        [XmlAttributeAttribute(AttributeName = "style")]
        public string Style { get; set; }
        [XmlTextAttribute()]
        public string Text { get; set; }
    }

    /// <summary>
    /// Text gathers the loose text of the div around the nested anchor, and A holds the anchor
    /// itself.
    /// </summary>
    [XmlRootAttribute(ElementName = "div")]
    public class Div
    {
        [XmlElementAttribute(ElementName = "a")]
        public A A { get; set; }
        [XmlAttributeAttribute(AttributeName = "style")]
        public string Style { get; set; }
        [XmlTextAttribute()]
        public string Text { get; set; }
    }

    /// <summary>
    /// Only a div child element is mapped, so description content sent as plain or escaped text,
    /// not as real child elements, is not kept here.
    /// </summary>
    [XmlRootAttribute(ElementName = "description")]
    public class Description
    {
        [XmlElementAttribute(ElementName = "div")]
        public Div Div { get; set; }
    }

    /// <summary>
    /// Unlike ForexLiveItem, guid is a plain string here, so the guid text is kept but any
    /// isPermaLink attribute is not.
    /// </summary>
    [XmlRootAttribute(ElementName = "item")]
    public class ForexItem
    {
        [XmlElementAttribute(ElementName = "title")]
        public string Title { get; set; }
        [XmlElementAttribute(ElementName = "link")]
        public string Link { get; set; }
        [XmlElementAttribute(ElementName = "guid")]
        public string Guid { get; set; }
        [XmlElementAttribute(ElementName = "pubDate")]
        public string PubDate { get; set; }
        [XmlElementAttribute(ElementName = "description")]
        public Description Description { get; set; }
    }

    [XmlRootAttribute(ElementName = "link")]
    public class ForexLink
    {
        [XmlAttributeAttribute(AttributeName = "href")]
        public string Href { get; set; }
        [XmlAttributeAttribute(AttributeName = "rel")]
        public string Rel { get; set; }
        [XmlAttributeAttribute(AttributeName = "type")]
        public string Type { get; set; }
    }

    [XmlRootAttribute(ElementName = "channel")]
    public class ForexChannel
    {
        [XmlElementAttribute(ElementName = "title")]
        public string Title { get; set; }
        [XmlElementAttribute(ElementName = "description")]
        public string Description { get; set; }
        [XmlElementAttribute(ElementName = "image")]
        public ForexImage Image { get; set; }
        [XmlElementAttribute(ElementName = "item")]
        public List<ForexItem> Item { get; set; }
        /// <summary>
        /// Gathers every link child of this channel into ForexLink objects, each keeping only its
        /// attributes.
        /// </summary>
        [XmlElementAttribute(ElementName = "link")]
        public List<ForexLink> Link { get; set; }
    }


    /// <summary>
    /// Top-level type for the second feed layout, whose items carry structured description markup
    /// and whose channel adds image size fields.
    /// </summary>
    [XmlRootAttribute(ElementName = "rss")]
    public class ForexNews
    {
        [XmlElementAttribute(ElementName = "channel")]
        public ForexChannel Channel { get; set; }
        [XmlAttributeAttribute(AttributeName = "atom")]
        public string Atom { get; set; }
        [XmlAttributeAttribute(AttributeName = "version")]
        public double Version { get; set; }
        [XmlTextAttribute()]
        public string Text { get; set; }
    }



    /// <summary>
    /// Nested inside a news entry to hold the publication's name and language as plain text.
    /// </summary>
    [XmlRootAttribute(ElementName = "publication")]
    public class Publication
    {
        [XmlElementAttribute(ElementName = "name")]
        public string Name { get; set; }
        [XmlElementAttribute(ElementName = "language")]
        public string Language { get; set; }
    }

    /// <summary>
    /// Every element here sits in the news sitemap namespace, so the feed's elements must carry
    /// that same namespace to be matched.
    /// </summary>
    [Serializable()]
    [XmlRootAttribute(ElementName = "news", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
    public class NewsModel
    {
        [XmlElementAttribute(ElementName = "publication", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
        public Publication Publication { get; set; }
        /// <summary>
        /// Parsed as an XML date-time, so text in any other form makes deserialization throw.
        /// </summary>
        [XmlElementAttribute(ElementName = "publication_date", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
        public DateTime PublicationDate { get; set; }
        [XmlElementAttribute(ElementName = "title", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
        public string Title { get; set; }
        [XmlElementAttribute(ElementName = "keywords", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
        public object Keywords { get; set; }
        [XmlElementAttribute(ElementName = "stock_tickers", Namespace = "http://www.google.com/schemas/sitemap-news/0.9")]
        public object StockTickers { get; set; }
    }

    /// <summary>
    /// Top-level type for a sitemap, whose root element must be urlset in the sitemap namespace to
    /// be recognised.
    /// </summary>
    [Serializable()]
    [XmlRootAttribute("urlset", Namespace = "http://www.sitemaps.org/schemas/sitemap/0.9")]
    public class Urlset
    {
        /// <summary>
        /// Each url element of the set becomes one entry, in document order.
        /// </summary>
        [XmlElementAttribute(ElementName = "url")]
        public List<Url> Url { get; set; }
        [XmlAttributeAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
        [XmlAttributeAttribute(AttributeName = "news")]
        public string News { get; set; }
        [XmlAttributeAttribute(AttributeName = "image")]
        public string Image { get; set; }
        [XmlTextAttribute()]
        public string Text { get; set; }
    }
}
