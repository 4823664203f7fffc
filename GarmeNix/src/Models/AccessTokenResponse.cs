using Newtonsoft.Json;

namespace GarmeNix
{
    /// <summary>
    /// The card-payment gateway's answer to an access-token request.
    /// </summary>
    public class AccessTokenResponse
    {
        [JsonProperty("access_token")]
        public string Token { get; set; }
    }
}
