/*
 * Holds two string arrays read from the AccountRef and ClientRef JSON keys; if a key is missing,
 * its array stays null.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarmeNix.Responses
{
    public class AccountReflection
    {
        [JsonProperty("AccountRef")]
        public string[] AccountRef { get; set; }

        [JsonProperty("ClientRef")]
        public string[] ClientRef { get; set; }

        public static AccountReflection FromJson(string json) => JsonConvert.DeserializeObject<AccountReflection>(json, GarmeNix.Responses.Converter.Settings);
    }
}
