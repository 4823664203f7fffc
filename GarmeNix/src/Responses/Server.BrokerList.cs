/*
 * Maps a broker list XML document into a Servers object whose list holds one Server per server
 * element, each filled from that element's attributes. The string indexer returns the first Server
 * whose CompanyName matches ignoring case, or null when none does.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GarmeNix.Responses
{
    [XmlRoot(ElementName = "servers")]
    public class Servers
        {
            /// <summary>
            /// A new Servers starts with an empty list, so the indexer returns null instead of
            /// failing on a null list.
            /// </summary>
            public Servers()
            {
                ServersList = new List<Server>();
            }

            [XmlElement(ElementName = "server")]
            public List<Server> ServersList { get; set; }


            /// <summary>
            /// With OrdinalIgnoreCase, looking up abc finds a server named ABC; a server with a
            /// null CompanyName never matches a non-null name.
            /// </summary>
            public Server this[string name] => ServersList.FirstOrDefault(s => string.Equals(s.CompanyName, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public class Server
        {
            [XmlAttribute(AttributeName = "companyName")]
            public string CompanyName { get; set; }

            /// <summary>
            /// Both logo addresses are built on every read by appending CompanyName and .png to a
            /// fixed path; as get-only properties they are skipped by XmlSerializer but included by
            /// Newtonsoft serialization.
            /// </summary>
            public string CompanyLogo => "https://webtrader.vendor.example/webtrader/CompaniesLogo/" + CompanyName + ".png";
            public string CompanyLogoBackup => "https://www.vendor.example/serials/CompaniesLogo/" + CompanyName + ".png";

            /// <summary>
            /// Excluded from JSON; having no XmlAttribute, HeaderTitle and Index would map to child
            /// elements, not attributes, for XmlSerializer.
            /// </summary>
            [JsonIgnore]
            public string HeaderTitle { get; set; }

            [JsonIgnore]
            public int Index { get; set; }

            [XmlAttribute(AttributeName = "address1")]
            public string Address1 { get; set; }


            [XmlAttribute(AttributeName = "domainHostedUrl")]
            public string DomainHostedUrl { get; set; }

            [XmlAttribute(AttributeName = "site")]
            public string Site { get; set; }

            [XmlAttribute(AttributeName = "email")]
            public string Email { get; set; }

            [XmlAttribute(AttributeName = "phoneNumber")]
            public string PhoneNumber { get; set; }

            [XmlAttribute(AttributeName = "facebook")]
            public string Facebook { get; set; }

            [XmlAttribute(AttributeName = "twitter")]
            public string Twitter { get; set; }

            [XmlAttribute(AttributeName = "linkedin")]
            public string Linkedin { get; set; }

            [XmlAttribute(AttributeName = "youtube")]
            public string Youtube { get; set; }

            /// <summary>
            /// Attribute names match case-sensitively, so createdemo must be lowercase in the XML
            /// while OnlinePayment keeps its capitals; boolean attributes accept true, false, 1 or
            /// 0, and other text makes deserialization fail.
            /// </summary>
            [XmlAttribute(AttributeName = "createdemo")]
            public bool CreateDemo { get; set; }

            [XmlAttribute(AttributeName = "OnlinePayment")]
            public bool OnlinePayment { get; set; }

            [XmlAttribute(AttributeName = "OnlinePaymentURL")]
            public string OnlinePaymentURL { get; set; }

            [XmlAttribute(AttributeName = "OnlinePaymentAction")]
            public string OnlinePaymentAction { get; set; }

            [XmlAttribute(AttributeName = "OnlinePaymentCurrencyCode")]
            public string OnlinePaymentCurrencyCode { get; set; }

            /// <summary>
            /// Parsed as an XML decimal, so the dot is the separator whatever the device culture.
            /// </summary>
            [XmlAttribute(AttributeName = "OnlinePaymentCurrencyFactor")]
            public decimal OnlinePaymentCurrencyFactor { get; set; }

            [XmlAttribute(AttributeName = "OnlinePaymentOutletReference")]
            public string OnlinePaymentOutletReference { get; set; }

            [XmlAttribute(AttributeName = "OnlinePaymentAPIKey")]
            public string OnlinePaymentAPIKey { get; set; }

            [XmlAttribute(AttributeName = "port")]
            public string port { get; set; }

            [XmlAttribute(AttributeName = "WLID")]
            public string WLID { get; set; }

            [XmlAttribute(AttributeName = "ip")]
            public string ip { get; set; }

            [XmlAttribute(AttributeName = "ForceUpgrade")]
            public bool ForceUpgrade { get; set; }

            [XmlAttribute(AttributeName = "CurrentBuild")]
            public int CurrentBuild { get; set; }

            [XmlAttribute(AttributeName = "WhatsNew")]
            public string WhatsNew { get; set; }

            [XmlAttribute(AttributeName = "CreateRealAccountURL")]
            public string CreateRealAccountURL { get; set; }

            [XmlAttribute(AttributeName = "CanCreateRealAccount")]
            public bool CanCreateRealAccount { get; set; }

            /// <summary>
            /// Read by PendingOrder.EnableCloseAll for the selected server.
            /// </summary>
            [XmlAttribute(AttributeName = "DisableCloseAll")]
            public bool DisableCloseAll { get; set; }

            [XmlAttribute(AttributeName = "isNewDelivery")]
            public bool isNewDelivery { get; set; }
        }
}
