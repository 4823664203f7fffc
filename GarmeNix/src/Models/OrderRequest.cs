using Newtonsoft.Json;

namespace GarmeNix
{
    /// <summary>
    /// A payment order sent to the card-payment gateway.
    /// </summary>
    public class OrderRequest
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("amount")]
        public Amount Amount { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("orderReference")]
        public string OrderReference { get; set; }
    }
}
