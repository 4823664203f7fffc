// Stand-in for the broker's web services: a small HTTP/1.1 responder on 127.0.0.1. GET /servers
// answers the broker list, the <servers> XML that the app reads with XmlSerializer
// (Responses/Server.BrokerList.cs), every entry pointing at this server. GET
// /webservice.svc/CreateDemoAccount opens a demo account (ClientService.CreateDemoAccount).
// GET /open-account is the account-opening page a broker entry may name (CreateRealAccountURL
// "/open-account" in the data file). GET /news/<feed> serves the market-news feeds built from
// the news items, in the format each news page parses (Views/NewNews), and /news/item/<id> the
// article. /gateway/... is the card gateway (Gateway.cs): access token, orders, order status,
// the payment page. /CompaniesLogo/<broker>.png is a broker's logo (a blank placeholder image).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace TradingServer
{
    public class Http : IDisposable
    {
        readonly TcpListener listener;
        readonly Host host;

        public int Port { get; }

        public Http(int port, Host host)
        {
            this.host = host;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Start()
        {
            new Thread(Accept) { IsBackground = true, Name = "TradingServer http" }.Start();
        }

        void Accept()
        {
            while (true)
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
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads one request (its head, and its body by Content-Length), answers it and closes
        /// the connection.
        /// </summary>
        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var data = new List<byte>();
                    var buffer = new byte[4096];
                    int n, headEnd;
                    while ((headEnd = HeadEnd(data)) < 0 && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        data.AddRange(buffer.Take(n));
                    if (headEnd < 0)
                        return;
                    var lines = Encoding.ASCII.GetString(data.GetRange(0, headEnd).ToArray()).Split("\r\n");
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in lines.Skip(1).Where(x => x.Contains(':')))
                        headers[h.Substring(0, h.IndexOf(':')).Trim()] = h.Substring(h.IndexOf(':') + 1).Trim();
                    int length = headers.TryGetValue("Content-Length", out var cl) && int.TryParse(cl, out var l) ? l : 0;
                    while (data.Count < headEnd + 4 + length && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        data.AddRange(buffer.Take(n));
                    var content = Encoding.UTF8.GetString(data.Skip(headEnd + 4).Take(length).ToArray());
                    var line = lines[0].Split(' ');
                    var target = line.Length > 1 ? line[1] : "";
                    var path = target.Split('?')[0];
                    var query = Query(target.Contains('?') ? target.Substring(target.IndexOf('?') + 1) : "");
                    int status = 200;
                    string type = "text/xml; charset=utf-8", body = "";
                    byte[] raw = null;
                    if (line[0] == "GET" && path.TrimEnd('/') == "/servers")
                        body = Servers();
                    else if (line[0] == "GET" && path.EndsWith("/CreateDemoAccount", StringComparison.Ordinal))
                    {
                        type = "application/json; charset=utf-8";
                        body = CreateDemo(query, ref status);
                    }
                    else if (line[0] == "GET" && path == "/open-account")
                    {
                        type = "text/html; charset=utf-8";
                        body = "<html><head><title>Open a live account</title></head><body><h1>Open a live account</h1>"
                            + "<p>Bring an identity document to any branch, or write to the broker.</p></body></html>";
                    }
                    else if (line[0] == "GET" && path.StartsWith("/news/", StringComparison.Ordinal))
                        body = News(path.Substring("/news/".Length), ref status, ref type);
                    else if (line[0] == "GET" && path.StartsWith("/CompaniesLogo/", StringComparison.Ordinal) && path.EndsWith(".png", StringComparison.Ordinal))
                    {
                        type = "image/png";
                        raw = BlankPng(240, 90);
                    }
                    else if (path.StartsWith("/gateway/", StringComparison.Ordinal))
                    {
                        type = "application/json; charset=utf-8";
                        body = Pay(line[0], path.Substring("/gateway".Length), headers, content, ref status, ref type);
                    }
                    else
                        status = 404;
                    if (status == 404)
                    {
                        type = "text/plain";
                        body = "Not found";
                    }
                    var bytes = status == 404 || raw == null ? Encoding.UTF8.GetBytes(body) : raw;
                    var answer = "HTTP/1.1 " + status + " " + Reason(status) + "\r\nContent-Type: " + type
                        + "\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(answer));
                    stream.Write(bytes);
                }
                catch (Exception e) when (e is System.IO.IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// The broker list: each broker of the data file with its attributes, every text attribute
        /// the app reads empty where the broker has none, ip, port and
        /// domainHostedUrl set to this server, isNewDelivery false unless the file says so, a
        /// CreateRealAccountURL that starts with "/" on this server, and the gateway of this
        /// server as OnlinePaymentURL where OnlinePayment is on.
        /// </summary>
        string Servers()
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<servers>\n");
            foreach (var broker in host.State.Data.Brokers)
            {
                var attributes = new Dictionary<string, string>();
                foreach (var pair in broker)
                    attributes[pair.Key] = Text(pair.Value);
                foreach (var name in new[] { "address1", "site", "email", "phoneNumber", "facebook", "twitter", "linkedin", "youtube", "OnlinePaymentURL",
                    "OnlinePaymentAction", "OnlinePaymentCurrencyCode", "OnlinePaymentOutletReference", "OnlinePaymentAPIKey", "WhatsNew", "CreateRealAccountURL" })
                    if (!attributes.ContainsKey(name))
                        attributes[name] = "";
                attributes["ip"] = "127.0.0.1";
                attributes["port"] = host.TcpPort.ToString();
                attributes["domainHostedUrl"] = "http://127.0.0.1:" + Port + "/";
                if (!attributes.ContainsKey("isNewDelivery"))
                    attributes["isNewDelivery"] = "false";
                if (attributes.TryGetValue("CreateRealAccountURL", out var open) && open.StartsWith("/", StringComparison.Ordinal))
                    attributes["CreateRealAccountURL"] = "http://127.0.0.1:" + Port + open;
                if (attributes.TryGetValue("OnlinePayment", out var pay) && pay == "true")
                    attributes["OnlinePaymentURL"] = "http://127.0.0.1:" + Port + "/gateway";
                sb.Append("  <server");
                foreach (var pair in attributes)
                    sb.Append(' ').Append(pair.Key).Append("=\"").Append(SecurityElement.Escape(pair.Value)).Append('"');
                sb.Append(" />\n");
            }
            return sb.Append("</servers>\n").ToString();
        }

        /// <summary>A value of the data file as an XML attribute; booleans as "true"/"false".</summary>
        static string Text(object value)
        {
            if (value is JsonElement e)
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    case JsonValueKind.String: return e.GetString();
                    case JsonValueKind.Null: return "";
                    default: return e.GetRawText();
                }
            }
            return value?.ToString() ?? "";
        }

        /// <summary>A white RGB image as PNG: signature, IHDR, the zlib-packed rows, IEND.</summary>
        static byte[] BlankPng(int width, int height)
        {
            var rows = new byte[height * (1 + width * 3)];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = (byte)(i % (1 + width * 3) == 0 ? 0 : 255);
            var packed = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(packed, System.IO.Compression.CompressionLevel.Optimal, true))
                z.Write(rows);
            var head = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(4), height);
            head[8] = 8;
            head[9] = 2;
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", head);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>One PNG chunk: length, type, data, and the CRC-32 of type and data.</summary>
        static void Chunk(System.IO.Stream png, string name, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(name).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            var number = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(typed);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }

        static int HeadEnd(List<byte> data)
        {
            for (int i = 0; i + 3 < data.Count; i++)
                if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                    return i;
            return -1;
        }

        static Dictionary<string, string> Query(string query)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split('&').Where(x => x != ""))
            {
                var kv = pair.Split('=', 2);
                d[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            return d;
        }

        static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 201: return "Created";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                default: return "Not Found";
            }
        }

        /// <summary>
        /// The demo-account web service: {"d": "&lt;the new account as JSON&gt;"}, or 400 with the
        /// reason for a missing name or a bad deposit.
        /// </summary>
        string CreateDemo(Dictionary<string, string> query, ref int status)
        {
            string Get(string key) => query.TryGetValue(key, out var v) ? v : "";
            var user = host.State.CreateDemo(Get("fname"), Get("tel"), Get("email"), Get("deposit"), out var account, out var error);
            if (user == null)
            {
                status = 400;
                return JsonSerializer.Serialize(new Dictionary<string, string> { ["error"] = error });
            }
            var d = JsonSerializer.Serialize(new Dictionary<string, object> { ["UserName"] = user.Username, ["AccountId"] = account.Id, ["ClientId"] = user.ClientId });
            return JsonSerializer.Serialize(new Dictionary<string, string> { ["d"] = d });
        }

        /// <summary>
        /// A market-news feed by name, built from the news items: bloomberg as a news sitemap,
        /// the others as RSS 2.0 (rttnews with its description inside a div and a link); or
        /// "item/&lt;id&gt;", the article as a page.
        /// </summary>
        string News(string name, ref int status, ref string type)
        {
            var items = host.State.NewsItems();
            var root = "http://127.0.0.1:" + Port + "/news/";
            string Esc(string x) => SecurityElement.Escape(x ?? "");
            DateTime Time(Data.NewsItem n) => DateTime.TryParseExact(n.Time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : DateTime.MinValue;
            if (name.StartsWith("item/", StringComparison.Ordinal))
            {
                var n = items.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == name.Substring(5));
                if (n == null)
                {
                    status = 404;
                    return "";
                }
                type = "text/html; charset=utf-8";
                return "<html><head><title>" + Esc(n.Title) + "</title></head><body><h1>" + Esc(n.Title) + "</h1><p>" + Esc(n.Time) + "</p><p>" + Esc(n.Body) + "</p></body></html>";
            }
            var feeds = new[] { "bloomberg", "dailyfx", "rttnews", "forexliveorders", "rssworldnews", "dailyforex", "forexlivenews" };
            if (!feeds.Contains(name))
            {
                status = 404;
                return "";
            }
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            if (name == "bloomberg")
            {
                sb.Append("<urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\" xmlns:news=\"http://www.google.com/schemas/sitemap-news/0.9\">\n");
                foreach (var n in items)
                    sb.Append("  <url><loc>").Append(root).Append("item/").Append(n.Id).Append("</loc><news:news><news:publication><news:name>GarmeNix</news:name>")
                        .Append("<news:language>en</news:language></news:publication><news:publication_date>").Append(Time(n).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture))
                        .Append("</news:publication_date><news:title>").Append(Esc(n.Title)).Append("</news:title></news:news></url>\n");
                return sb.Append("</urlset>\n").ToString();
            }
            sb.Append("<rss version=\"2.0\">\n  <channel>\n    <title>").Append(name).Append("</title>\n    <link>").Append(root).Append(name)
                .Append("</link>\n    <description>GarmeNix news</description>\n");
            foreach (var n in items)
            {
                var link = root + "item/" + n.Id.ToString(CultureInfo.InvariantCulture);
                sb.Append("    <item><title>").Append(Esc(n.Title)).Append("</title><link>").Append(link).Append("</link><guid isPermaLink=\"true\">").Append(link)
                    .Append("</guid><pubDate>").Append(Time(n).ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture)).Append(" GMT</pubDate><description>");
                if (name == "rttnews")
                    sb.Append("<div><a href=\"").Append(link).Append("\">").Append(Esc(n.Body)).Append("</a></div>");
                else
                    sb.Append(Esc(n.Body));
                sb.Append("</description></item>\n");
            }
            return sb.Append("  </channel>\n</rss>\n").ToString();
        }

        /// <summary>
        /// The card gateway: POST /identity/auth/access-token (an API key in Authorization) gives
        /// access_token; POST /transactions/outlets/{outlet}/orders (Bearer token, the order JSON)
        /// answers 201 with reference and _links.payment.href; GET .../orders/{reference} answers
        /// _embedded.payment[0].state; GET /pay/{reference} is the payment page.
        /// </summary>
        string Pay(string method, string path, Dictionary<string, string> headers, string content, ref int status, ref string type)
        {
            headers.TryGetValue("Authorization", out var authorization);
            var parts = path.Trim('/').Split('/');
            if (method == "POST" && path.EndsWith("/identity/auth/access-token", StringComparison.Ordinal))
            {
                var token = host.Gateway.NewToken(authorization);
                if (token == null)
                {
                    status = 401;
                    return "{\"message\":\"No API key\"}";
                }
                return JsonSerializer.Serialize(new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 300 });
            }
            if (method == "GET" && parts.Length == 2 && parts[0] == "pay")
            {
                type = "text/html; charset=utf-8";
                return "<html><body><h1>Card payment</h1><p>Order " + SecurityElement.Escape(parts[1]) + "</p></body></html>";
            }
            int at = Array.IndexOf(parts, "transactions");
            if (at < 0 || parts.Length < at + 4 || parts[at + 1] != "outlets" || parts[at + 3] != "orders")
            {
                status = 404;
                return "";
            }
            if (!host.Gateway.Authorized(authorization))
            {
                status = 401;
                return "{\"message\":\"Not authorized\"}";
            }
            if (method == "POST" && parts.Length == at + 4)
            {
                var reference = host.Gateway.Create(parts[at + 2], content);
                if (reference == null)
                {
                    status = 400;
                    return "{\"message\":\"Invalid order\"}";
                }
                status = 201;
                return JsonSerializer.Serialize(new Dictionary<string, object> { ["reference"] = reference,
                    ["_links"] = new Dictionary<string, object> { ["payment"] = new Dictionary<string, string> { ["href"] = "http://127.0.0.1:" + Port + "/gateway/pay/" + reference } } });
            }
            if (method == "GET" && parts.Length == at + 5)
            {
                var state = host.Gateway.WaitState(parts[at + 4], 500);
                if (state == null)
                {
                    status = 404;
                    return "";
                }
                return JsonSerializer.Serialize(new Dictionary<string, object> { ["reference"] = parts[at + 4],
                    ["_embedded"] = new Dictionary<string, object> { ["payment"] = new[] { new Dictionary<string, string> { ["state"] = state } } } });
            }
            status = 404;
            return "";
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
