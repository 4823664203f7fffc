/*
 * Wraps a response that carries one string under the JSON key d, read with the shared settings.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarmeNix.Responses
{
    public class OneParamResponse
    {
        [JsonProperty("d")]
        public string D { get; set; }

        public static OneParamResponse FromJson(string json) => JsonConvert.DeserializeObject<OneParamResponse>(json, GarmeNix.Responses.Converter.Settings);
    }
}
