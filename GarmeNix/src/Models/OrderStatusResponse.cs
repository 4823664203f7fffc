using System.Collections.Generic;
using GarmeNix.Models;

namespace GarmeNix
{
    /// <summary>
    /// A payment order read back from the gateway; the state of its first payment tells whether
    /// the card was charged.
    /// </summary>
    public class OrderStatusResponse
    {
        public EmbeddedPayments _embedded { get; set; }

        public class EmbeddedPayments
        {
            public List<Payment> Payment { get; set; }
        }
    }
}
