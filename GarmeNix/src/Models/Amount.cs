using Newtonsoft.Json;

namespace GarmeNix
{
    /// <summary>
    /// The amount of a payment order, in minor units of the currency.
    /// </summary>
    public class Amount
    {
        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
