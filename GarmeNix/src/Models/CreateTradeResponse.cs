/*
 * Plain data classes that Newtonsoft.Json fills from a trade response, where each CnpCapture holds
 * links, an amount, a creation time and a state. JsonProperty attributes map JSON keys with
 * hyphens or colons that cannot be C# property names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GarmeNix.Models
{
    public class Self
    {
        public string href { get; set; }
    }

    public class TenantBrand
    {
        public string href { get; set; }
    }

    public class MerchantBrand
    {
        public string href { get; set; }
    }

    public class Links
    {
        public Self self { get; set; }
        /// <summary>
        /// The JSON key has a hyphen, which a C# identifier cannot contain, so the attribute binds
        /// it to this property.
        /// </summary>
        [JsonProperty("tenant-brand")]
        public TenantBrand TenantBrand { get; set; }

        [JsonProperty("merchant-brand")]
        public MerchantBrand MerchantBrand { get; set; }
        public List<Cury> curies { get; set; }
    }

    /// <summary>
    /// Empty classes take a JSON object without failing, and Newtonsoft ignores its unmatched
    /// members by default.
    /// </summary>
    public class MerchantDefinedData
    {
    }

    public class Amount
    {
        public string currencyCode { get; set; }
        public int value { get; set; }
    }

    public class MerchantAttributes
    {
    }

    public class PaymentMethods
    {
        public List<string> card { get; set; }
    }

    public class FormattedOrderSummary
    {
    }

    public class Embedded2
    {
        /// <summary>
        /// The colon in this key needs an explicit name mapping.
        /// </summary>
        [JsonProperty("cnp:capture")]
        public List<CnpCapture> CnpCapture { get; set; }

        public List<Payment> payment { get; set; }
    }
    public class CnpCapture
    {
        public Links _links { get; set; }
        public Amount amount { get; set; }
        public DateTime createdTime { get; set; }
        public string state { get; set; }
    }
}
