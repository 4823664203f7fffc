/*
 * Maps a JSON unit record onto three properties read from the keys ID, Factor and Desc, and
 * FromJson is the static entry point that builds an instance from a string.
 */
using Newtonsoft.Json;

namespace GarmeNix.Responses
{
    public class Unit
        {
            [JsonProperty("ID")]
            public long Id { get; set; }

            [JsonProperty("Factor")]
            public decimal Factor { get; set; }

            [JsonProperty("Desc")]
            public string Desc { get; set; }


            /// <summary>
            /// Deserializes with the shared settings from Converter.
            /// </summary>
            public static Unit FromJson(string json) => JsonConvert.DeserializeObject<Unit>(json, Converter.Settings);
        }
}
