/*
 * Holds one news entry as plain settable text fields, with the image path set to "ic_news.png"
 * until a caller assigns another.
 */
using System;
namespace GarmeNix.Views.NewNews
{
    public class MarketNews
    {

        public event EventHandler NewsLoaded;

        public string Title { get; set; }
        public string Link { get; set; }
        public string NewsDate { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; } = "ic_news.png";
    }
}
