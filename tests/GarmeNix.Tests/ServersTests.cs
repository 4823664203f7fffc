/*
 * Checks that the broker list XML deserializes into Servers and that the Servers indexer finds a
 * broker by company name whatever its case. Read builds an XmlSerializer for Servers and
 * deserializes the string handed to it. The single test feeds it two entries, then checks the
 * count, the attribute mapping and the lookup of an absent name.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using GarmeNix.Responses;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Choosing a broker rests on the broker list: the servers XML that App reads with XmlSerializer.
    /// </summary>
    public class ServersTests
    {
        private static Servers Read(string xml)
        {
            var serializer = new XmlSerializer(typeof(Servers));
            return (Servers)serializer.Deserialize(new XmlTextReader(new StringReader(xml)));
        }

        [Fact]
        public void BrokerListIsReadFromItsXmlAndFoundByNameIgnoringCase()
        {
            var servers = Read("<servers>"
                + "<server companyName=\"Alpha\" ip=\"127.0.0.1\" port=\"5001\" WLID=\"7\" isNewDelivery=\"false\" OnlinePaymentCurrencyFactor=\"1.5\" />"
                + "<server companyName=\"Beta\" ip=\"127.0.0.1\" port=\"5002\" WLID=\"8\" createdemo=\"true\" />"
                + "</servers>");

            Assert.Equal(2, servers.ServersList.Count);
            // The lower-case key reaches the entry declared as Beta, and port is compared as the
            // string it was written as.
            Assert.Equal("5002", servers["beta"].port);
            Assert.True(servers["BETA"].CreateDemo);
            Assert.Equal(1.5m, servers["alpha"].OnlinePaymentCurrencyFactor);
            // A name with no entry gives null from the indexer rather than throwing.
            Assert.Null(servers["Gamma"]);
        }
    }
}
