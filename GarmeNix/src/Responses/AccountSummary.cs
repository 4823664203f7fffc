/*
 * Wraps a response whose payload is the string under the JSON key d. It also holds the JSON
 * settings shared by every FromJson in this namespace, along with a matching ToJson extension.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;

namespace GarmeNix.Responses
{
    public class AccountSummary
    {
        [JsonProperty("d")]
        public string SummaryData { get; set; }

        public static AccountSummary FromJson(string json) => JsonConvert.DeserializeObject<AccountSummary>(json, GarmeNix.Responses.Converter.Settings);
    }
    public static class Serialize
    {
        public static string ToJson(this AccountSummary self) => JsonConvert.SerializeObject(self, GarmeNix.Responses.Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Metadata keys such as $type are read as ordinary properties, and date-like strings stay
        /// strings. Any DateTime conversion treats a value without an offset as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
