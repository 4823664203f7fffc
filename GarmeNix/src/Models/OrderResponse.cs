using Newtonsoft.Json;

namespace GarmeNix
{
    /// <summary>
    /// The payment order the gateway created: its reference, used to poll its state, and the
    /// address of the page where the card is entered.
    /// </summary>
    public class OrderResponse
    {
        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("_links")]
        public OrderLinks Links { get; set; }

        public class OrderLinks
        {
            [JsonProperty("payment")]
            public Link Payment { get; set; }
        }

        public class Link
        {
            [JsonProperty("href")]
            public string Href { get; set; }
        }
    }
}
