// Stand-in for the broker's trading server: the rest of its state. One-time login codes, password
// changes, privileges, the chart's scroll history, requotes, account statements, price alerts,
// mail, news, fixing orders, delivery of holdings, demo accounts and card deposits, each answered
// from the server's own records in the layouts the app's handlers read (ServerMessages/*.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static TradingServer.Data;

namespace TradingServer
{
    public partial class State
    {
        class Requoted
        {
            public long Id, AccountId;
            public int SymbolId, Side;
            public decimal Lots, NewPrice;
            public string Note;
            public DateTime Time;
        }

        class AlertRecord
        {
            public long Id, AccountId;
            public int SymbolId, Condition, Type;
            public decimal Value;
            public bool Enabled = true;
            /// <summary>The hit time of an alert not yet hit, as the app reads it.</summary>
            public const string NotHit = "1/1/1900";
            public string HitTime = NotHit, HitPrice = "";
        }

        class MailRecord
        {
            public long Id, ToClient, ToDepartment;
            public string FromName, FromFullName, Subject, Body;
            public int SenderType;
            public DateTime Time;
            public bool Read;
        }

        class Fixing
        {
            public long Id, AccountId;
            public int SymbolId;
            public decimal Amount, Delivered, Price;
            public string Note;
            public DateTime Time;
        }

        class Delivery
        {
            public long Id, AccountId, Ticket, Department;
            public int SymbolId;
            public decimal Lots;
            public string Items, Comment;
            public DateTime Time;
        }

        readonly Dictionary<string, string> otps = new Dictionary<string, string>();
        readonly Dictionary<long, Requoted> requotes = new Dictionary<long, Requoted>();
        readonly List<AlertRecord> alerts = new List<AlertRecord>();
        readonly List<MailRecord> mails = new List<MailRecord>();
        readonly List<Delivery> deliveries = new List<Delivery>();
        readonly List<Fixing> fixings = new List<Fixing>();

        // ---------------------------------------------------------------- login codes and passwords

        /// <summary>
        /// Makes a new one-time code for a user and prints it, as the text message to the user's
        /// phone would carry it.
        /// </summary>
        public string NewOtp(User user)
        {
            string code;
            lock (sync)
            {
                code = random.Next(0, 1000000).ToString("D6", Inv);
                otps[user.Username.ToUpperInvariant()] = code;
            }
            Console.WriteLine("TradingServer: text message to " + user.Username + ": your login code is " + code);
            return code;
        }

        /// <summary>The code a user must give now, or null (for tests, as reading the phone would).</summary>
        public string CurrentOtp(string username)
        {
            lock (sync)
                return otps.TryGetValue((username ?? "").ToUpperInvariant(), out var code) ? code : null;
        }

        /// <summary>Whether code is the user's current one; a right code is used up.</summary>
        public bool CheckOtp(User user, string code)
        {
            lock (sync)
            {
                var key = user.Username.ToUpperInvariant();
                if (!otps.TryGetValue(key, out var current) || current != (code ?? "").Trim())
                    return false;
                otps.Remove(key);
                return true;
            }
        }

        /// <summary>
        /// CHANGE_PASSWORD: "1", or -239 wrong old password, -238 empty new one, -237 the same.
        /// </summary>
        public string ChangePassword(User user, string oldPassword, string newPassword)
        {
            lock (sync)
            {
                if (user.Password != oldPassword)
                    return "-239";
                if (string.IsNullOrEmpty(newPassword))
                    return "-238";
                if (newPassword == oldPassword)
                    return "-237";
                user.Password = newPassword;
                return "1";
            }
        }

        /// <summary>
        /// GET_PRIVS: the client's privileges, one record each: client, name, "1" granted.
        /// </summary>
        public List<string> Privs(long clientId)
        {
            lock (sync)
            {
                var c = Data.Clients.FirstOrDefault(x => x.Id == clientId);
                if (c == null)
                    return new List<string>();
                var id = clientId.ToString(Inv);
                return new List<string> { string.Join(Sep, id, "TRADE", Flag(!c.ReadOnly)), string.Join(Sep, id, "MAIL", "1"), string.Join(Sep, id, "ALERTS", "1") };
            }
        }

        /// <summary>
        /// GET_SYMBOL_HISTORY_SCROLL: "symbol-period", two unused parameters, then the last count
        /// bars before the given time, oldest first; null when the symbol has none.
        /// </summary>
        public List<string> ScrollHistory(int symbolId, int period, string to, string count)
        {
            lock (sync)
            {
                if (!quotes.TryGetValue(symbolId, out var q) || period < 1 || period > 9 || q.Ticks.Count == 0)
                    return null;
                int.TryParse(count, out var n);
                var bars = Bars(q, period, DateTime.MinValue, ParseTime(to) ?? DateTime.MaxValue).TakeLast(n > 0 ? n : 20).ToList();
                if (bars.Count == 0)
                    return null;
                var p = new List<string> { symbolId.ToString(Inv) + "-" + period.ToString(Inv), "", "" };
                p.AddRange(bars.Select(b => BarText(q.S, b)));
                return p;
            }
        }

        // ---------------------------------------------------------------- requotes

        /// <summary>
        /// A market order on a requotable symbol: kept as pending, and ORDER_AUDIT (status 30)
        /// offers the current price in place of the one the client saw. Reply as for an order
        /// that became pending.
        /// </summary>
        List<string> Requote(long accountId, int symbolId, int side, decimal lots, decimal asked, string note, List<Push> pushes)
        {
            var q = quotes[symbolId];
            var r = new Requoted { Id = NewTicket(), AccountId = accountId, SymbolId = symbolId, Side = side, Lots = lots,
                NewPrice = side == 1 ? q.Ask : q.Bid, Note = note ?? "", Time = Now };
            requotes[r.Id] = r;
            var f = new[] { "1", accountId.ToString(Inv), "", r.Id.ToString(Inv), "30", "", "", "0",
                Price(q.S, q.Ask), Price(q.S, q.Bid), Num(lots), Price(q.S, q.Ask - q.Bid),
                side == 1 && asked > 0 ? Price(q.S, asked) : Price(q.S, q.Ask), side == -1 && asked > 0 ? Price(q.S, asked) : Price(q.S, q.Bid),
                side.ToString(Inv), "0" };
            pushes.Add(new Push { AccountId = accountId, Token = Tokens.OrderAudit, Params = new List<string> { string.Join(Sep, f) } });
            return new List<string> { r.Id.ToString(Inv), "2", r.Time.ToString(TimeFormat, Inv), Num(lots), side.ToString(Inv), "", symbolId.ToString(Inv), "" };
        }

        /// <summary>
        /// ACCEPT_ORDER: fills a requoted order at the price offered. "-7" when it is gone or its
        /// RequoteTimer has run out, "0" when it may no longer fill; else the ticket.
        /// </summary>
        public List<string> AcceptRequote(long accountId, long id, List<Push> pushes)
        {
            lock (sync)
            {
                if (!requotes.TryGetValue(id, out var r) || r.AccountId != accountId)
                    return new List<string> { id.ToString(Inv), "-7" };
                requotes.Remove(id);
                if ((Now - r.Time).TotalSeconds > Data.RequoteTimer)
                    return new List<string> { id.ToString(Inv), "-7" };
                if (OrderRefusal(accountId, r.SymbolId, r.Side, r.Lots) != 0)
                    return new List<string> { id.ToString(Inv), "0" };
                var ticket = Fill(accountId, r.SymbolId, r.Side, r.Lots, r.NewPrice, r.Note, pushes);
                return new List<string> { id.ToString(Inv), ticket.ToString(Inv) };
            }
        }

        /// <summary>REJECT_ORDER: drops a requoted order.</summary>
        public List<string> RejectRequote(long accountId, long id)
        {
            lock (sync)
            {
                if (requotes.TryGetValue(id, out var r) && r.AccountId == accountId)
                    requotes.Remove(id);
                return new List<string> { id.ToString(Inv) };
            }
        }

        // ---------------------------------------------------------------- statements

        /// <summary>
        /// GET_STMT_ACCOUNTS: one record: client, account, the balance before from, deposits,
        /// trading profit and commission between from and to, interest, the margin in use,
        /// credit, and the account type at field 13.
        /// </summary>
        public List<string> StatementSummary(long clientId, long accountId, string from, string to)
        {
            lock (sync)
            {
                var start = ParseTime(from) ?? DateTime.MinValue;
                var end = ParseTime(to) ?? DateTime.MaxValue;
                var rows = history.Where(h => h.AccountId == accountId).ToList();
                decimal Sum(IEnumerable<HistoryRow> set) => set.Sum(h => Booked(h));
                var f = Enumerable.Repeat("", 14).ToArray();
                f[0] = clientId.ToString(Inv);
                f[1] = accountId.ToString(Inv);
                f[2] = Money(Sum(rows.Where(h => h.Time < start)));
                f[3] = Money(rows.Where(h => h.Time >= start && h.Time <= end && (h.F[2] == "DP" || h.F[2] == "WD")).Sum(h => Dec(h.F[9])));
                f[4] = Money(rows.Where(h => h.Time >= start && h.Time <= end && h.F[2] == "L").Sum(h => Dec(h.F[14])));
                f[5] = Money(-rows.Where(h => h.Time >= start && h.Time <= end && h.F[2] == "N").Sum(h => Dec(h.F[10])));
                f[6] = "0.00";
                f[7] = Money(ReqMargin(accountId));
                f[8] = "0.00";
                f[13] = (books.TryGetValue(accountId, out var b) ? b.A.Type : 1).ToString(Inv);
                return new List<string> { string.Join(Sep, f) };
            }
        }

        /// <summary>What a history row booked to the balance: a deposit, a profit, a commission.</summary>
        static decimal Booked(HistoryRow h)
        {
            switch (h.F[2])
            {
                case "DP":
                case "WD": return Dec(h.F[9]);
                case "L": return Dec(h.F[14]);
                case "N": return -Dec(h.F[10]);
                default: return 0;
            }
        }

        /// <summary>
        /// GET_STMT_ACC_TRANS: the history rows between from and to, with the time as
        /// "yy/MM/dd HH:mm:ss" and a close's net profit also at field 12.
        /// </summary>
        public List<string> StatementTransactions(long accountId, string from, string to)
        {
            lock (sync)
            {
                var start = ParseTime(from) ?? DateTime.MinValue;
                var end = ParseTime(to) ?? DateTime.MaxValue;
                return history.Where(h => h.AccountId == accountId && h.Time >= start && h.Time <= end).Select(h =>
                {
                    var f = (string[])h.F.Clone();
                    f[1] = h.Time.ToString("yy/MM/dd HH:mm:ss", Inv);
                    if (f[2] == "L")
                        f[12] = f[14];
                    return string.Join(Sep, f);
                }).ToList();
            }
        }

        /// <summary>
        /// GET_STMT_ACC_POS: the positions open at to: ticket, time, amount, open price, symbol,
        /// commission, interest, side.
        /// </summary>
        public List<string> StatementPositions(long accountId, string to)
        {
            lock (sync)
            {
                var end = ParseTime(to) ?? DateTime.MaxValue;
                return positions.Where(p => p.AccountId == accountId && p.Time <= end).Select(p => string.Join(Sep, p.Ticket.ToString(Inv), p.Time.ToString(TimeFormat, Inv),
                    Num(p.Amount), Price(quotes[p.SymbolId].S, p.OpenPrice), p.SymbolId.ToString(Inv), Num(p.Amount * quotes[p.SymbolId].S.Commission), "0", p.Side.ToString(Inv))).ToList();
            }
        }

        // ---------------------------------------------------------------- alerts

        /// <summary>
        /// NEW_ALERT: condition 1 bid above, 2 bid below, 3 ask above, 4 ask below the value.
        /// Reply the new id, or -1 (unknown account or symbol, bad condition, read-only account);
        /// the alert itself is pushed as NEW_ALERT.
        /// </summary>
        public List<string> NewAlert(long accountId, int symbolId, int condition, decimal value, int type, List<Push> pushes)
        {
            lock (sync)
            {
                if (!books.TryGetValue(accountId, out var b) || b.A.ReadOnly || !quotes.TryGetValue(symbolId, out var q) || q.S.Fixed
                    || condition < 1 || condition > 4 || value <= 0)
                    return new List<string> { "-1" };
                var a = new AlertRecord { Id = NewTicket(), AccountId = accountId, SymbolId = symbolId, Condition = condition, Value = value, Type = type };
                alerts.Add(a);
                pushes.Add(new Push { AccountId = accountId, Token = Tokens.NewAlert, Params = AlertParams(a) });
                return new List<string> { a.Id.ToString(Inv) };
            }
        }

        /// <summary>UPDATE_ALERT: new symbol, condition, value, enabled flag and type; the alert as it is now.</summary>
        public List<string> UpdateAlert(long accountId, long id, int symbolId, int condition, decimal value, bool enabled, int type)
        {
            lock (sync)
            {
                var a = alerts.FirstOrDefault(x => x.Id == id && x.AccountId == accountId);
                if (a == null || !quotes.ContainsKey(symbolId) || condition < 1 || condition > 4 || value <= 0)
                    return new List<string> { ClientOf(accountId).ToString(Inv), "0", id.ToString(Inv) };
                a.SymbolId = symbolId;
                a.Condition = condition;
                a.Value = value;
                a.Enabled = enabled;
                a.Type = type;
                a.HitTime = AlertRecord.NotHit;
                a.HitPrice = "";
                return AlertParams(a);
            }
        }

        /// <summary>DELETE_ALERT: client, account and id of the alert deleted (account 0 when there was none).</summary>
        public List<string> DeleteAlert(long accountId, long id)
        {
            lock (sync)
            {
                var removed = alerts.RemoveAll(x => x.Id == id && x.AccountId == accountId) > 0;
                return new List<string> { ClientOf(accountId).ToString(Inv), removed ? accountId.ToString(Inv) : "0", id.ToString(Inv) };
            }
        }

        public List<string> Alerts(long accountId)
        {
            lock (sync)
                return alerts.Where(a => a.AccountId == accountId).Select(a => string.Join(Sep, a.Id.ToString(Inv), a.SymbolId.ToString(Inv), a.Condition.ToString(Inv),
                    Num(a.Value), a.Type.ToString(Inv), Flag(a.Enabled), a.HitTime, a.HitPrice)).ToList();
        }

        List<string> AlertParams(AlertRecord a)
        {
            return new List<string> { ClientOf(a.AccountId).ToString(Inv), a.AccountId.ToString(Inv), a.Id.ToString(Inv), a.SymbolId.ToString(Inv),
                a.Condition.ToString(Inv), Num(a.Value), Flag(a.Enabled), a.Type.ToString(Inv) };
        }

        /// <summary>
        /// Moves a symbol's bid (the ask keeps its spread), as the market would; the next market
        /// step checks the alerts against it.
        /// </summary>
        public void SetBid(int symbolId, decimal bid)
        {
            lock (sync)
            {
                var q = quotes[symbolId];
                q.Ask += bid - q.Bid;
                q.Bid = bid;
            }
        }

        /// <summary>
        /// After each market step: an enabled alert whose condition now holds is hit once; it is
        /// disabled and ALERT_HIT carries the time and price.
        /// </summary>
        void HitAlerts(List<Push> pushes)
        {
            foreach (var a in alerts.Where(x => x.Enabled))
            {
                var q = quotes[a.SymbolId];
                var price = a.Condition <= 2 ? q.Bid : q.Ask;
                bool hit = a.Condition == 1 || a.Condition == 3 ? price > a.Value : price < a.Value;
                if (!hit)
                    continue;
                a.Enabled = false;
                a.HitTime = Now.ToString(TimeFormat, Inv);
                a.HitPrice = Price(q.S, price);
                pushes.Add(new Push { AccountId = a.AccountId, Token = Tokens.AlertHit, Params = new List<string> { ClientOf(a.AccountId).ToString(Inv),
                    a.AccountId.ToString(Inv), a.Id.ToString(Inv), a.HitTime, a.HitPrice, a.SymbolId.ToString(Inv), a.HitPrice } });
            }
        }

        // ---------------------------------------------------------------- mail

        void SeedMails()
        {
            foreach (var m in Data.Mails)
            {
                var to = Data.Users.FirstOrDefault(u => u.Username.ToUpperInvariant() == m.To.ToUpperInvariant());
                if (to == null)
                    continue;
                var time = ParseTime(m.Time) ?? Now;
                if (m.FromUsername != "")
                    mails.Add(UserMail(Data.Users.FirstOrDefault(u => u.Username.ToUpperInvariant() == m.FromUsername.ToUpperInvariant()) ?? new User { Username = m.FromUsername },
                        to.ClientId, m.Subject, m.Body, time));
                else
                    mails.Add(DepartmentMail(m.FromDepartment, to.ClientId, m.Subject, m.Body, time));
            }
        }

        MailRecord UserMail(User from, long toClient, string subject, string body, DateTime time)
        {
            var c = Data.Clients.FirstOrDefault(x => x.Id == from.ClientId);
            return new MailRecord { Id = NewTicket(), ToClient = toClient, FromName = from.Username, FromFullName = c == null ? from.Username : (c.FirstName + " " + c.LastName).Trim(),
                SenderType = 2, Subject = subject, Body = body, Time = time };
        }

        MailRecord DepartmentMail(long departmentId, long toClient, string subject, string body, DateTime time)
        {
            var name = Data.Departments.FirstOrDefault(d => d.Id == departmentId)?.Name ?? "";
            return new MailRecord { Id = NewTicket(), ToClient = toClient, FromName = "", FromFullName = name, SenderType = 1, Subject = subject, Body = body, Time = time };
        }

        /// <summary>
        /// GET_ALL_MAILS: a client's inbox: id, sender's full name, subject, time, read, sender's
        /// username ("" for a department), sender type (2, a user, can be answered).
        /// </summary>
        public List<string> Mails(long clientId)
        {
            lock (sync)
                return mails.Where(m => m.ToClient == clientId).OrderByDescending(m => m.Time).Select(m => string.Join(Sep, m.Id.ToString(Inv), m.FromFullName, m.Subject,
                    m.Time.ToString("yyyy/MM/dd HH:mm:ss", Inv), Flag(m.Read), m.FromName, m.SenderType.ToString(Inv))).ToList();
        }

        /// <summary>GET_MAIL: "2", the mail id, its body; reading marks it read.</summary>
        public List<string> MailBody(long clientId, string id)
        {
            lock (sync)
            {
                var m = mails.FirstOrDefault(x => x.ToClient == clientId && x.Id.ToString(Inv) == id);
                if (m != null)
                    m.Read = true;
                return new List<string> { "2", id, m?.Body ?? "" };
            }
        }

        /// <summary>DELETE_MAIL: "2", the client, the mail id.</summary>
        public List<string> DeleteMail(long clientId, string id)
        {
            lock (sync)
            {
                mails.RemoveAll(x => x.ToClient == clientId && x.Id.ToString(Inv) == id);
                return new List<string> { "2", clientId.ToString(Inv), id };
            }
        }

        /// <summary>
        /// SEND_MAIL_TO_UN: a mail to each username of a comma list that the server knows; each
        /// recipient's sessions get NEW_MAIL. Reply the count sent, or -222 when none is known.
        /// </summary>
        public List<string> SendMailToUsers(User from, string to, string subject, string body, List<Push> pushes)
        {
            lock (sync)
            {
                int sent = 0;
                foreach (var name in (to ?? "").Split(',').Select(x => x.Trim().ToUpperInvariant()).Where(x => x != "").Distinct())
                {
                    var user = Data.Users.FirstOrDefault(u => u.Username.ToUpperInvariant() == name);
                    if (user == null)
                        continue;
                    var m = UserMail(from, user.ClientId, subject, body, Now);
                    mails.Add(m);
                    pushes.Add(MailPush(m));
                    sent++;
                }
                return new List<string> { sent > 0 ? sent.ToString(Inv) : "-222" };
            }
        }

        /// <summary>
        /// SEND_MAIL_TO_DEP: a mail to each department of a comma list of ids, kept for the desk
        /// and printed. Reply the count sent, or -222 when no id is known.
        /// </summary>
        public List<string> SendMailToDepartments(User from, string ids, string subject, string body)
        {
            int sent = 0;
            lock (sync)
            {
                foreach (var id in (ids ?? "").Split(',').Select(x => x.Trim()))
                {
                    var d = Data.Departments.FirstOrDefault(x => x.Id.ToString(Inv) == id);
                    if (d == null)
                        continue;
                    var m = UserMail(from, 0, subject, body, Now);
                    m.ToDepartment = d.Id;
                    mails.Add(m);
                    Console.WriteLine("TradingServer: mail from " + from.Username + " to " + d.Name + ": " + subject);
                    sent++;
                }
            }
            return new List<string> { sent > 0 ? sent.ToString(Inv) : "-222" };
        }

        /// <summary>
        /// A mail from a department to a username, pushed to the user's sessions (the desk
        /// answering); null when the user is unknown.
        /// </summary>
        public Push MailFromDepartment(long departmentId, string toUsername, string subject, string body)
        {
            lock (sync)
            {
                var user = Data.Users.FirstOrDefault(u => u.Username.ToUpperInvariant() == (toUsername ?? "").ToUpperInvariant());
                if (user == null)
                    return null;
                var m = DepartmentMail(departmentId, user.ClientId, subject, body, Now);
                mails.Add(m);
                return MailPush(m);
            }
        }

        /// <summary>NEW_MAIL: p[2] id, p[4] subject, p[5] time, p[6] sender, p[7] sender type.</summary>
        Push MailPush(MailRecord m)
        {
            return new Push { ClientId = m.ToClient, Token = Tokens.NewMail, Params = new List<string> { m.ToClient.ToString(Inv), "", m.Id.ToString(Inv), "", m.Subject,
                m.Time.ToString(TimeFormat, Inv), m.FromName != "" ? m.FromName : m.FromFullName, m.SenderType.ToString(Inv) } };
        }

        // ---------------------------------------------------------------- news

        /// <summary>A news item published now; NEWS goes to every session.</summary>
        public Push AddNews(string title, string body)
        {
            lock (sync)
            {
                var n = new NewsItem { Id = Data.News.Count == 0 ? 1 : Data.News.Max(x => x.Id) + 1, Time = Now.ToString("yyyy-MM-dd HH:mm", Inv), Title = title, Body = body };
                Data.News.Add(n);
                return new Push { ToAll = true, Token = Tokens.News, Params = new List<string> { n.Id.ToString(Inv), n.Time.Replace('-', '/'), n.Title } };
            }
        }

        /// <summary>The news items, newest first, for the feeds.</summary>
        public List<NewsItem> NewsItems()
        {
            lock (sync)
                return Data.News.OrderByDescending(n => n.Time).ToList();
        }

        // ---------------------------------------------------------------- delivery

        /// <summary>GET_DELIVERY_ITEMS: symbol, item, image, name, description, weight, enabled.</summary>
        public List<string> DeliveryItems(int symbolId)
        {
            lock (sync)
                return Data.DeliveryItems.Where(i => i.SymbolId == symbolId).Select(i => string.Join(Sep, i.SymbolId.ToString(Inv), i.Id.ToString(Inv), i.Image, i.Name,
                    i.Description, Num(i.Weight), Flag(i.Stock > 0))).ToList();
        }

        /// <summary>GET_ALL_DELIVERY_ITEM: symbol, id, name, description, provider, image, pieces in stock, enabled, markup.</summary>
        public List<string> AllDeliveryItems()
        {
            lock (sync)
                return Data.DeliveryItems.Select(i => string.Join(Sep, i.SymbolId.ToString(Inv), i.Id.ToString(Inv), i.Name, i.Description, i.ProviderId.ToString(Inv),
                    i.Image, i.Stock.ToString(Inv), Flag(i.Stock > 0), Num(i.Markup))).ToList();
        }

        /// <summary>GET_SYM_DEL_ITEM: id, symbol, "", item, weight, enabled, "", pieces in stock.</summary>
        public List<string> SymbolDeliveryItems(int symbolId)
        {
            lock (sync)
                return Data.DeliveryItems.Where(i => i.SymbolId == symbolId).Select(i => string.Join(Sep, i.Id.ToString(Inv), i.SymbolId.ToString(Inv), "", i.Id.ToString(Inv),
                    Num(i.Weight), Flag(i.Stock > 0), "", i.Stock.ToString(Inv))).ToList();
        }

        /// <summary>GET_ALL_PROVIDER: "", id, name, description, e-mail, mobile, address, enabled.</summary>
        public List<string> Providers()
        {
            lock (sync)
                return Data.Providers.Select(p => string.Join(Sep, "", p.Id.ToString(Inv), p.Name, p.Description, p.Email, p.Mobile, p.Address, "1")).ToList();
        }

        /// <summary>
        /// NEW_FIXED_ORDER: buys lots of a symbol that trades by fixing, at the ask, paid in full
        /// from the balance (a WD history row); the goods wait in a fixing order for delivery,
        /// pushed as NEW_FIXED. Reply: the id, "1" executed, time, lots, side, "", symbol, "", "",
        /// the id; or -1 bad account, -219 read-only, -32 not a fixing symbol, -5 closed, -33
        /// amount out of range, -2 not enough money.
        /// </summary>
        public List<string> NewFixedOrder(long accountId, int symbolId, decimal lots, string note, List<Push> pushes)
        {
            lock (sync)
            {
                long code = Refusal(accountId, symbolId, lots, true);
                if (code == 0 && quotes[symbolId].S.TradingType != 2)
                    code = -32;
                var q = code == 0 ? quotes[symbolId] : null;
                var cost = code == 0 ? Math.Round(lots * q.Ask * q.S.Factor, 2, MidpointRounding.AwayFromZero) : 0;
                if (code == 0)
                {
                    var b = books[accountId];
                    var free = b.Deposit + b.NetProfit + b.Commission - ReqMargin(accountId)
                        + positions.Where(p => p.AccountId == accountId).Sum(p => Profit(p, p.Amount, ClosePrice(p)));
                    if (free < cost)
                        code = -2;
                }
                if (code != 0)
                    return new List<string> { code.ToString(Inv), "0" };
                var f = new Fixing { Id = NewTicket(), AccountId = accountId, SymbolId = symbolId, Amount = lots, Price = q.Ask, Note = note ?? "", Time = Now };
                fixings.Add(f);
                books[accountId].Deposit -= cost;
                var row = Row(f.Id, f.Time, "WD", symbolId.ToString(Inv), Num(lots), "1", "", Price(q.S, f.Price), "", Num(-cost), "0", "0", Money(-cost), "", "", q.S.Name,
                    "Fixing", f.Note, "", "", "");
                AddHistory(accountId, f.Time, row);
                var cid = ClientOf(accountId).ToString(Inv);
                pushes.Add(FixingPush("1", f));
                pushes.Add(new Push { AccountId = accountId, Token = Tokens.NewAccountHistory, Params = new List<string> { cid, accountId.ToString(Inv), string.Join(Sep, row) } });
                pushes.Add(SummaryPush(accountId));
                return new List<string> { f.Id.ToString(Inv), "1", f.Time.ToString(TimeFormat, Inv), Num(lots), "1", "", symbolId.ToString(Inv), "", "", f.Id.ToString(Inv) };
            }
        }

        /// <summary>GET_FIXED_ORDER: id, account, time, amount, delivered, price, symbol, note, "", main ticket.</summary>
        public List<string> FixedOrders(long accountId)
        {
            lock (sync)
                return fixings.Where(f => f.AccountId == accountId).Select(f => string.Join(Sep, f.Id.ToString(Inv), f.AccountId.ToString(Inv), f.Time.ToString(TimeFormat, Inv),
                    Num(f.Amount), Num(f.Delivered), Price(quotes[f.SymbolId].S, f.Price), f.SymbolId.ToString(Inv), f.Note, "", f.Id.ToString(Inv))).ToList();
        }

        /// <summary>NEW_FIXED: "1" new, "2" changed, "3" gone; id, client, account, time, amount, delivered, price, symbol, note.</summary>
        Push FixingPush(string kind, Fixing f)
        {
            return new Push { AccountId = f.AccountId, Token = Tokens.NewFixed, Params = new List<string> { kind, f.Id.ToString(Inv), ClientOf(f.AccountId).ToString(Inv),
                f.AccountId.ToString(Inv), f.Time.ToString(TimeFormat, Inv), Num(f.Amount), Num(f.Delivered), Price(quotes[f.SymbolId].S, f.Price), f.SymbolId.ToString(Inv), f.Note } };
        }

        /// <summary>
        /// Delivers lots of a bought position (or, fromFixing, of a fixing order) as the pieces of
        /// items ("item,count,item,count"): the pieces leave the stock, and the lots leave the
        /// position at its open price (or count as delivered on the fixing order; ticket 0 is the net
        /// position of netSymbolId, whose bought positions give the lots oldest first). Returns the
        /// delivery id, or -1 bad account, -219 read-only, -10 position or order gone, -33 a sold
        /// position or more lots than it holds or the pieces weigh, -31 an unknown item or not
        /// enough pieces.
        /// </summary>
        public long Deliver(long accountId, long ticket, decimal lots, string items, long department, string comment, List<Push> pushes, bool fromFixing = false, int netSymbolId = 0)
        {
            lock (sync)
            {
                var p = fromFixing ? null : positions.FirstOrDefault(x => x.Ticket == ticket && x.AccountId == accountId);
                var f = fromFixing ? fixings.FirstOrDefault(x => x.Id == ticket && x.AccountId == accountId) : null;
                var net = !fromFixing && ticket == 0 ? positions.Where(x => x.AccountId == accountId && x.SymbolId == netSymbolId && x.Side == 1).OrderBy(x => x.Ticket).ToList() : null;
                int symbolId = p?.SymbolId ?? f?.SymbolId ?? (net?.Count > 0 ? netSymbolId : 0);
                long code = symbolId == 0 ? 0 : Refusal(accountId, symbolId, lots, false);
                if (code == -1 || code == -219)
                    return code;
                if (symbolId == 0)
                    return -10;
                var parts = (items ?? "").Split(',').Select(x => x.Trim()).ToArray();
                var pieces = new List<(DeliveryItem Item, long Count)>();
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    var item = Data.DeliveryItems.FirstOrDefault(x => x.Id.ToString(Inv) == parts[i] && x.SymbolId == symbolId);
                    if (item == null || !long.TryParse(parts[i + 1], out var count) || count <= 0 || count > item.Stock)
                        return -31;
                    pieces.Add((item, count));
                }
                if (pieces.Count == 0)
                    return -31;
                var held = p != null ? (p.Side == 1 ? p.Amount : 0) : f != null ? f.Amount - f.Delivered : net.Sum(x => x.Amount);
                if (lots <= 0 || lots > held || pieces.Sum(x => x.Item.Weight * x.Count) > lots)
                    return -33;
                foreach (var x in pieces)
                    x.Item.Stock -= x.Count;
                var d = new Delivery { Id = NewTicket(), AccountId = accountId, Ticket = ticket, SymbolId = symbolId, Lots = lots, Items = items,
                    Department = department, Comment = comment ?? "", Time = Now };
                deliveries.Add(d);
                if (f == null)
                {
                    var left = lots;
                    foreach (var x in p != null ? new List<Position> { p } : net)
                    {
                        var part = Math.Min(left, x.Amount);
                        ClosePart(x, part, x.OpenPrice, "Delivered #" + d.Id.ToString(Inv), pushes);
                        if ((left -= part) == 0)
                            break;
                    }
                    pushes.Add(SummaryPush(accountId));
                }
                else
                {
                    f.Delivered += lots;
                    pushes.Add(FixingPush("2", f));
                    if (f.Delivered >= f.Amount)
                    {
                        fixings.Remove(f);
                        pushes.Add(FixingPush("3", f));
                    }
                }
                Console.WriteLine("TradingServer: delivery #" + d.Id.ToString(Inv) + " of " + Num(lots) + " " + quotes[symbolId].S.Name + " (" + items + ") from "
                    + (p != null ? "position #" : f != null ? "fixing order #" : "the net position of symbol #") + (net != null ? symbolId : ticket).ToString(Inv) + " of account " + accountId.ToString(Inv));
                return d.Id;
            }
        }

        // ---------------------------------------------------------------- demo accounts and deposits

        /// <summary>
        /// The demo-account web service: a new client, a demo account with the deposit asked for
        /// and a user with a made-up password, which goes out by mail (printed). Returns the user,
        /// or an error text for a missing name or a deposit that is not a positive number.
        /// </summary>
        public User CreateDemo(string fullName, string phone, string email, string deposit, out Account account, out string error)
        {
            account = null;
            error = null;
            if (string.IsNullOrWhiteSpace(fullName))
            {
                error = "The full name is missing";
                return null;
            }
            if (!decimal.TryParse(deposit, NumberStyles.Float, Inv, out var amount) || amount <= 0)
            {
                error = "The deposit is not valid";
                return null;
            }
            User user;
            lock (sync)
            {
                var names = fullName.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                var client = new Client { Id = Data.Clients.Max(c => c.Id) + 1, FirstName = names[0], LastName = names.Length > 1 ? names[1] : "", Email = email ?? "" };
                account = new Account { Id = Data.Accounts.Max(a => a.Id) + 1, ClientId = client.Id, IsDemo = true, Deposit = amount };
                user = new User { Username = "DEMO" + account.Id.ToString(Inv), Password = random.Next(100000, 1000000).ToString(Inv), ClientId = client.Id, TermsAccepted = false };
                Data.Clients.Add(client);
                Data.Accounts.Add(account);
                Data.Users.Add(user);
                books[account.Id] = new Book { A = account, Deposit = amount };
                AddHistory(account.Id, Now, Row(NewTicket(), Now, "DP", "", "", "", "", "", "", Num(amount), "0", "0", "", "", "", "", "Deposit", "Opening deposit", ""));
            }
            Console.WriteLine("TradingServer: mail to " + email + " (" + phone + "): demo login " + user.Username + ", password " + user.Password);
            return user;
        }

        /// <summary>
        /// Books a card deposit that the gateway has as paid: the amount goes to the account's
        /// deposit with a history row. Returns the row's ticket.
        /// </summary>
        public long BookDeposit(long clientId, long accountId, decimal amount, string description, List<Push> pushes)
        {
            lock (sync)
            {
                if (!books.TryGetValue(accountId, out var b) || b.A.ClientId != clientId || amount <= 0)
                    return -1;
                b.Deposit += amount;
                var ticket = NewTicket();
                var row = Row(ticket, Now, "DP", "", "", "", "", "", "", Num(amount), "0", "0", "", "", "", "", "Online payment", description ?? "", "");
                AddHistory(accountId, Now, row);
                pushes.Add(SummaryPush(accountId));
                pushes.Add(new Push { AccountId = accountId, Token = Tokens.NewAccountHistory, Params = new List<string> { clientId.ToString(Inv), accountId.ToString(Inv), string.Join(Sep, row) } });
                return ticket;
            }
        }
    }
}
