// Stand-in for the broker's trading server and its web services (the app's ClientSession talks to
// it over TCP, and fetches the broker list from it over HTTP). It listens on 127.0.0.1 only: the
// TCP port takes the app's sessions, the HTTP port serves the broker list, the demo-account web
// service, the news feeds and the card gateway (Gateway). A market loop moves the prices and
// pushes them, with the time, highs and lows, candles and the handshake, to every session that
// has asked for START_MARKET.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TradingServer
{
    /// <summary>
    /// A running server. <c>Host.Start(0, 0, path)</c> picks free ports, readable from TcpPort and
    /// HttpPort; Dispose stops it.
    /// </summary>
    public class Host : IDisposable
    {
        readonly TcpListener listener;
        readonly Http http;
        readonly List<Session> sessions = new List<Session>();
        readonly CancellationTokenSource stop = new CancellationTokenSource();

        public State State { get; }

        /// <summary>The card-payment gateway; a test sets an order paid with Gateway.SetPaid.</summary>
        public Gateway Gateway { get; }

        public int TcpPort { get; }

        public int HttpPort => http.Port;

        /// <summary>While set, no handshake is pushed (as when the server stalls), so the app's watchdog reconnects.</summary>
        public bool HandshakePaused { get; set; }

        Host(int tcpPort, int httpPort, string dataFilePath)
        {
            State = new State(dataFilePath);
            Gateway = new Gateway(State.Data);
            listener = new TcpListener(IPAddress.Loopback, tcpPort);
            listener.Start();
            TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            http = new Http(httpPort, this);
        }

        /// <summary>
        /// Starts the server on the given ports (0 = any free one) with the data file at
        /// dataFilePath (by default data.json beside the program).
        /// </summary>
        public static Host Start(int tcpPort, int httpPort, string dataFilePath = null)
        {
            var host = new Host(tcpPort, httpPort, dataFilePath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "data.json"));
            new Thread(host.Accept) { IsBackground = true, Name = "TradingServer accept" }.Start();
            new Thread(host.Market) { IsBackground = true, Name = "TradingServer market" }.Start();
            host.http.Start();
            return host;
        }

        void Accept()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                client.NoDelay = true;
                var session = new Session(this, State, client);
                lock (sessions)
                    sessions.Add(session);
                new Thread(() =>
                {
                    session.Run();
                    lock (sessions)
                        sessions.Remove(session);
                }) { IsBackground = true, Name = "TradingServer session" }.Start();
            }
        }

        /// <summary>
        /// Each tick: MARKET_DATA, NEW_HIGH_LOW when a day's high or low moved, the 30-minute
        /// candles that closed, the candles that closed on the chart each session shows, TIME_TOKEN and the
        /// pushes of filled orders; the handshake every HandshakeMs.
        /// </summary>
        void Market()
        {
            var lastShake = DateTime.MinValue;
            while (!stop.Token.WaitHandle.WaitOne(State.Data.TickMs))
            {
                var step = State.Step();
                foreach (var s in Streaming())
                {
                    if (step.MarketData != null)
                        s.Send(s.Rows(Tokens.MarketData, new List<string> { step.MarketData }));
                    if (step.HighLow != null)
                        s.Send(s.Rows(Tokens.NewHighLow, new List<string> { step.HighLow }));
                    foreach (var candle in step.ClosedCandles)
                        s.Send(s.Rows(Tokens.NewServerTick, candle));
                    if (s.ChartPeriod > 0 && s.ChartPeriod != 4 && step.Moved.Contains(s.ChartSymbol))
                    {
                        var candle = State.Candle(s.ChartSymbol, s.ChartPeriod, ref s.ChartBar);
                        if (candle != null)
                            s.Send(s.Rows(Tokens.NewServerTick, candle));
                    }
                    s.Send(s.Rows(Tokens.Time, new List<string> { step.Time }));
                }
                foreach (var push in step.Pushes)
                    Publish(push);
                if (!HandshakePaused && (DateTime.UtcNow - lastShake).TotalMilliseconds >= State.Data.HandshakeMs)
                {
                    lastShake = DateTime.UtcNow;
                    foreach (var s in Streaming())
                        s.Send(s.Rows(Tokens.ConnectHandchake, new List<string> { "1" }));
                }
            }
        }

        List<Session> Streaming()
        {
            lock (sessions)
                return sessions.Where(s => s.Streaming && !s.Closed).ToList();
        }

        /// <summary>
        /// Sends a push to every session that shows its account (or, for a push to a client, that
        /// the client is logged in on; or to every logged-in session).
        /// </summary>
        public void Publish(Push push)
        {
            List<Session> targets;
            lock (sessions)
                targets = sessions.Where(s => !s.Closed && (push.ToAll ? s.ClientId != 0 : push.ClientId != 0 ? s.ClientId == push.ClientId : s.AccountId == push.AccountId)).ToList();
            foreach (var s in targets)
                s.Send(s.Rows(push.Token, push.Params));
        }

        /// <summary>
        /// Publishes a news item now: NEWS goes to every logged-in session, and the feeds carry it.
        /// </summary>
        public void AddNews(string title, string body)
        {
            Publish(State.AddNews(title, body));
        }

        /// <summary>
        /// ROUT_SERVER to every logged-in session: log in again at this server's address.
        /// </summary>
        public void Reroute()
        {
            Publish(new Push { ToAll = true, Token = Tokens.RoutServer, Params = new List<string> { "127.0.0.1", TcpPort.ToString() } });
        }

        /// <summary>
        /// How many open sessions a user is logged in on (past the login code), as the dealer's
        /// session list counts them.
        /// </summary>
        public int SessionsOf(string username)
        {
            lock (sessions)
                return sessions.Count(s => !s.Closed && s.ClientId != 0 && s.Username == (username ?? "").ToUpperInvariant());
        }

        /// <summary>
        /// DISCONNECT to the sessions of a user ("1": another session took the login, else "0"),
        /// then closes them, as the dealer ending a session would.
        /// </summary>
        public void Disconnect(string username, bool otherSession)
        {
            List<Session> targets;
            lock (sessions)
                targets = sessions.Where(s => !s.Closed && s.Username == (username ?? "").ToUpperInvariant()).ToList();
            foreach (var s in targets)
            {
                s.Send(s.Rows(Tokens.Disconnect, new List<string> { otherSession ? "1" : "0" }));
                s.Close();
            }
        }

        /// <summary>
        /// A mail from a department to a user (the desk writing); a session of the user gets
        /// NEW_MAIL. False when the user is unknown.
        /// </summary>
        public bool SendMail(long departmentId, string toUsername, string subject, string body)
        {
            var push = State.MailFromDepartment(departmentId, toUsername, subject, body);
            if (push != null)
                Publish(push);
            return push != null;
        }

        public void Dispose()
        {
            stop.Cancel();
            listener.Stop();
            http.Dispose();
            lock (sessions)
            {
                foreach (var s in sessions)
                    s.Close();
                sessions.Clear();
            }
        }
    }
}
