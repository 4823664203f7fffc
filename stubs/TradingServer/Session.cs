// Stand-in for the broker's trading server: one client connection. It reads the app's rows
// (key "s?<" session "&h," then "G)_" before each parameter, "+3!" at the end), answers each request
// with one reply in the order they came (a RESULT row, RESULT_COUNT with its RESULT rows, or
// NO_ROWS), and writes the pushes that State hands back. Every write is whole rows and nothing
// follows the last "+3!", since the app only handles a chunk that ends on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using static TradingServer.Data;

namespace TradingServer
{
    /// <summary>
    /// The token keys on the wire, byte for byte as the app's ClientSession registers them.
    /// </summary>
    public static class Tokens
    {
        public const string Login = @"&&fBI++0%_OR4JbcDpb(X_.FD9";
        public const string Result = @"m\(;OX^:;E?YZCJ<csR,7nZ?C?";
        public const string NoRows = @"DaCGK3.kCB33ts':!0eAa@!F2v";
        public const string ResultCount = @"LYa6T>1wvWP.At0T@HUj9m(Bjn";
        public const string GetAccounts = @"Zp5tkGLdjB2=E.W)3]M1xJ!F:c";
        public const string GetAllSymbols = @".su6s+wXUps6l'2c6BCO8T3'o*";
        public const string GetAccountComplementData = @".YVlA%M%AH;vAZWO#`<w:A=@5U";
        public const string GetUnits = @"'!!wS'4::Uq_b:uLrKC>5;vc^v";
        public const string GetSummaries = @"Ei0*!.B1wmTa-7#ief>H3gR23A";
        public const string GetOpenPos = @"wg^Ea9@GtxY?*A'GuPLv4=C9M-";
        public const string GetPendingOrders = @"DSdTZhEg`^a1e'6ti415r77_[e";
        public const string GetDepartments = @"DIQWcsKWc45#@1ADcVB^7Y";
        public const string GetAllMails = @"D2VsJcu,L50eq)GZNipXbpWk8-";
        public const string GetNewsHeadlines = @"e[qjeeJaR/<JomBuMwHe<'nSlh";
        public const string GetNewsBody = @"pcY\]^Tyhggf#wdbbmnED/";
        public const string GetAllAlerts = @"oi0*!.B1wmTa-7#ief>HQgR23A";
        public const string StartMarket = @"ClTrN>m770?!bj9^DhbG'E>_<g";
        public const string AcceptTerms = @"3'aq<Qz%Ax<.qAfQ?uC;4eo*Qx";
        public const string MarketData = @"G7;Rh@QGU'C/pot[&X?r3_mA([";
        public const string Time = @"rk/HS2KU(b6!%lcT6^2QXx:YM(";
        public const string NewHighLow = @"uepcZ$@u_22_jq!X6@lhct$_%B";
        public const string NewServerTick = @"5$!C)>g7vS`h[\*fQiKK9Bgga#";
        public const string ConnectHandchake = @"ZQ+wY<s&%K_?x[SadXnL^B-D2L";
        public const string NewOrder = @"S?OFS%Q3usxjEgx70^Z>]**:DR";
        public const string NewLimitOrder = @"9E?vNTI#B-Z.2B)W^GF>^3$n$I";
        public const string NewSlTp = @".YVlA%M%AH;v^ZWO#`<w:A=@5U";
        public const string UpdateLimitOrder = @"aci3JmiEI?shPPX(77&9u=Y@A=";
        public const string UpdateSlTpOrder = @"AJ'5#8aOi&^]2JejoH7?dl0E<@";
        public const string DeleteLimitOrder = @"23FW6]TV'$.6DT:jpOC!7/Yw<6";
        public const string DeleteSlTpOrder = @"&E+-<xV9EJ&IGt90M?NC7&YAQn";
        public const string ClosePosOrder = @"$Zp>+Fd@EbG`M09(w9W;l=f0;'";
        public const string CloseHedge = @"dr%i59%pw8P?32,VTl(2XI:j<v";
        public const string NewOpenPosition = @"$P#)r2=SZrbek(4caQ1sEi6E;E";
        public const string CloseOpenPosition = @"e7)2_Un['JWYn/L>a9h^7jOXF^";
        public const string SummariesChanged = @"Kf^ADW]7Dgh*ECLw6_;K4X1'v)";
        public const string NewPendingOrder = @"Q_g_\0*teVf50p_9e,6=s#^dMh";
        public const string DeletePendingOrder = @"+Cgi15@/D,@F)mqRI[%n]j?o2k";
        public const string NewAccountHistory = @"T!XO-:&QAu4g_x4b8B/r3MsF7e";
        public const string GetAccountHistory = @"FUB&*--c8-$]kNgwO&X=9]DB3n";
        public const string GetChartData = @"34MWV)sEURr7Q$hJQB-a4399=";
        public const string GetSymbolHalfTick = @"Fb+GiSd:'WM]@X/pAh/L#bj:FN";
        public const string GetDeliveryItems = @"![r)e$ux(]00v^n,.1#=p6^f(F";
        public const string GetPrivs = @"PtY[gj(mU.h$Bel31iEl*2h,pC";
        public const string GetSymbolHistoryScroll = @">>.h-.YgCf+rL1s)p-N+`xn.-?";
        public const string SubmitOtp = @"gnYJfHagnmtfFbiser.hdr6ACe1";
        public const string SendOtp = @"HRJ9Hagnmtilmi$er.oduOAC*0";
        public const string ChangePassword = @"WEqjeeJaR-<JomBuMwHe<'nSlh";
        public const string OrderAudit = @"':tMoMR)&Cr72IN9p4r9Lw-)s4";
        public const string AcceptOrder = @"wcTV8Mfl)PE'H^LDtwUOW(19).";
        public const string RejectOrder = @"EQRe$D&<VNU>qdSFa/&6ct?]f$";
        public const string GetStmtAccounts = @".DVQa+=!er;4t1E@=wSO,p#f`6";
        public const string GetStmtAccTrans = @"sJ`C5VQIZd&.)%Qu4?oK5k',uj";
        public const string GetStmtAccPos = @"ix2[XvF%n/6VaOq&udfcSH%$@E";
        public const string NewAlert = @"e&E,+?9%[sx]]x@ZkvZtE:(_J2";
        public const string UpdateAlert = @"05er:4(KK<19Tl+lLqcmiOCiZ5";
        public const string DeleteAlert = @"v>[hY6EBbmwOuIEthcJa?vYK$k";
        public const string AlertHit = @"a2r^qw2w4d4d5d4rew./mP=$bl";
        public const string GetMail = @"XT&LfToh]S&+WP5a[wBzheP79)";
        public const string DeleteMail = @"[g&ctIfZ1.gXMdJA?>ccWD)@3]";
        public const string SendMailToUn = @"Z!cNlr\t18lub&>6#)c\q,q[e6";
        public const string SendMailToDep = @"DfQWc1KWc4Z#@1ADcgB^7Y";
        public const string NewMail = @"*q7n9_1Fr1ej>:d9'+C;S2[3tw";
        public const string News = @"Jymvn45RFGeds/u&tyGF3";
        public const string OnlinePaymentTrans = @"a]l(1s%W((40vcnn!Wbnne1#=";
        public const string SentDelivery = @"FRWvb$orZtilmizerd!duOAC*9";
        public const string GetSymDelItem = @"LNHHg$9aRaBmBnmVneirHRAC^8";
        public const string GetAllDeliveryItem = @"DVSYg$5aRawaBnmVneiHrRAC^8";
        public const string GetAllProvider = @"BFSYH$5aZacdklznei!HrRAC^8";
        public const string GetFixedOrder = @"b3s&8ye{FKhlIoeoel./mP=$bl";
        public const string NewFixedOrder = @"3<tdrSwaZacFLBznei!grRAC<5";
        public const string NewFixed = @"6?fgyrwiDeSFLBznei!grRAC<5";
        public const string RoutServer = @"/eC*J5)u1N7itLb8$-8S`L4kfw";
        public const string Disconnect = @"I@?`9P1Eonfmpr]Cxq-ro!i>RT";
    }

    /// <summary>
    /// One connection: reads requests, answers them, and carries pushes for its account.
    /// </summary>
    public class Session
    {
        const string KeyEnd = "s?<";
        const string SidEnd = "&h,";
        const string ParamSep = "G)_";
        const string RowEnd = "+3!";

        readonly Host host;
        readonly State state;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object writeLock = new object();
        string sid = "0";
        User user;
        bool otpPassed;

        /// <summary>The client logged in here (0 before the login, and its one-time code, are done).</summary>
        public long ClientId => user != null && otpPassed ? user.ClientId : 0;

        /// <summary>The username logged in here, upper-cased, or null.</summary>
        public string Username => user?.Username.ToUpperInvariant();

        /// <summary>The account the app last asked about; pushes for it come here.</summary>
        public long AccountId { get; private set; }

        /// <summary>Set by START_MARKET: from then on the market loop streams prices here.</summary>
        public bool Streaming { get; private set; }

        /// <summary>The symbol and period of the last chart asked for; its candles are pushed as they close.</summary>
        public int ChartSymbol { get; private set; }
        public int ChartPeriod { get; private set; }

        /// <summary>The start of that chart's bar the app was last told of (by the market loop).</summary>
        public DateTime ChartBar;

        public bool Closed { get; private set; }

        public Session(Host host, State state, TcpClient client)
        {
            this.host = host;
            this.state = state;
            this.client = client;
            stream = client.GetStream();
        }

        /// <summary>
        /// Reads until the app disconnects, or the session is closed from another thread (the read then
        /// finds the stream closed). Bytes are UTF-8; a row is complete at "+3!".
        /// </summary>
        public void Run()
        {
            var buffer = new byte[65536];
            var pending = new List<byte>();
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(n));
                    // Rows are cut on the bytes of "+3!" before decoding, so a character split
                    // between two reads stays whole.
                    int start = 0;
                    for (int i = 0; i + 2 < pending.Count; i++)
                    {
                        if (pending[i] == '+' && pending[i + 1] == '3' && pending[i + 2] == '!')
                        {
                            Handle(Encoding.UTF8.GetString(pending.GetRange(start, i - start).ToArray()));
                            start = i + 3;
                            i += 2;
                        }
                    }
                    pending.RemoveRange(0, start);
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException || e is InvalidOperationException)
            {
            }
            if (user != null)
                Console.WriteLine("TradingServer: session " + sid + " of " + user.Username + " ended");
            Close();
        }

        public void Close()
        {
            Closed = true;
            Streaming = false;
            client.Close();
        }

        void Handle(string row)
        {
            int keyEnd = row.IndexOf(KeyEnd, StringComparison.Ordinal);
            if (keyEnd < 0)
                return;
            var key = row.Substring(0, keyEnd);
            int first = row.IndexOf(ParamSep, StringComparison.Ordinal);
            var p = first < 0 ? new List<string>() : row.Substring(first + ParamSep.Length).Split(ParamSep).ToList();
            var pushes = new List<Push>();
            try
            {
                Answer(key, p, pushes);
            }
            catch (Exception e) when (!(e is System.IO.IOException))
            {
                // A request too short for its layout (or one this stand-in trips on): it still
                // gets its one reply, so the app's queue moves on.
                Console.Error.WriteLine("TradingServer: bad request " + key + ": " + e.Message);
                Send(Rows(Tokens.NoRows, null));
            }
            foreach (var push in pushes)
                host.Publish(push);
        }

        /// <summary>
        /// One reply per request, computed by State from its own records.
        /// </summary>
        void Answer(string key, List<string> p, List<Push> pushes)
        {
            if (key != Tokens.Login && (user == null || (!otpPassed && key != Tokens.SubmitOtp && key != Tokens.SendOtp)))
            {
                Console.Error.WriteLine(user == null ? "TradingServer: request before login" : "TradingServer: request before the login code");
                Send(Rows(Tokens.NoRows, null));
                return;
            }
            switch (key)
            {
                case Tokens.Login:
                    user = state.FindUser(p[0], p[1]);
                    if (user == null)
                    {
                        Reply(new List<string> { "-207" });
                        return;
                    }
                    sid = state.NewSid().ToString(CultureInfo.InvariantCulture);
                    otpPassed = !user.Otp;
                    Console.WriteLine("TradingServer: session " + sid + " logged in as " + user.Username);
                    if (user.Otp)
                        state.NewOtp(user);
                    Reply(state.LoginRow(user, long.Parse(sid, CultureInfo.InvariantCulture)));
                    return;
                case Tokens.SubmitOtp:
                {
                    // The login reply's layout again, field 36 saying whether the code was right.
                    var row = state.LoginRow(user, long.Parse(sid, CultureInfo.InvariantCulture));
                    otpPassed = otpPassed || state.CheckOtp(user, p[0]);
                    row[36] = otpPassed ? "1" : "0";
                    Reply(row);
                    return;
                }
                case Tokens.SendOtp:
                    state.NewOtp(user);
                    Reply(new List<string> { "1" });
                    return;
                case Tokens.ChangePassword:
                    Reply(new List<string> { state.ChangePassword(user, p[2], p[3]) });
                    return;
                case Tokens.GetPrivs:
                    List(state.Privs(Long(p[0])));
                    return;
                case Tokens.GetSymbolHistoryScroll:
                {
                    var bars = state.ScrollHistory(Int(p[0]), Int(p[1]), p[2], p[3]);
                    if (bars == null)
                        Send(Rows(Tokens.NoRows, null));
                    else
                        Reply(bars);
                    return;
                }
                case Tokens.AcceptTerms:
                    state.AcceptTerms(user.ClientId);
                    Reply(new List<string> { "1" });
                    return;
                case Tokens.GetAccounts:
                    List(state.Accounts(user.ClientId));
                    return;
                case Tokens.GetAllSymbols:
                    List(state.Symbols());
                    return;
                case Tokens.GetAccountComplementData:
                    AccountId = Long(p[1]);
                    Reply(state.Complement(Long(p[0]), AccountId));
                    return;
                case Tokens.GetUnits:
                    List(state.Units());
                    return;
                case Tokens.GetSummaries:
                    AccountId = Long(p[1]);
                    Reply(state.Summary(Long(p[0]), AccountId));
                    return;
                case Tokens.GetOpenPos:
                    AccountId = Long(p[1]);
                    List(state.OpenPositions(AccountId));
                    return;
                case Tokens.GetPendingOrders:
                    AccountId = Long(p[1]);
                    List(state.PendingOrders(AccountId));
                    return;
                case Tokens.GetDepartments:
                    List(state.Departments());
                    return;
                case Tokens.GetNewsHeadlines:
                    List(state.NewsHeadlines());
                    return;
                case Tokens.GetNewsBody:
                    Reply(state.NewsBody(p[0]));
                    return;
                case Tokens.GetAllMails:
                    List(state.Mails(user.ClientId));
                    return;
                case Tokens.GetMail:
                    Reply(state.MailBody(user.ClientId, p[2]));
                    return;
                case Tokens.DeleteMail:
                    Reply(state.DeleteMail(user.ClientId, p[2]));
                    return;
                case Tokens.SendMailToUn:
                    Reply(state.SendMailToUsers(user, p[3], p[4], p[5], pushes));
                    return;
                case Tokens.SendMailToDep:
                    Reply(state.SendMailToDepartments(user, p[2], p[3], p[4]));
                    return;
                case Tokens.GetAllAlerts:
                    AccountId = Long(p[1]);
                    List(state.Alerts(AccountId));
                    return;
                case Tokens.NewAlert:
                    Reply(state.NewAlert(Long(p[1]), Int(p[2]), Int(p[3]), State.Dec(p[4]), p.Count > 5 ? Int(p[5]) : 0, pushes));
                    return;
                case Tokens.UpdateAlert:
                    Reply(state.UpdateAlert(Long(p[1]), Long(p[2]), Int(p[3]), Int(p[4]), State.Dec(p[5]), p[6] == "1", Int(p[7])));
                    return;
                case Tokens.DeleteAlert:
                    Reply(state.DeleteAlert(Long(p[1]), Long(p[2])));
                    return;
                case Tokens.GetDeliveryItems:
                    List(state.DeliveryItems(Int(p[0])));
                    return;
                case Tokens.GetAllDeliveryItem:
                    List(state.AllDeliveryItems());
                    return;
                case Tokens.GetSymDelItem:
                    List(state.SymbolDeliveryItems(Int(p[0])));
                    return;
                case Tokens.GetAllProvider:
                    List(state.Providers());
                    return;
                case Tokens.GetFixedOrder:
                    List(state.FixedOrders(Long(p[1])));
                    return;
                case Tokens.NewFixedOrder:
                    Reply(state.NewFixedOrder(Long(p[1]), Int(p[2]), State.Dec(p[3]), p[9], pushes));
                    return;
                case Tokens.SentDelivery:
                    // p[13] is the position (0: the net position of the symbol p[2]), or with p[17] "1" the fixing order, delivered from.
                    Reply(new List<string> { state.Deliver(Long(p[1]), Long(p[13]), State.Dec(p[4]), p[12], Long(p[14]), p[11], pushes, p[17] == "1", Int(p[2])).ToString(CultureInfo.InvariantCulture) });
                    return;
                case Tokens.AcceptOrder:
                    Reply(state.AcceptRequote(Long(p[1]), Long(p[2]), pushes));
                    return;
                case Tokens.RejectOrder:
                    Reply(state.RejectRequote(Long(p[1]), Long(p[2])));
                    return;
                case Tokens.GetStmtAccounts:
                    Reply(state.StatementSummary(Long(p[0]), Long(p[1]), p[2], p[3]));
                    return;
                case Tokens.GetStmtAccTrans:
                    List(state.StatementTransactions(Long(p[1]), p[2], p[3]));
                    return;
                case Tokens.GetStmtAccPos:
                    List(state.StatementPositions(Long(p[1]), p[3]));
                    return;
                case Tokens.OnlinePaymentTrans:
                {
                    // Booked only for a gateway order that is paid and not yet booked; the
                    // description ends with the gateway's order reference.
                    const string prefix = "Online Payment-";
                    var reference = p[3].StartsWith(prefix, StringComparison.Ordinal) ? p[3].Substring(prefix.Length) : "";
                    var amount = State.Dec(p[2]);
                    long booked = host.Gateway.TakeForBooking(reference, amount) ? state.BookDeposit(Long(p[0]), Long(p[1]), amount, p[3], pushes) : -1;
                    Reply(new List<string> { booked.ToString(CultureInfo.InvariantCulture) });
                    return;
                }
                case Tokens.StartMarket:
                    Send(Rows(Tokens.NoRows, null));
                    Streaming = true;
                    return;
                case Tokens.NewOrder:
                    if (p[10] == "DeliveryFromMobileLite")
                    {
                        // The cart's delivery of a position (p[12] the pieces, p[13] the position).
                        var id = state.Deliver(Long(p[1]), Long(p[13]), State.Dec(p[4]), p[12], Long(p[14]), p[11], pushes);
                        Reply(id > 0 ? new List<string> { id.ToString(CultureInfo.InvariantCulture), "2", state.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), p[4], "1", "", p[2], p[10] }
                            : new List<string> { id.ToString(CultureInfo.InvariantCulture), "0" });
                        return;
                    }
                    Reply(state.NewOrder(Long(p[1]), Int(p[2]), Int(p[3]), State.Dec(p[4]), p[11], pushes, State.Dec(p[5])));
                    return;
                case Tokens.NewLimitOrder:
                    Reply(state.NewLimit(Long(p[1]), Int(p[2]), Int(p[5]), State.Dec(p[3]), State.Dec(p[4]), p[6], p[7], p[14], pushes));
                    return;
                case Tokens.UpdateLimitOrder:
                    Reply(state.UpdateLimit(Long(p[1]), Long(p[2]), State.Dec(p[4]), State.Dec(p[10]), p[6], p[7], pushes));
                    return;
                case Tokens.DeleteLimitOrder:
                    Reply(state.DeleteOrders(Long(p[1]), p[2], "LO", pushes));
                    return;
                case Tokens.NewSlTp:
                    Reply(state.NewSlTp(Long(p[1]), Long(p[2]), State.Dec(p[4]), p[5], p[6], pushes));
                    return;
                case Tokens.UpdateSlTpOrder:
                    Reply(state.UpdateSlTp(Long(p[1]), Long(p[2]), State.Dec(p[4]), p[6], p[7], sid, pushes));
                    return;
                case Tokens.DeleteSlTpOrder:
                    Reply(state.DeleteOrders(Long(p[1]), p[2], "ST", pushes));
                    return;
                case Tokens.ClosePosOrder:
                    Reply(state.Close(Long(p[1]), p[2], p[6], pushes));
                    return;
                case Tokens.CloseHedge:
                {
                    // p[2], p[3] and p[4] are comma lists, one entry per pair (buy ticket, sell ticket,
                    // amount); the reply lists the results, the first and the second tickets pair by pair.
                    var pairs = p[2].Split(',').Select((t, i) => state.CloseHedge(Long(p[1]), Long(t), Long(p[3].Split(',')[i]), State.Dec(p[4].Split(',')[i]), pushes)).ToList();
                    Reply(Enumerable.Range(0, 3).Select(c => string.Join(",", pairs.Select(r => r[c]))).ToList());
                    return;
                }
                case Tokens.GetAccountHistory:
                    List(state.History(Long(p[1]), p[3], p.Count > 4 ? p[4] : "", p.Count > 5 ? p[5] : ""));
                    return;
                case Tokens.GetChartData:
                    ChartSymbol = Int(p[0]);
                    ChartPeriod = Int(p[1]);
                    ChartBar = default;
                    Reply(state.Chart(ChartSymbol, ChartPeriod, p[2], p[3]));
                    return;
                case Tokens.GetSymbolHalfTick:
                    Reply(state.HalfTick(Int(p[0]), Int(p[1])));
                    return;
                default:
                    // Asked for something this stand-in does not keep: an empty answer, so the
                    // app's one-at-a-time queue is not left waiting.
                    Console.Error.WriteLine("TradingServer: no answer kept for " + key);
                    Send(Rows(Tokens.NoRows, null));
                    return;
            }
        }

        /// <summary>A single RESULT row.</summary>
        void Reply(List<string> p)
        {
            Send(Rows(Tokens.Result, p));
        }

        /// <summary>
        /// A list: RESULT_COUNT then one RESULT row per record (a row index, then the record),
        /// or NO_ROWS without parameters when it is empty (a count of 0 would never end).
        /// </summary>
        void List(List<string> records)
        {
            if (records.Count == 0)
            {
                Send(Rows(Tokens.NoRows, null));
                return;
            }
            var sb = new StringBuilder(Rows(Tokens.ResultCount, new List<string> { records.Count.ToString(CultureInfo.InvariantCulture) }));
            for (int i = 0; i < records.Count; i++)
                sb.Append(Rows(Tokens.Result, new List<string> { i.ToString(CultureInfo.InvariantCulture), records[i] }));
            Send(sb.ToString());
        }

        /// <summary>
        /// One row: key, "s?&lt;", the session id, "&amp;h,", "G)_" before each parameter, "+3!".
        /// </summary>
        public string Rows(string token, List<string> p)
        {
            var sb = new StringBuilder(token).Append(KeyEnd).Append(sid).Append(SidEnd);
            if (p != null)
                foreach (var x in p)
                    sb.Append(ParamSep).Append(x);
            return sb.Append(RowEnd).ToString();
        }

        /// <summary>
        /// Writes whole rows in one go; pushes from the market loop never split a reply.
        /// </summary>
        public void Send(string rows)
        {
            var bytes = Encoding.UTF8.GetBytes(rows);
            lock (writeLock)
            {
                if (Closed)
                    return;
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException || e is InvalidOperationException)
                {
                    Close();
                }
            }
        }

        static long Long(string text) => long.Parse(text.Trim(), CultureInfo.InvariantCulture);

        static int Int(string text) => int.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }
}
