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

        /// <summary>The account the app last asked about; pushes for it come here.</summary>
        public long AccountId { get; private set; }

        /// <summary>Set by START_MARKET: from then on the market loop streams prices here.</summary>
        public bool Streaming { get; private set; }

        /// <summary>The symbol and period of the last chart asked for; its candle is pushed on each tick.</summary>
        public int ChartSymbol { get; private set; }
        public int ChartPeriod { get; private set; }

        public bool Closed { get; private set; }

        public Session(Host host, State state, TcpClient client)
        {
            this.host = host;
            this.state = state;
            this.client = client;
            stream = client.GetStream();
        }

        /// <summary>
        /// Reads until the app disconnects. Bytes are UTF-8; a row is complete at "+3!".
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
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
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
            if (key != Tokens.Login && user == null)
            {
                Console.Error.WriteLine("TradingServer: request before login");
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
                    Reply(state.LoginRow(user, long.Parse(sid, CultureInfo.InvariantCulture)));
                    return;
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
                case Tokens.GetAllAlerts:
                case Tokens.GetDeliveryItems:
                    List(new List<string>());
                    return;
                case Tokens.StartMarket:
                    Send(Rows(Tokens.NoRows, null));
                    Streaming = true;
                    return;
                case Tokens.NewOrder:
                    Reply(state.NewOrder(Long(p[1]), Int(p[2]), Int(p[3]), State.Dec(p[4]), p[11], pushes));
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
                    Reply(state.CloseHedge(Long(p[1]), Long(p[2]), Long(p[3]), State.Dec(p[4]), pushes));
                    return;
                case Tokens.GetAccountHistory:
                    List(state.History(Long(p[1]), p[3], p.Count > 4 ? p[4] : "", p.Count > 5 ? p[5] : ""));
                    return;
                case Tokens.GetChartData:
                    ChartSymbol = Int(p[0]);
                    ChartPeriod = Int(p[1]);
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
