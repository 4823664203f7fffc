// Stand-in for the broker's trading server: its state. It reads the data file and keeps at run time
// the prices (a small random walk with its tick history), positions, pending orders, history and
// each account's booked money, and answers every request from them. Records are built in the
// layouts the app's handlers read (ServerMessages/*.cs); numbers are written culture-invariantly.
// Services.cs holds the rest of it: one-time codes, passwords, requotes, statements, alerts,
// mails, news, fixing orders, delivery, demo accounts and card deposits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using static TradingServer.Data;

namespace TradingServer
{
    /// <summary>
    /// A push for the sessions that show one account: its token key and parameters.
    /// </summary>
    public class Push
    {
        /// <summary>The account whose sessions get it; or, when ClientId is set, that client's sessions; or all with ToAll.</summary>
        public long AccountId;
        public long ClientId;
        public bool ToAll;
        public string Token;
        public List<string> Params;
    }

    /// <summary>
    /// Everything the server knows. Each public method takes the lock, so sessions and the market
    /// loop may call in from their own threads.
    /// </summary>
    public partial class State
    {
        public const string Sep = "R,@";
        const string TimeFormat = "dd/MM/yyyy HH:mm:ss";
        const string BarFormat = "dd/MM/yyyy HH:mm";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Period codes of the chart (1 to 9) and their length in minutes; 9 is a month.</summary>
        static readonly int[] PeriodMinutes = { 0, 1, 5, 15, 30, 60, 240, 1440, 10080, 43200 };

        class Tick
        {
            public DateTime Time;
            public decimal Bid;
        }

        class Quote
        {
            public Symbol S;
            public decimal Bid, Ask, High, Low;
            public DateTime Day;
            public List<Tick> Ticks = new List<Tick>();
        }

        class Position
        {
            public long Ticket, AccountId;
            public int SymbolId, Side;
            public decimal Amount, OpenPrice;
            public DateTime Time;
            public string Note = "";
        }

        class Order
        {
            public long Id, AccountId, PositionTicket;
            public int SymbolId, BuySell;
            public decimal Amount, Price;
            public string Sl = "", Tp = "", Type, Note = "";
            public DateTime Time;
        }

        class Book
        {
            public Account A;
            public decimal Deposit, NetProfit, Commission;
        }

        class HistoryRow
        {
            public long AccountId;
            public DateTime Time;
            public string[] F;
        }

        readonly object sync = new object();
        readonly Random random = new Random();
        readonly Dictionary<int, Quote> quotes = new Dictionary<int, Quote>();
        readonly Dictionary<long, Book> books = new Dictionary<long, Book>();
        readonly List<Position> positions = new List<Position>();
        readonly List<Order> orders = new List<Order>();
        readonly List<HistoryRow> history = new List<HistoryRow>();
        long nextTicket = 70001;
        long nextSid = 500;

        public Data Data { get; }

        public DateTime Now => DateTime.UtcNow.AddHours(Data.ServerGmt);

        public State(string dataFilePath)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFilePath), options);
            var now = Now;
            foreach (var a in Data.Accounts)
            {
                books[a.Id] = new Book { A = a, Deposit = a.Deposit };
                if (a.Deposit != 0)
                    AddHistory(a.Id, now, Row(NewTicket(), now, "DP", "", "", "", "", "", "", Num(a.Deposit), "0", "0", "", "", "", "", "Deposit", "Opening deposit", ""));
            }
            foreach (var s in Data.Symbols)
            {
                var q = new Quote { S = s, Bid = s.Bid, Ask = s.Ask, High = s.Bid, Low = s.Bid, Day = now.Date };
                quotes[s.Id] = q;
                if (!s.Fixed)
                    SeedTicks(q, now);
            }
            SeedMails();
        }

        // ---------------------------------------------------------------- login and lists

        /// <summary>
        /// The user of a login pair, or null. The app sends the username upper-cased.
        /// </summary>
        public User FindUser(string username, string password)
        {
            lock (sync)
                return Data.Users.FirstOrDefault(u => u.Username.ToUpperInvariant() == (username ?? "").ToUpperInvariant() && u.Password == password);
        }

        public long NewSid()
        {
            lock (sync)
                return nextSid++;
        }

        /// <summary>
        /// The login reply (37 parameters, as HandleLoginRequest reads them).
        /// </summary>
        public List<string> LoginRow(User user, long sid)
        {
            lock (sync)
            {
                var p = Enumerable.Repeat("", 37).ToList();
                p[0] = user.ClientId.ToString(Inv);
                p[1] = sid.ToString(Inv);
                p[3] = "0,0," + Data.RequoteTimer.ToString(Inv) + "," + Data.ValidLotsLocation.ToString(Inv);
                p[14] = Data.ClientGmt.ToString(Inv);
                p[15] = Data.ServerGmt.ToString(Inv);
                p[16] = Flag(user.ReadOnly);
                p[18] = Flag(Data.NewsEnabled);
                p[20] = Now.ToString(TimeFormat, Inv);
                p[27] = "3";
                p[30] = Flag(user.TermsAccepted);
                p[36] = Flag(user.Otp);
                return p;
            }
        }

        public void AcceptTerms(long clientId)
        {
            lock (sync)
                foreach (var u in Data.Users.Where(u => u.ClientId == clientId))
                    u.TermsAccepted = true;
        }

        /// <summary>
        /// The accounts of a client and of the clients under it.
        /// </summary>
        public List<string> Accounts(long clientId)
        {
            lock (sync)
            {
                var ids = new HashSet<long> { clientId };
                for (int added = 1; added > 0;)
                {
                    added = 0;
                    foreach (var c in Data.Clients.Where(c => ids.Contains(c.ParentId) && !ids.Contains(c.Id)).ToList())
                    {
                        ids.Add(c.Id);
                        added++;
                    }
                }
                return Data.Accounts.Where(a => ids.Contains(a.ClientId)).Select(AccountRecord).ToList();
            }
        }

        string AccountRecord(Account a)
        {
            var c = Data.Clients.FirstOrDefault(x => x.Id == a.ClientId) ?? new Client { Id = a.ClientId };
            var user = Data.Users.FirstOrDefault(u => u.ClientId == c.Id);
            var f = Enumerable.Repeat("", 23).ToArray();
            f[0] = a.Id.ToString(Inv);
            f[1] = c.Id.ToString(Inv);
            f[2] = c.ParentId.ToString(Inv);
            f[3] = c.FirstName;
            f[4] = c.SecondName;
            f[5] = c.ThirdName;
            f[6] = c.LastName;
            f[7] = "0";
            f[8] = Flag(a.Locked);
            f[9] = a.Type.ToString(Inv);
            f[10] = c.Type.ToString(Inv);
            f[14] = Flag(a.IsDemo);
            f[15] = user?.Username ?? "";
            f[17] = Flag(a.ReadOnly || c.ReadOnly);
            f[22] = c.Email;
            return string.Join(Sep, f);
        }

        /// <summary>
        /// Every symbol with its 52 fields, at its current price.
        /// </summary>
        public List<string> Symbols()
        {
            lock (sync)
                return quotes.Values.OrderBy(q => q.S.Id).Select(SymbolRecord).ToList();
        }

        string SymbolRecord(Quote q)
        {
            var s = q.S;
            var f = Enumerable.Repeat("", 52).ToArray();
            f[0] = s.Id.ToString(Inv);
            f[1] = s.Name;
            f[2] = s.Type.ToString(Inv);
            f[3] = s.PipLocation.ToString(Inv);
            f[4] = s.RefSymbol.ToString(Inv);
            f[5] = "1";
            f[6] = Price(s, q.Ask);
            f[7] = Price(s, q.Bid);
            f[8] = (q.Ticks.Count > 0 ? q.Ticks[q.Ticks.Count - 1].Time : Now).ToString(TimeFormat, Inv);
            f[9] = Price(s, q.High);
            f[10] = Price(s, q.Low);
            f[11] = Num(s.Factor);
            f[12] = "1";
            f[13] = "1";
            f[14] = s.TickPip.ToString(Inv);
            f[17] = "0";
            f[18] = "0";
            f[20] = s.UnitId.ToString(Inv);
            f[21] = s.Parent.ToString(Inv);
            f[22] = Flag(s.Requotable);
            f[25] = s.Description;
            f[26] = "1";
            f[27] = "1";
            f[28] = Flag(s.JustClose);
            f[29] = s.TradingType.ToString(Inv);
            f[32] = Price(s, q.Bid);
            f[34] = Flag(s.IsDelivery);
            f[38] = "False";
            f[39] = "0";
            s.Breaks.CopyTo(f, 40);
            f[46] = s.WeeklyOpen;
            f[47] = s.WeeklyClose;
            f[48] = s.OpenDay;
            f[49] = s.CloseDay;
            f[50] = string.Join(",", Bars(q, 4, DateTime.MinValue, DateTime.MaxValue).TakeLast(20).Select(b => Price(s, b.C)));
            f[51] = Flag(s.Closed);
            return string.Join(Sep, f);
        }

        /// <summary>
        /// The complement row of an account: its settings and each symbol's terms, 15 per symbol.
        /// </summary>
        public List<string> Complement(long clientId, long accountId)
        {
            lock (sync)
            {
                books.TryGetValue(accountId, out var b);
                var terms = new List<string>();
                foreach (var s in quotes.Values.OrderBy(q => q.S.Id).Select(q => q.S))
                {
                    terms.AddRange(new[] { s.Id.ToString(Inv), "", "0", Num(s.LimitOffset), Num(s.StopOffset), Num(s.Commission), Num(s.MaxAmount), Num(s.MinAmount),
                        "0", "", "", Num(s.InitialMargin), "1", "", "1" });
                }
                return new List<string> { clientId.ToString(Inv), accountId.ToString(Inv), "", "0", "", "", "0", string.Join(",", terms),
                    Flag(b?.A.Hedging ?? false), Flag(b?.A.MarginAccount ?? true), (b?.A.CommissionType ?? 1).ToString(Inv) };
            }
        }

        public List<string> Units()
        {
            lock (sync)
                return Data.Units.Select(u => string.Join(Sep, u.Id.ToString(Inv), u.Desc, Num(u.Factor))).ToList();
        }

        public List<string> Departments()
        {
            lock (sync)
                return Data.Departments.Select(d => string.Join(Sep, d.Id.ToString(Inv), d.Name, Flag(d.IsBranch))).ToList();
        }

        public List<string> NewsHeadlines()
        {
            lock (sync)
                return Data.News.OrderByDescending(n => n.Time).Select(n => string.Join(Sep, n.Id.ToString(Inv), n.Time.Replace('-', '/'), n.Title)).ToList();
        }

        public List<string> NewsBody(string id)
        {
            lock (sync)
            {
                var n = Data.News.FirstOrDefault(x => x.Id.ToString(Inv) == id);
                return new List<string> { id, n?.Body ?? "" };
            }
        }

        /// <summary>
        /// GET_SUMMARIES: exactly 9 parameters, the account id last.
        /// </summary>
        public List<string> Summary(long clientId, long accountId)
        {
            lock (sync)
            {
                var s = SummaryValues(accountId);
                s.Insert(0, clientId.ToString(Inv));
                s.Add(accountId.ToString(Inv));
                return s;
            }
        }

        /// <summary>Commission, interest, required margin, net profit, deposit, credit, previous margin.</summary>
        List<string> SummaryValues(long accountId)
        {
            if (!books.TryGetValue(accountId, out var b))
                return new List<string> { "0", "0", "0", "0", "0", "0", "0" };
            return new List<string> { Money(b.Commission), "0.00", Money(ReqMargin(accountId)), Money(b.NetProfit), Money(b.Deposit), "0", "0" };
        }

        Push SummaryPush(long accountId)
        {
            var p = SummaryValues(accountId);
            p.Insert(0, ClientOf(accountId).ToString(Inv));
            p.Insert(1, accountId.ToString(Inv));
            p.Add("");
            return new Push { AccountId = accountId, Token = Tokens.SummariesChanged, Params = p };
        }

        public List<string> OpenPositions(long accountId)
        {
            lock (sync)
                return positions.Where(p => p.AccountId == accountId).Select(PositionRecord).ToList();
        }

        public List<string> PendingOrders(long accountId)
        {
            lock (sync)
                return orders.Where(o => o.AccountId == accountId).Select(OrderRecord).ToList();
        }

        string PositionRecord(Position p)
        {
            var s = quotes[p.SymbolId].S;
            return string.Join(Sep, "", p.AccountId.ToString(Inv), p.Ticket.ToString(Inv), p.Time.ToString(TimeFormat, Inv), p.Side == 1 ? "Buy" : "Sell",
                Num(p.Amount), p.SymbolId.ToString(Inv), Price(s, p.OpenPrice), "", "", "", "0", "", "0", "", p.Note, "0");
        }

        string OrderRecord(Order o)
        {
            var s = quotes[o.SymbolId].S;
            return string.Join(Sep, o.Id.ToString(Inv), o.Time.ToString(TimeFormat, Inv), o.BuySell.ToString(Inv), Num(o.Amount), o.SymbolId.ToString(Inv),
                o.Type == "ST" ? "" : Price(s, o.Price), o.Type, o.Type == "ST" ? o.PositionTicket.ToString(Inv) : "", o.Sl, o.Tp, "", o.Note);
        }

        // ---------------------------------------------------------------- trading

        /// <summary>
        /// NEW_ORDER: fills at once at the current price (buy at the ask, sell at the bid), or
        /// refuses: -1 no such account, -219 read-only or locked account, -32 unknown symbol,
        /// -5 trading closed, -33 amount out of range, -2 not enough free margin. On an account
        /// without hedging it first closes opposite positions of the symbol, oldest first. A
        /// requotable symbol does not fill: the order waits for the client to take the current
        /// price (see Requote), and the reply says it is pending.
        /// </summary>
        public List<string> NewOrder(long accountId, int symbolId, int side, decimal lots, string note, List<Push> pushes, decimal asked = 0)
        {
            lock (sync)
            {
                long code = OrderRefusal(accountId, symbolId, side, lots);
                if (code != 0)
                    return new List<string> { code.ToString(Inv), "0" };
                var price = side == 1 ? quotes[symbolId].Ask : quotes[symbolId].Bid;
                if (quotes[symbolId].S.Requotable)
                    return Requote(accountId, symbolId, side, lots, asked, note, pushes);
                var ticket = Fill(accountId, symbolId, side, lots, price, note, pushes);
                return new List<string> { ticket.ToString(Inv), "1", Now.ToString(TimeFormat, Inv), Num(lots), side.ToString(Inv), "", symbolId.ToString(Inv) };
            }
        }

        /// <summary>The refusal code of a market order, 0 when it may fill (-32 on a fixing symbol, see NewFixedOrder).</summary>
        long OrderRefusal(long accountId, int symbolId, int side, decimal lots)
        {
            long code = Refusal(accountId, symbolId, lots, true);
            if (code == 0 && quotes[symbolId].S.TradingType == 2)
                code = -32;
            var opposite = code == 0 ? Opposite(accountId, symbolId, side) : new List<Position>();
            var netted = Math.Min(lots, opposite.Sum(x => x.Amount));
            if (code == 0 && lots > netted && !HasMoney(accountId, symbolId, lots - netted, netted))
                code = -2;
            return code;
        }

        /// <summary>On an account without hedging, the opposite positions of the symbol, oldest first.</summary>
        List<Position> Opposite(long accountId, int symbolId, int side)
        {
            return !books[accountId].A.Hedging
                ? positions.Where(x => x.AccountId == accountId && x.SymbolId == symbolId && x.Side == -side).ToList() : new List<Position>();
        }

        /// <summary>
        /// Fills a market order at price: nets opposite positions first (no hedging), opens the
        /// rest. Returns the last ticket made.
        /// </summary>
        long Fill(long accountId, int symbolId, int side, decimal lots, decimal price, string note, List<Push> pushes)
        {
            var opposite = Opposite(accountId, symbolId, side);
            var netted = Math.Min(lots, opposite.Sum(x => x.Amount));
            long ticket = 0;
            var left = netted;
            foreach (var x in opposite.TakeWhile(x => left > 0))
            {
                var amount = Math.Min(x.Amount, left);
                ticket = ClosePart(x, amount, price, "Closed by the hedging rule", pushes, true);
                left -= amount;
            }
            if (lots > netted)
                ticket = Open(accountId, symbolId, side, lots - netted, price, note, pushes).Ticket;
            pushes.Add(SummaryPush(accountId));
            return ticket;
        }

        /// <summary>
        /// NEW_LIMIT_ORDER: rests until the price crosses. BuySell 1 buy limit, 2 buy stop, -1 sell
        /// limit, -2 sell stop. Refuses -5 closed, -1 amount out of range or bad account, -50 a
        /// price on the wrong side of the market.
        /// </summary>
        public List<string> NewLimit(long accountId, int symbolId, int buySell, decimal lots, decimal price, string sl, string tp, string note, List<Push> pushes)
        {
            lock (sync)
            {
                long code = Refusal(accountId, symbolId, lots, true);
                if (code == -5 || code == -219)
                    return new List<string> { code.ToString(Inv) };
                if (code != 0 || !(buySell == 1 || buySell == 2 || buySell == -1 || buySell == -2))
                    return new List<string> { "-1" };
                if (!PriceSideOk(quotes[symbolId], buySell, price))
                    return new List<string> { "-50" };
                var o = new Order { Id = NewTicket(), AccountId = accountId, SymbolId = symbolId, BuySell = buySell, Amount = lots, Price = price,
                    Sl = Clean(sl), Tp = Clean(tp), Type = "LO", Note = note ?? "", Time = Now };
                orders.Add(o);
                pushes.Add(OrderPush(Tokens.NewPendingOrder, o));
                return new List<string> { o.Id.ToString(Inv) };
            }
        }

        /// <summary>
        /// UPDATE_LIMIT_ORDER: new price, amount, SL and TP. -2 when the order is gone.
        /// </summary>
        public List<string> UpdateLimit(long accountId, long orderId, decimal price, decimal lots, string sl, string tp, List<Push> pushes)
        {
            lock (sync)
            {
                var o = orders.FirstOrDefault(x => x.Id == orderId && x.AccountId == accountId && x.Type == "LO");
                if (o == null)
                    return new List<string> { "-2", "Order not found" };
                long code = Refusal(accountId, o.SymbolId, lots, true);
                if (code == -5 || code == -219)
                    return new List<string> { code.ToString(Inv), "Refused" };
                if (code != 0)
                    return new List<string> { "-1", "Invalid amount" };
                if (!PriceSideOk(quotes[o.SymbolId], o.BuySell, price))
                    return new List<string> { "-50", "Market condition violated" };
                o.Price = price;
                o.Amount = lots;
                o.Sl = Clean(sl);
                o.Tp = Clean(tp);
                pushes.Add(OrderPush(Tokens.NewPendingOrder, o));
                return new List<string> { o.Id.ToString(Inv), "Order updated" };
            }
        }

        /// <summary>
        /// DELETE_LIMIT_ORDER and DELETE_SL_TP_ORDER: a result per ticket (the ticket, or the
        /// code for "already done": -1 for entry orders, -4 for SL/TP orders).
        /// </summary>
        public List<string> DeleteOrders(long accountId, string tickets, string type, List<Push> pushes)
        {
            lock (sync)
            {
                var results = new List<string>();
                foreach (var t in tickets.Split(','))
                {
                    var o = orders.FirstOrDefault(x => x.Id.ToString(Inv) == t.Trim() && x.AccountId == accountId && x.Type == type);
                    if (o == null)
                    {
                        results.Add(type == "LO" ? "-1" : "-4");
                        continue;
                    }
                    RemoveOrder(o, "-3", pushes);
                    results.Add(o.Id.ToString(Inv));
                }
                return new List<string> { string.Join(",", results), tickets };
            }
        }

        /// <summary>
        /// NEW_SL_TP: a stop-loss / take-profit order on lots of a position. Refuses -3 position
        /// gone, -1 all its lots already managed, -2 bad amount, -5 closed, -50 a level on the
        /// wrong side of the market.
        /// </summary>
        public List<string> NewSlTp(long accountId, long positionTicket, decimal lots, string sl, string tp, List<Push> pushes)
        {
            lock (sync)
            {
                var p = positions.FirstOrDefault(x => x.Ticket == positionTicket && x.AccountId == accountId);
                if (p == null)
                    return new List<string> { "-3" };
                var code = Refusal(accountId, p.SymbolId, lots, false);
                if (code == -5 || code == -219)
                    return new List<string> { code.ToString(Inv) };
                var managed = orders.Where(o => o.Type == "ST" && o.PositionTicket == p.Ticket).Sum(o => o.Amount);
                if (managed >= p.Amount)
                    return new List<string> { "-1" };
                if (lots <= 0 || lots + managed > p.Amount || (Clean(sl) == "" && Clean(tp) == ""))
                    return new List<string> { "-2" };
                if (!LevelsOk(p, Clean(sl), Clean(tp)))
                    return new List<string> { "-50" };
                var o = new Order { Id = NewTicket(), AccountId = accountId, SymbolId = p.SymbolId, BuySell = -p.Side, Amount = lots,
                    PositionTicket = p.Ticket, Sl = Clean(sl), Tp = Clean(tp), Type = "ST", Time = Now };
                orders.Add(o);
                pushes.Add(OrderPush(Tokens.NewPendingOrder, o));
                return new List<string> { o.Id.ToString(Inv) };
            }
        }

        /// <summary>
        /// UPDATE_SL_TP_ORDER: the codes of ZenvoVanResultVal (-3 not found, -2 bad amount, -5
        /// closed, -50 wrong side), else the order id; the second parameter is the session id.
        /// </summary>
        public List<string> UpdateSlTp(long accountId, long orderId, decimal lots, string sl, string tp, string sid, List<Push> pushes)
        {
            lock (sync)
            {
                var o = orders.FirstOrDefault(x => x.Id == orderId && x.AccountId == accountId && x.Type == "ST");
                var p = o == null ? null : positions.FirstOrDefault(x => x.Ticket == o.PositionTicket);
                if (p == null)
                    return new List<string> { "-3", sid };
                var code = Refusal(accountId, p.SymbolId, lots, false);
                if (code == -5 || code == -219)
                    return new List<string> { code.ToString(Inv), sid };
                var managed = orders.Where(x => x.Type == "ST" && x.PositionTicket == p.Ticket && x != o).Sum(x => x.Amount);
                if (code != 0 || lots <= 0 || lots + managed > p.Amount || (Clean(sl) == "" && Clean(tp) == ""))
                    return new List<string> { "-2", sid };
                if (!LevelsOk(p, Clean(sl), Clean(tp)))
                    return new List<string> { "-50", sid };
                o.Amount = lots;
                o.Sl = Clean(sl);
                o.Tp = Clean(tp);
                pushes.Add(OrderPush(Tokens.NewPendingOrder, o));
                return new List<string> { o.Id.ToString(Inv), sid };
            }
        }

        /// <summary>
        /// CLOSE_POS_ORDER, one position or several (parallel CSV lists). Per ticket the close
        /// ticket, or -10 position gone, -5 closed, 0 bad amount, -219 read-only account.
        /// Reply: results, reasons, times, close prices, "", the tickets as sent, amounts, sides,
        /// close prices, symbols.
        /// </summary>
        public List<string> Close(long accountId, string tickets, string amounts, List<Push> pushes)
        {
            lock (sync)
            {
                var t = tickets.Split(',');
                var a = amounts.Split(',');
                var r = Enumerable.Range(0, 10).Select(_ => new List<string>()).ToArray();
                for (int i = 0; i < t.Length; i++)
                {
                    var p = positions.FirstOrDefault(x => x.Ticket.ToString(Inv) == t[i].Trim() && x.AccountId == accountId);
                    var amount = i < a.Length ? Dec(a[i]) : 0;
                    long result;
                    decimal price = 0;
                    if (p == null)
                        result = -10;
                    else
                    {
                        result = Refusal(accountId, p.SymbolId, amount, false);
                        if (result == -33 || amount > p.Amount)
                            result = 0;
                        if (result == 0 && amount > 0 && amount <= p.Amount)
                        {
                            var q = quotes[p.SymbolId];
                            price = p.Side == 1 ? q.Bid : q.Ask;
                            result = ClosePart(p, amount, price, "Closed from the app", pushes);
                        }
                    }
                    r[0].Add(result.ToString(Inv));
                    r[1].Add("1");
                    r[2].Add(Now.ToString(TimeFormat, Inv));
                    r[3].Add(p == null ? "" : Price(quotes[p.SymbolId].S, price));
                    r[4].Add("");
                    r[5].Add(t[i]);
                    r[6].Add(i < a.Length ? a[i] : "");
                    r[7].Add(p == null ? "" : p.Side.ToString(Inv));
                    r[8].Add(r[3][i]);
                    r[9].Add(p == null ? "" : p.SymbolId.ToString(Inv));
                }
                pushes.Add(SummaryPush(accountId));
                var reply = r.Select(x => string.Join(",", x)).ToList();
                reply[5] = tickets;
                return reply;
            }
        }

        /// <summary>
        /// CLOSE_HEDGE: closes lots of two opposite positions of one symbol against each other, both
        /// at the second one's open price. -10 not a hedge, 0 bad amount, -5 closed.
        /// </summary>
        public List<string> CloseHedge(long accountId, long ticket1, long ticket2, decimal lots, List<Push> pushes)
        {
            lock (sync)
            {
                var p1 = positions.FirstOrDefault(x => x.Ticket == ticket1 && x.AccountId == accountId);
                var p2 = positions.FirstOrDefault(x => x.Ticket == ticket2 && x.AccountId == accountId);
                long result;
                if (p1 == null || p2 == null || p1.SymbolId != p2.SymbolId || p1.Side == p2.Side)
                    result = -10;
                else if (lots <= 0 || lots > p1.Amount || lots > p2.Amount)
                    result = 0;
                else if ((result = Refusal(accountId, p1.SymbolId, lots, false)) == 0 || result == -33)
                {
                    var price = p2.OpenPrice;
                    result = ClosePart(p1, lots, price, "Closed by hedge #" + ticket2.ToString(Inv), pushes);
                    ClosePart(p2, lots, price, "Closed by hedge #" + ticket1.ToString(Inv), pushes);
                    pushes.Add(SummaryPush(accountId));
                }
                return new List<string> { result.ToString(Inv), ticket1.ToString(Inv), ticket2.ToString(Inv) };
            }
        }

        long Refusal(long accountId, int symbolId, decimal lots, bool opening)
        {
            if (!books.TryGetValue(accountId, out var b))
                return -1;
            var client = Data.Clients.FirstOrDefault(c => c.Id == b.A.ClientId);
            if (b.A.ReadOnly || b.A.Locked || (client?.ReadOnly ?? false))
                return -219;
            if (!quotes.TryGetValue(symbolId, out var q) || q.S.Fixed)
                return -32;
            if (q.S.Closed || (opening && q.S.JustClose))
                return -5;
            if (lots <= 0 || lots > q.S.MaxAmount || (opening && lots < q.S.MinAmount))
                return -33;
            return 0;
        }

        /// <summary>
        /// Whether the free margin (balance, floating profit, less the margin in use, plus the
        /// margin of freed lots about to be closed) covers the margin and commission of lots.
        /// </summary>
        bool HasMoney(long accountId, int symbolId, decimal lots, decimal freed = 0)
        {
            var b = books[accountId];
            var balance = b.Deposit + b.NetProfit + b.Commission;
            var floating = positions.Where(p => p.AccountId == accountId).Sum(p => Profit(p, p.Amount, ClosePrice(p)));
            var s = quotes[symbolId].S;
            return balance + floating - ReqMargin(accountId) + freed * s.InitialMargin >= lots * (s.InitialMargin + s.Commission);
        }

        static bool PriceSideOk(Quote q, int buySell, decimal price)
        {
            switch (buySell)
            {
                case 1: return price > 0 && price < q.Ask;
                case 2: return price > q.Ask;
                case -1: return price > q.Bid;
                default: return price > 0 && price < q.Bid;
            }
        }

        bool LevelsOk(Position p, string sl, string tp)
        {
            var now = ClosePrice(p);
            if (sl != "" && (p.Side == 1 ? Dec(sl) >= now : Dec(sl) <= now))
                return false;
            if (tp != "" && (p.Side == 1 ? Dec(tp) <= now : Dec(tp) >= now))
                return false;
            return true;
        }

        Position Open(long accountId, int symbolId, int side, decimal lots, decimal price, string note, List<Push> pushes)
        {
            var s = quotes[symbolId].S;
            var p = new Position { Ticket = NewTicket(), AccountId = accountId, SymbolId = symbolId, Side = side, Amount = lots, OpenPrice = price, Time = Now, Note = note ?? "" };
            positions.Add(p);
            var b = books[accountId];
            b.Commission -= lots * s.Commission;
            AddHistory(accountId, p.Time, Row(p.Ticket, p.Time, "N", symbolId.ToString(Inv), Num(lots), side.ToString(Inv), p.Time.ToString(TimeFormat, Inv),
                Price(s, price), "", "", Num(lots * s.Commission), "0", "", "", "", s.Name, "Mobile", p.Note, "", "", p.Ticket.ToString(Inv)));
            // The trailing parameter without a record tells the app not to fetch every list again.
            pushes.Add(new Push { AccountId = accountId, Token = Tokens.NewOpenPosition, Params = new List<string> { PositionRecord(p), "1" } });
            return p;
        }

        /// <summary>
        /// Closes amount of a position at price: books the profit, writes the close row to the
        /// history and pushes CLOSE_OPEN_POSITION. A full close also cancels its SL/TP orders,
        /// a partial one trims them to what is left. byHedgingRule marks a close made by an
        /// opposite order on an account without hedging. Returns the close ticket.
        /// </summary>
        long ClosePart(Position p, decimal amount, decimal price, string note, List<Push> pushes, bool byHedgingRule = false)
        {
            var s = quotes[p.SymbolId].S;
            var openRecord = PositionRecord(p);
            var profit = Profit(p, amount, price);
            books[p.AccountId].NetProfit += profit;
            var now = Now;
            var ticket = NewTicket();
            var row = Row(ticket, now, "L", p.SymbolId.ToString(Inv), Num(amount), p.Side.ToString(Inv), p.Time.ToString(TimeFormat, Inv), Price(s, p.OpenPrice),
                Price(s, price), "", "0", "0", "", p.Ticket.ToString(Inv), Money(profit), s.Name, "Mobile", note, "", "", p.Ticket.ToString(Inv));
            AddHistory(p.AccountId, now, row);
            p.Amount -= amount;
            if (p.Amount <= 0)
                positions.Remove(p);
            pushes.Add(new Push { AccountId = p.AccountId, Token = Tokens.CloseOpenPosition,
                Params = new List<string> { ClientOf(p.AccountId).ToString(Inv), p.AccountId.ToString(Inv), "", p.Ticket.ToString(Inv), openRecord, "", string.Join(Sep, row), "", Flag(byHedgingRule) } });
            foreach (var o in orders.Where(o => o.Type == "ST" && o.PositionTicket == p.Ticket).ToList())
            {
                if (p.Amount <= 0)
                    RemoveOrder(o, "-3", pushes);
                else if (o.Amount > p.Amount)
                {
                    o.Amount = p.Amount;
                    pushes.Add(OrderPush(Tokens.NewPendingOrder, o));
                }
            }
            return ticket;
        }

        /// <summary>
        /// Takes an order off the book with a history row of the given status (5 done, -3
        /// cancelled) and pushes DELETE_PENDING_ORDER and NEW_ACCOUNT_HISTORY.
        /// </summary>
        void RemoveOrder(Order o, string status, List<Push> pushes, long openTicket = 0)
        {
            orders.Remove(o);
            var s = quotes[o.SymbolId].S;
            var now = Now;
            string type = o.Type == "ST" ? "SL/TP" : o.BuySell == 1 ? "BL" : o.BuySell == 2 ? "BS" : o.BuySell == -1 ? "SL" : "SS";
            var level = o.Type == "ST" ? (o.Sl != "" ? o.Sl : o.Tp) : Price(s, o.Price);
            var row = Row(o.Id, now, type, o.SymbolId.ToString(Inv), Num(o.Amount), (o.BuySell > 0 ? 1 : -1).ToString(Inv), o.Time.ToString(TimeFormat, Inv),
                level, o.Type == "ST" ? o.Tp : "", "", "0", "0", "", openTicket == 0 ? (o.Type == "ST" ? o.PositionTicket.ToString(Inv) : "") : openTicket.ToString(Inv),
                status, s.Name, "Mobile", o.Note, "");
            AddHistory(o.AccountId, now, row);
            var cid = ClientOf(o.AccountId).ToString(Inv);
            pushes.Add(new Push { AccountId = o.AccountId, Token = Tokens.DeletePendingOrder, Params = new List<string> { cid, o.AccountId.ToString(Inv), o.Id.ToString(Inv) } });
            pushes.Add(new Push { AccountId = o.AccountId, Token = Tokens.NewAccountHistory, Params = new List<string> { cid, o.AccountId.ToString(Inv), string.Join(Sep, row) } });
        }

        Push OrderPush(string token, Order o)
        {
            return new Push { AccountId = o.AccountId, Token = token, Params = new List<string> { ClientOf(o.AccountId).ToString(Inv), o.AccountId.ToString(Inv), OrderRecord(o) } };
        }

        // ---------------------------------------------------------------- history and charts

        /// <summary>
        /// GET_ACCOUNT_HISTORY: the rows of the last lastDays days, or (lastDays -1) between from
        /// and to ("dd/MM/yyyy HH:mm:ss"; empty means unbounded).
        /// </summary>
        public List<string> History(long accountId, string lastDays, string from, string to)
        {
            lock (sync)
            {
                DateTime start = DateTime.MinValue, end = DateTime.MaxValue;
                if (int.TryParse(lastDays, out var days) && days > 0)
                    start = Now.Date.AddDays(1 - days);
                else
                {
                    start = ParseTime(from) ?? DateTime.MinValue;
                    end = ParseTime(to) ?? DateTime.MaxValue;
                }
                return history.Where(h => h.AccountId == accountId && h.Time >= start && h.Time <= end).Select(h => string.Join(Sep, h.F)).ToList();
            }
        }

        /// <summary>
        /// GET_CHART_DATA: "symbol-period", two unused parameters, then the bars of the range,
        /// newest first ("dd/MM/yyyy HH:mm,o,h,l,c,v" from the bid ticks).
        /// </summary>
        public List<string> Chart(int symbolId, int period, string from, string to)
        {
            lock (sync)
            {
                var p = new List<string> { symbolId.ToString(Inv) + "-" + period.ToString(Inv), "", "" };
                if (quotes.TryGetValue(symbolId, out var q) && period >= 1 && period <= 9)
                {
                    var bars = Bars(q, period, ParseTime(from) ?? DateTime.MinValue, ParseTime(to)?.AddMinutes(PeriodMinutes[period]) ?? DateTime.MaxValue);
                    p.AddRange(bars.TakeLast(1000).Reverse().Select(b => BarText(q.S, b)));
                }
                return p;
            }
        }

        /// <summary>
        /// GET_SYMBOL_HALF_TICK: the bar that is still forming, or "NO".
        /// </summary>
        public List<string> HalfTick(int symbolId, int period)
        {
            lock (sync)
            {
                var key = symbolId.ToString(Inv) + "-" + period.ToString(Inv);
                var bar = quotes.TryGetValue(symbolId, out var q) && period >= 1 && period <= 9 ? CurrentBar(q, period) : null;
                return new List<string> { key, bar == null ? "NO" : BarText(q.S, bar) };
            }
        }

        /// <summary>
        /// NEW_SERVER_TICK once the bar of a symbol and period that began at shown has closed, or
        /// null while it is still forming (the app moves its live bar with the prices); shown
        /// becomes the start of the bar forming now.
        /// </summary>
        public List<string> Candle(int symbolId, int period, ref DateTime shown)
        {
            lock (sync)
            {
                if (!quotes.TryGetValue(symbolId, out var q) || period < 1 || period > 9)
                    return null;
                var b = CurrentBar(q, period);
                if (b == null || b.Start == shown)
                    return null;
                var closed = shown == default ? null : Bars(q, period, shown, b.Start.AddTicks(-1)).LastOrDefault();
                shown = b.Start;
                return closed == null ? null : CandleParams(q, period, closed, b);
            }
        }

        /// <summary>
        /// The closed bar (time, OHLC, volume), then the new bar: its start, first price and volume.
        /// </summary>
        List<string> CandleParams(Quote q, int period, Bar b, Bar next)
        {
            return new List<string> { q.S.Id.ToString(Inv), period.ToString(Inv), b.Start.ToString(BarFormat, Inv), Price(q.S, b.O), Price(q.S, b.H), Price(q.S, b.L), Price(q.S, b.C),
                b.V.ToString(Inv), next.Start.ToString(BarFormat, Inv), Price(q.S, next.O), next.V.ToString(Inv) };
        }

        class Bar
        {
            public DateTime Start;
            public decimal O, H, L, C;
            public int V;
        }

        static DateTime BarStart(DateTime t, int period)
        {
            if (period == 9)
                return new DateTime(t.Year, t.Month, 1);
            if (period == 8)
                return t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7));
            var m = PeriodMinutes[period];
            return new DateTime(t.Ticks - t.Ticks % TimeSpan.FromMinutes(m).Ticks);
        }

        static List<Bar> Bars(Quote q, int period, DateTime from, DateTime to)
        {
            var bars = new List<Bar>();
            Bar bar = null;
            foreach (var t in q.Ticks)
            {
                if (t.Time < from || t.Time > to)
                    continue;
                var start = BarStart(t.Time, period);
                if (bar == null || bar.Start != start)
                {
                    bar = new Bar { Start = start, O = t.Bid, H = t.Bid, L = t.Bid, C = t.Bid };
                    bars.Add(bar);
                }
                bar.H = Math.Max(bar.H, t.Bid);
                bar.L = Math.Min(bar.L, t.Bid);
                bar.C = t.Bid;
                bar.V++;
            }
            return bars;
        }

        static Bar CurrentBar(Quote q, int period)
        {
            if (q.Ticks.Count == 0)
                return null;
            var start = BarStart(q.Ticks[q.Ticks.Count - 1].Time, period);
            int first = q.Ticks.Count - 1;
            while (first > 0 && q.Ticks[first - 1].Time >= start)
                first--;
            var bar = new Bar { Start = start, O = q.Ticks[first].Bid, H = q.Ticks[first].Bid, L = q.Ticks[first].Bid };
            for (int i = first; i < q.Ticks.Count; i++)
            {
                bar.H = Math.Max(bar.H, q.Ticks[i].Bid);
                bar.L = Math.Min(bar.L, q.Ticks[i].Bid);
                bar.C = q.Ticks[i].Bid;
                bar.V++;
            }
            return bar;
        }

        static string BarText(Symbol s, Bar b)
        {
            return string.Join(",", b.Start.ToString(BarFormat, Inv), Price(s, b.O), Price(s, b.H), Price(s, b.L), Price(s, b.C), b.V.ToString(Inv));
        }

        // ---------------------------------------------------------------- market

        /// <summary>
        /// What one market step changed: MARKET_DATA, NEW_HIGH_LOW and the 30-minute candles that
        /// closed, plus the pushes of the orders it filled.
        /// </summary>
        public class StepResult
        {
            public string Time;
            public string MarketData;
            public string HighLow;
            public List<List<string>> ClosedCandles = new List<List<string>>();
            public List<int> Moved = new List<int>();
            public List<Push> Pushes = new List<Push>();
        }

        /// <summary>
        /// Moves each open symbol by a random step of at most its Step (keeping its spread), records
        /// the tick, then fills the entry orders the price crossed and the SL/TP orders it hit.
        /// </summary>
        public StepResult Step()
        {
            lock (sync)
            {
                var now = Now;
                var r = new StepResult { Time = now.ToString(TimeFormat, Inv) };
                var data = new List<string> { r.Time };
                var hl = new List<string>();
                foreach (var q in quotes.Values.Where(x => !x.S.Fixed && !x.S.Closed && x.S.Step > 0))
                {
                    if (random.NextDouble() < 0.3)
                        continue;
                    var digits = -q.S.PipLocation;
                    var spread = q.Ask - q.Bid;
                    var move = Math.Round((decimal)(random.NextDouble() * 2 - 1) * q.S.Step, digits);
                    if (q.Bid + move <= 0 || move == 0)
                        continue;
                    var lastBar = CurrentBar(q, 4);
                    q.Bid += move;
                    q.Ask = q.Bid + spread;
                    q.Ticks.Add(new Tick { Time = now, Bid = q.Bid });
                    if (q.Ticks.Count > 200000)
                        q.Ticks.RemoveRange(0, 10000);
                    if (lastBar != null && lastBar.Start != BarStart(now, 4))
                        r.ClosedCandles.Add(CandleParams(q, 4, lastBar, CurrentBar(q, 4)));
                    r.Moved.Add(q.S.Id);
                    data.AddRange(new[] { q.S.Id.ToString(Inv), Price(q.S, q.Bid), Price(q.S, q.Ask) });
                    if (q.Day != now.Date)
                    {
                        q.Day = now.Date;
                        q.High = q.Low = q.Bid;
                        hl.AddRange(new[] { q.S.Id.ToString(Inv), Price(q.S, q.High), Price(q.S, q.Low) });
                    }
                    else if (q.Bid > q.High || q.Bid < q.Low)
                    {
                        q.High = Math.Max(q.High, q.Bid);
                        q.Low = Math.Min(q.Low, q.Bid);
                        hl.AddRange(new[] { q.S.Id.ToString(Inv), Price(q.S, q.High), Price(q.S, q.Low) });
                    }
                }
                r.MarketData = r.Moved.Count > 0 ? string.Join(",", data) : null;
                r.HighLow = hl.Count > 0 ? string.Join(",", hl) : null;
                FillOrders(r.Pushes);
                HitAlerts(r.Pushes);
                return r;
            }
        }

        void FillOrders(List<Push> pushes)
        {
            var accounts = new HashSet<long>();
            foreach (var o in orders.ToList())
            {
                var q = quotes[o.SymbolId];
                if (q.S.Closed || !orders.Contains(o))
                    continue;
                if (o.Type == "LO")
                {
                    bool crossed = o.BuySell == 1 ? q.Ask <= o.Price : o.BuySell == 2 ? q.Ask >= o.Price : o.BuySell == -1 ? q.Bid >= o.Price : q.Bid <= o.Price;
                    if (!crossed)
                        continue;
                    var side = o.BuySell > 0 ? 1 : -1;
                    if (!HasMoney(o.AccountId, o.SymbolId, o.Amount))
                    {
                        RemoveOrder(o, "-2", pushes);
                        accounts.Add(o.AccountId);
                        continue;
                    }
                    var p = Open(o.AccountId, o.SymbolId, side, o.Amount, side == 1 ? q.Ask : q.Bid, o.Note, pushes);
                    RemoveOrder(o, "5", pushes, p.Ticket);
                    if (o.Sl != "" || o.Tp != "")
                    {
                        var st = new Order { Id = NewTicket(), AccountId = o.AccountId, SymbolId = o.SymbolId, BuySell = -side, Amount = o.Amount,
                            PositionTicket = p.Ticket, Sl = o.Sl, Tp = o.Tp, Type = "ST", Time = Now };
                        orders.Add(st);
                        pushes.Add(OrderPush(Tokens.NewPendingOrder, st));
                    }
                    accounts.Add(o.AccountId);
                }
                else
                {
                    var p = positions.FirstOrDefault(x => x.Ticket == o.PositionTicket);
                    if (p == null)
                        continue;
                    var price = ClosePrice(p);
                    bool hit = (o.Sl != "" && (p.Side == 1 ? price <= Dec(o.Sl) : price >= Dec(o.Sl)))
                        || (o.Tp != "" && (p.Side == 1 ? price >= Dec(o.Tp) : price <= Dec(o.Tp)));
                    if (!hit)
                        continue;
                    var amount = Math.Min(o.Amount, p.Amount);
                    RemoveOrder(o, "5", pushes);
                    ClosePart(p, amount, price, "SL/TP #" + o.Id.ToString(Inv), pushes);
                    accounts.Add(o.AccountId);
                }
            }
            foreach (var a in accounts)
                pushes.Add(SummaryPush(a));
        }

        /// <summary>
        /// A past of HistoryDays days, one tick a minute, walking back from the starting price,
        /// so that charts have bars from the first request.
        /// </summary>
        void SeedTicks(Quote q, DateTime now)
        {
            var minutes = Data.HistoryDays * 1440;
            var past = new decimal[minutes];
            var bid = q.Bid;
            for (int i = minutes - 1; i >= 0; i--)
            {
                past[i] = bid;
                var move = Math.Round((decimal)(random.NextDouble() * 2 - 1) * q.S.Step, -q.S.PipLocation);
                if (bid - move > 0)
                    bid -= move;
            }
            var start = now.AddMinutes(-minutes);
            for (int i = 0; i < minutes; i++)
                q.Ticks.Add(new Tick { Time = start.AddMinutes(i), Bid = past[i] });
            foreach (var t in q.Ticks.Where(t => t.Time.Date == now.Date))
            {
                q.High = Math.Max(q.High, t.Bid);
                q.Low = Math.Min(q.Low, t.Bid);
            }
        }

        // ---------------------------------------------------------------- helpers

        decimal ClosePrice(Position p) => p.Side == 1 ? quotes[p.SymbolId].Bid : quotes[p.SymbolId].Ask;

        /// <summary>The app's profit equation with price cases 1 and reference symbol 1.</summary>
        decimal Profit(Position p, decimal amount, decimal closePrice)
        {
            return Math.Round((closePrice - p.OpenPrice) * amount * quotes[p.SymbolId].S.Factor * p.Side, 2, MidpointRounding.AwayFromZero);
        }

        decimal ReqMargin(long accountId)
        {
            return positions.Where(p => p.AccountId == accountId).Sum(p => p.Amount * quotes[p.SymbolId].S.InitialMargin);
        }

        long ClientOf(long accountId) => books.TryGetValue(accountId, out var b) ? b.A.ClientId : 0;

        long NewTicket() => nextTicket++;

        void AddHistory(long accountId, DateTime time, string[] fields)
        {
            history.Add(new HistoryRow { AccountId = accountId, Time = time, F = fields });
        }

        /// <summary>A history record of 21 fields: ticket, time, type, then fields 3 to 20.</summary>
        static string[] Row(long ticket, DateTime time, string type, params string[] rest)
        {
            var f = new List<string> { ticket.ToString(Inv), time.ToString(TimeFormat, Inv), type };
            f.AddRange(rest);
            while (f.Count < 21)
                f.Add("");
            return f.ToArray();
        }

        static DateTime? ParseTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var formats = new[] { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm", "dd/MM/yyyy", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd HH:mm" };
            return DateTime.TryParseExact(text.Trim().Replace('-', '/').Replace('.', '/'), formats, Inv, DateTimeStyles.None, out var t) ? t : (DateTime?)null;
        }

        /// <summary>
        /// A number as the app sends it: device culture, so "0,5" is read as 0.5.
        /// </summary>
        public static decimal Dec(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;
            text = text.Trim();
            if (!text.Contains('.') && text.Count(c => c == ',') == 1)
                text = text.Replace(',', '.');
            return decimal.TryParse(text, NumberStyles.Float, Inv, out var d) ? d : 0;
        }

        /// <summary>An SL or TP level as sent: "" or "0" means none.</summary>
        static string Clean(string level)
        {
            return Dec(level) == 0 ? "" : Num(Dec(level));
        }

        static string Flag(bool b) => b ? "1" : "0";

        static string Num(decimal d) => d.ToString("0.########", Inv);

        static string Money(decimal d) => Math.Round(d, 2, MidpointRounding.AwayFromZero).ToString("0.00", Inv);

        static string Price(Symbol s, decimal d)
        {
            var digits = Math.Max(0, -s.PipLocation);
            return Math.Round(d, digits, MidpointRounding.AwayFromZero).ToString("F" + digits.ToString(Inv), Inv);
        }
    }
}
