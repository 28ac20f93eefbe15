// Stand-in for the outside servers SolneTra calls, on one loopback port: HMRC's MTD VAT API and OAuth
// (HmrcStandIn), SendGrid's v3 mail send (SendGridStandIn), AWS DynamoDB's JSON 1.0 API (DynamoDbStandIn)
// and the connectivity probe SolneTraFunctions.IsConnectedToInternet opens (GET /generate_204 answers 204).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolneTra.StandIn
{
    /// <summary>One answer: status, body and extra headers.</summary>
    public sealed class Reply
    {
        public Reply(int status, string body = null, string contentType = "application/json")
        {
            Status = status; Body = body; ContentType = contentType;
        }

        public int Status { get; }
        public string Body { get; }
        public string ContentType { get; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
    }

    /// <summary>The server: start it, point the program's settings at BaseAddress, seed and read its parts.</summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public StandInServer(int port = 0, string hmrcClientId = "solnetra-client", string hmrcClientSecret = "solnetra-secret", string sendGridApiKey = "SG.solnetra")
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = $"http://127.0.0.1:{port}/";
            Hmrc = new HmrcStandIn(hmrcClientId, hmrcClientSecret);
            SendGrid = new SendGridStandIn(sendGridApiKey);
            DynamoDb = new DynamoDbStandIn();
            // The tables the program's AWS account holds (NotificationService writes them).
            DynamoDb.CreateTable("UserTaCAccepted", "Id");
            DynamoDb.CreateTable("Clients", "Id", "DatabaseId-index:DatabaseId");
            DynamoDb.CreateTable("TelemetryData", "Id");
            listener.Prefixes.Add(BaseAddress);
        }

        /// <summary>e.g. http://127.0.0.1:5000/ (ends with a slash).</summary>
        public string BaseAddress { get; }
        public HmrcStandIn Hmrc { get; }
        public SendGridStandIn SendGrid { get; }
        public DynamoDbStandIn DynamoDb { get; }

        /// <summary>The appSettings that point the program at this server.</summary>
        public Dictionary<string, string> Settings => new Dictionary<string, string>
        {
            ["HmrcApiUrl"] = BaseAddress,
            ["ConnectivityProbeUrl"] = BaseAddress + "generate_204",
            ["DynamoDbUrl"] = BaseAddress,
            ["SendGridUrl"] = BaseAddress.TrimEnd('/'),
        };

        public StandInServer Start()
        {
            listener.Start();
            Task.Run(ListenAsync);
            return this;
        }

        public void Dispose()
        {
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var path = request.Url.AbsolutePath;
                // All the outside services share this one loopback address over plain http, so
                // requests are told apart only here: the probe path first, then any request
                // carrying X-Amz-Target (the header the real DynamoDB JSON API also uses) goes to
                // the DynamoDB part whatever its path, then /v3/ paths go to SendGrid, and every
                // other path goes to the HMRC part.
                if (path == "/generate_204") reply = new Reply(204);
                else if (request.Headers["X-Amz-Target"] != null) reply = DynamoDb.Handle(request.Headers["X-Amz-Target"], body);
                else if (path.StartsWith("/v3/")) reply = SendGrid.Handle(request, path, body);
                else reply = Hmrc.Handle(request, path, body);
            }
            catch (Exception ex)
            {
                // Any exception thrown by a part comes back as a 500 with this JSON body, with
                // double quotes in the message turned into single quotes so the body stays valid
                // JSON.
                reply = new Reply(500, "{\"code\":\"INTERNAL_SERVER_ERROR\",\"message\":\"" + ex.Message.Replace("\"", "'") + "\"}");
            }

            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                foreach (var header in reply.Headers)
                {
                    if (header.Key == "Location") response.RedirectLocation = header.Value;
                    else response.AddHeader(header.Key, header.Value);
                }
                if (reply.Body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(reply.Body);
                    response.ContentType = reply.ContentType;
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>A query string or form body (application/x-www-form-urlencoded) as name/value pairs.</summary>
        internal static System.Collections.Specialized.NameValueCollection ParseForm(string text)
        {
            var pairs = new System.Collections.Specialized.NameValueCollection();
            foreach (var pair in (text ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                pairs.Add(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : "");
            }
            return pairs;
        }

        internal static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        /// <summary>mono StandInServer.exe [port [hmrcClientId hmrcClientSecret [sendGridApiKey]]]</summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            using (var server = args.Length >= 4 ? new StandInServer(port, args[1], args[2], args[3])
                : args.Length >= 3 ? new StandInServer(port, args[1], args[2]) : new StandInServer(port))
            {
                server.Start();
                Console.WriteLine("Stand-in server on " + server.BaseAddress + "; appSettings for the program:");
                foreach (var s in server.Settings) Console.WriteLine($"  <add key=\"{s.Key}\" value=\"{s.Value}\" />");
                Console.WriteLine("Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
