// Stand-in for the broker's web services: a small HTTP/1.1 responder on 127.0.0.1. GET /servers
// answers the broker list, the <servers> XML that the app reads with XmlSerializer
// (Responses/Server.2.cs), every entry pointing at this server.
using System;
using System.Collections.Generic;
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
        /// Reads one request (its head; a body is not needed by any page served here), answers
        /// it and closes the connection.
        /// </summary>
        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var head = new StringBuilder();
                    var buffer = new byte[4096];
                    int n;
                    while (!head.ToString().Contains("\r\n\r\n") && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        head.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    var line = head.ToString().Split("\r\n")[0].Split(' ');
                    var path = line.Length > 1 ? line[1].Split('?')[0] : "";
                    int status = 200;
                    string type = "text/xml; charset=utf-8", body;
                    if (line[0] == "GET" && path.TrimEnd('/') == "/servers")
                        body = Servers();
                    else
                    {
                        status = 404;
                        type = "text/plain";
                        body = "Not found";
                    }
                    var bytes = Encoding.UTF8.GetBytes(body);
                    var answer = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + type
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
        /// The broker list: each broker of the data file with its attributes, and ip, port,
        /// isNewDelivery and domainHostedUrl set to this server.
        /// </summary>
        string Servers()
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<servers>\n");
            foreach (var broker in host.State.Data.Brokers)
            {
                var attributes = new Dictionary<string, string>();
                foreach (var pair in broker)
                    attributes[pair.Key] = Text(pair.Value);
                attributes["ip"] = "127.0.0.1";
                attributes["port"] = host.TcpPort.ToString();
                attributes["isNewDelivery"] = "false";
                attributes["domainHostedUrl"] = "http://127.0.0.1:" + Port + "/";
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

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
