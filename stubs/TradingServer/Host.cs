// Stand-in for the broker's trading server and its web services (the app's ClientSession talks to
// it over TCP, and fetches the broker list from it over HTTP). It listens on 127.0.0.1 only: the
// TCP port takes the app's sessions, the HTTP port serves the broker list. A market loop moves the
// prices and pushes them, with the time, highs and lows, candles and the handshake, to every
// session that has asked for START_MARKET.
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

        public int TcpPort { get; }

        public int HttpPort => http.Port;

        Host(int tcpPort, int httpPort, string dataFilePath)
        {
            State = new State(dataFilePath);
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
        /// candles that closed, the candle of the chart each session shows, TIME_TOKEN and the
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
                        var candle = State.Candle(s.ChartSymbol, s.ChartPeriod);
                        if (candle != null)
                            s.Send(s.Rows(Tokens.NewServerTick, candle));
                    }
                    s.Send(s.Rows(Tokens.Time, new List<string> { step.Time }));
                }
                foreach (var push in step.Pushes)
                    Publish(push);
                if ((DateTime.UtcNow - lastShake).TotalMilliseconds >= State.Data.HandshakeMs)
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
        /// Sends a push to every session that shows its account.
        /// </summary>
        public void Publish(Push push)
        {
            List<Session> targets;
            lock (sessions)
                targets = sessions.Where(s => s.AccountId == push.AccountId && !s.Closed).ToList();
            foreach (var s in targets)
                s.Send(s.Rows(push.Token, push.Params));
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
