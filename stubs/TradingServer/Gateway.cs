// Stand-in for the card-payment gateway the broker list names (OnlinePaymentURL): access tokens,
// orders and their status, in the JSON the app's ChargeAccountViewModel reads. The gateway is
// billing, so this stand-in takes no card: an order stays STARTED while its payment page is open
// and then FAILED, unpaid. Only a test's own call to SetPaid (no HTTP request reaches it) makes
// an order CAPTURED, and only a captured order can be booked on the trading side once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace TradingServer
{
    public class Gateway
    {
        class Order
        {
            public string Reference, Outlet, Email, OrderReference, Action, Currency;
            public int Value;
            public DateTime Created;
            public bool Paid, Booked;
        }

        readonly object sync = new object();
        readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly Data data;

        public Gateway(Data data)
        {
            this.data = data;
        }

        /// <summary>An access token for a request that carries an API key; null without one.</summary>
        public string NewToken(string apiKey)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
                return null;
            var token = Guid.NewGuid().ToString("N");
            lock (sync)
                tokens.Add(token);
            return token;
        }

        /// <summary>Whether an Authorization header holds a token this gateway gave.</summary>
        public bool Authorized(string authorization)
        {
            var parts = (authorization ?? "").Split(' ');
            lock (sync)
                return parts.Length == 2 && parts[0] == "Bearer" && tokens.Contains(parts[1]);
        }

        /// <summary>
        /// A new order from its JSON (action, amount{currencyCode, value}, emailAddress,
        /// orderReference); null when the amount is missing or not positive.
        /// </summary>
        public string Create(string outlet, string json)
        {
            try
            {
                var root = JsonDocument.Parse(json).RootElement;
                var amount = root.GetProperty("amount");
                var o = new Order { Reference = Guid.NewGuid().ToString(), Outlet = outlet, Value = amount.GetProperty("value").GetInt32(),
                    Currency = Text(amount, "currencyCode"), Email = Text(root, "emailAddress"), OrderReference = Text(root, "orderReference"),
                    Action = Text(root, "action"), Created = DateTime.UtcNow };
                if (o.Value <= 0)
                    return null;
                lock (sync)
                    orders[o.Reference] = o;
                Console.WriteLine("TradingServer: gateway order " + o.Reference + " of " + o.Value.ToString(CultureInfo.InvariantCulture) + " " + o.Currency + " for " + o.OrderReference);
                return o.Reference;
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException)
            {
                return null;
            }
        }

        static string Text(JsonElement e, string name)
        {
            return e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        }

        /// <summary>
        /// The payment state of an order: CAPTURED once paid, STARTED while its payment window
        /// (PaymentWindowMs) is open, then FAILED; null for an unknown order.
        /// </summary>
        public string StateOf(string reference)
        {
            lock (sync)
            {
                if (reference == null || !orders.TryGetValue(reference, out var o))
                    return null;
                if (o.Paid)
                    return "CAPTURED";
                return (DateTime.UtcNow - o.Created).TotalMilliseconds < data.PaymentWindowMs ? "STARTED" : "FAILED";
            }
        }

        /// <summary>
        /// Waits up to ms for a STARTED order to change, so that a client asking again and again
        /// is answered at a calm pace; returns its state.
        /// </summary>
        public string WaitState(string reference, int ms)
        {
            var state = StateOf(reference);
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            lock (sync)
            {
                while (state == "STARTED" && DateTime.UtcNow < end)
                {
                    System.Threading.Monitor.Wait(sync, end - DateTime.UtcNow);
                    state = StateOf(reference);
                }
            }
            return state;
        }

        /// <summary>
        /// Marks an order paid, as the card holder's payment would. For tests only: no HTTP
        /// request reaches it. False for an unknown order or one whose window has closed.
        /// </summary>
        public bool SetPaid(string reference)
        {
            lock (sync)
            {
                if (StateOf(reference) != "STARTED")
                    return false;
                orders[reference].Paid = true;
                System.Threading.Monitor.PulseAll(sync);
                return true;
            }
        }

        /// <summary>The references of the orders made so far, oldest first (for tests).</summary>
        public List<string> References()
        {
            lock (sync)
                return orders.Values.OrderBy(o => o.Created).Select(o => o.Reference).ToList();
        }

        /// <summary>
        /// Takes a captured order for booking, once: the amount must be what was paid, in the
        /// currency factor of the broker whose outlet took it. False otherwise.
        /// </summary>
        public bool TakeForBooking(string reference, decimal amount)
        {
            lock (sync)
            {
                if (reference == null || !orders.TryGetValue(reference, out var o) || !o.Paid || o.Booked)
                    return false;
                var broker = data.Brokers.FirstOrDefault(b => b.TryGetValue("OnlinePaymentOutletReference", out var r) && r.ToString() == o.Outlet);
                decimal factor = 1;
                if (broker != null && broker.TryGetValue("OnlinePaymentCurrencyFactor", out var f))
                    decimal.TryParse(f.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out factor);
                if ((int)(amount * factor) != o.Value)
                    return false;
                o.Booked = true;
                return true;
            }
        }
    }
}
