// Stands in for the web servers the kiosk calls, on this machine:
//  - the portal, http://portal.example/api/action/...: CreateUpdateUsageLog, CreateMediaPlayLog and
//    CreateMMLog are kept; UploadImageVideo keeps the file (served back under /media/NAME); SendEmail
//    and SendSMS go into an outbox for a session the portal knows; GetQRUrl answers the URL of the
//    session's uploaded media (named by its usage log);
//  - usage-sync, http://usage-sync.example/api/action/pushgeneralusagelog ("received");
//  - way-finding, http://portal.kiosk-portal.example/Api/Action/PushWF_UsageLog ("UsageLog received");
//  - the local queue bridge, http://127.0.0.1:8081/queueRabbitMQ, which hands each body on to the
//    RabbitMQ broker, into the queue named by the body's "key" (or "type").
// The outside host names reach it as a proxy (http_proxy=http://127.0.0.1:PORT), so the listener
// takes any host name on its port; it answers only requests from this machine. What it receives is
// kept in memory (Received, Outbox; also GET /portal/received/API and /portal/outbox) and in
// DATA/API.jsonl and DATA/outbox.jsonl, which a later start with the same data folder takes up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;

namespace Portal
{
    public class OutboxMessage
    {
        public string Type { get; set; }
        public string SessionId { get; set; }
        public string To { get; set; }
        public string Url { get; set; }
        public DateTime Time { get; set; }
    }

    public class PortalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Dictionary<string, List<JToken>> received = new Dictionary<string, List<JToken>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, JObject> usageLogs = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        readonly List<OutboxMessage> outbox = new List<OutboxMessage>();
        readonly List<string> refused = new List<string>();
        readonly string amqpUri;

        public Action<string> Log = message => { };
        /// <summary>While set, the server is down for maintenance: every request is answered 503 (and counted in Refused).</summary>
        public bool Unavailable;
        public int Port { get; }
        public int BridgePort { get; }
        public string DataDirectory { get; }
        public string MediaDirectory => Path.Combine(DataDirectory, "media");

        public PortalServer(int port, int bridgePort, string dataDirectory, string amqpUri = "amqp://localhost")
        {
            Port = port;
            BridgePort = bridgePort;
            DataDirectory = Path.GetFullPath(dataDirectory);
            this.amqpUri = amqpUri;
        }

        /// <summary>A loopback port that nothing listens on now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Takes up what an earlier run kept in the data folder, then listens.</summary>
        public void Start()
        {
            Directory.CreateDirectory(MediaDirectory);
            Restore();
            listener.Prefixes.Add(string.Format("http://*:{0}/", Port));
            if (BridgePort != 0)
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", BridgePort));
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "Portal" }.Start();
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        /// <summary>The bodies received by an API (its name as in the URL, any case), oldest first.</summary>
        public IReadOnlyList<JToken> Received(string api)
        {
            lock (gate)
                return received.TryGetValue(api, out var list) ? list.ToList() : new List<JToken>();
        }

        public IReadOnlyList<OutboxMessage> Outbox
        {
            get { lock (gate) return outbox.ToList(); }
        }

        /// <summary>The requests (method and URL) answered 503 while Unavailable.</summary>
        public IReadOnlyList<string> Refused
        {
            get { lock (gate) return refused.ToList(); }
        }

        void Restore()
        {
            lock (gate)
            {
                foreach (string file in Directory.GetFiles(DataDirectory, "*.jsonl"))
                {
                    string api = Path.GetFileNameWithoutExtension(file);
                    foreach (string line in File.ReadAllLines(file).Where(line => line.Trim().Length > 0))
                    {
                        if (api == "outbox")
                        {
                            outbox.Add(JsonConvert.DeserializeObject<OutboxMessage>(line));
                            continue;
                        }
                        var body = JObject.Parse(line)["Body"];
                        if (!received.TryGetValue(api, out var list))
                            received[api] = list = new List<JToken>();
                        list.Add(body);
                        if (api == "createupdateusagelog")
                            usageLogs[(string)body["CustomerIdentifier"]] = (JObject)body;
                    }
                }
            }
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json";
            public byte[] Body;

            public static Reply Json(int status, object body) =>
                new Reply { Status = status, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)) };

            public static Reply Message(int status, string message) => Json(status, new { Message = message });
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address))
                    reply = Reply.Message(403, "Only this machine is served");
                else if (Unavailable)
                {
                    reply = Reply.Message(503, "Down for maintenance");
                    lock (gate)
                        refused.Add(request.HttpMethod + " " + request.RawUrl);
                }
                else
                    reply = Route(request);
            }
            catch (Exception e)
            {
                reply = Reply.Message(500, e.Message);
            }
            Log(string.Format("[Portal] {0} {1} -> {2}", request.HttpMethod, request.RawUrl, reply.Status));
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        Reply Route(HttpListenerRequest request)
        {
            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string path = string.Join("/", segments).ToLowerInvariant();
            if (path.StartsWith("api/action/") && segments.Length == 3)
                return Api(segments[2].ToLowerInvariant(), request);
            if (path == "queuerabbitmq")
                return Post(request, () => Enqueue(ReadText(request)));
            if (path.StartsWith("media/") && segments.Length == 2)
                return Get(request, () => Media(segments[1]));
            if (path == "portal/outbox")
                return Get(request, () => Reply.Json(200, Outbox));
            if (path.StartsWith("portal/received/") && segments.Length == 3)
                return Get(request, () => Reply.Json(200, Received(segments[2])));
            return Reply.Message(404, "No such API");
        }

        Reply Api(string api, HttpListenerRequest request)
        {
            switch (api)
            {
                case "createupdateusagelog":
                    return Post(request, () => Keep(api, ReadJson(request), body =>
                    {
                        string sessionId = (string)body["CustomerIdentifier"];
                        if (string.IsNullOrEmpty(sessionId))
                            return "CustomerIdentifier is missing";
                        usageLogs[sessionId] = (JObject)body;
                        return null;
                    }, "received"));
                case "createmediaplaylog":
                case "createmmlog":
                    return Post(request, () => Keep(api, ReadJson(request), body => body is JObject ? null : "An object is expected", "received"));
                case "pushgeneralusagelog":
                    return Post(request, () => Keep(api, ReadJson(request), body => body is JArray ? null : "A list is expected", "received"));
                case "pushwf_usagelog":
                    return Post(request, () => Keep(api, ReadJson(request), body => body is JArray ? null : "A list is expected", "UsageLog received"));
                case "uploadimagevideo":
                    return Post(request, () => Upload(request));
                case "sendemail":
                    return Get(request, () => Send(request, "Email", "emailAddress"));
                case "sendsms":
                    return Get(request, () => Send(request, "SMS", "to"));
                case "getqrurl":
                    return Get(request, () =>
                    {
                        string sessionId = request.QueryString["sessionId"];
                        string url;
                        lock (gate)
                            url = MediaUrl(sessionId, request.UserHostName);
                        return url == null
                            ? Reply.Message(404, "No uploaded media for the session")
                            : Reply.Json(200, url);
                    });
                default:
                    return Reply.Message(404, "No such API");
            }
        }

        static Reply Post(HttpListenerRequest request, Func<Reply> handle) =>
            request.HttpMethod == "POST" ? handle() : Reply.Message(405, "POST expected");

        static Reply Get(HttpListenerRequest request, Func<Reply> handle) =>
            request.HttpMethod == "GET" ? handle() : Reply.Message(405, "GET expected");

        static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static JToken ReadJson(HttpListenerRequest request)
        {
            try
            {
                return JToken.Parse(ReadText(request));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>Keeps a body that the check (null: fine, else the fault) accepts.</summary>
        Reply Keep(string api, JToken body, Func<JToken, string> check, string answer)
        {
            if (body == null)
                return Reply.Message(400, "The body is not JSON");
            lock (gate)
            {
                string fault = check(body);
                if (fault != null)
                    return Reply.Message(400, fault);
                Record(api, body);
            }
            return Reply.Message(200, answer);
        }

        void Record(string api, JToken body)
        {
            if (!received.TryGetValue(api, out var list))
                received[api] = list = new List<JToken>();
            list.Add(body);
            File.AppendAllText(Path.Combine(DataDirectory, api + ".jsonl"),
                new JObject { ["Time"] = DateTime.Now, ["Body"] = body }.ToString(Formatting.None) + "\n");
        }

        Reply Upload(HttpListenerRequest request)
        {
            byte[] content;
            string fileName = ReadMultipartFile(request, "media", out content);
            if (fileName == null)
                return Reply.Message(400, "No media file in the form");
            fileName = Path.GetFileName(fileName);
            lock (gate)
            {
                File.WriteAllBytes(Path.Combine(MediaDirectory, fileName), content);
                Record("uploadimagevideo", new JObject { ["Name"] = fileName, ["Length"] = content.Length });
            }
            return Reply.Message(200, "received");
        }

        /// <summary>The file of a multipart/form-data field, or null.</summary>
        static string ReadMultipartFile(HttpListenerRequest request, string field, out byte[] content)
        {
            content = null;
            string contentType = request.ContentType ?? "";
            int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
                return null;
            string boundary = "--" + contentType.Substring(at + 9).Split(';')[0].Trim().Trim('"');
            var latin1 = Encoding.GetEncoding("iso-8859-1");
            string body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = latin1.GetString(buffer.ToArray());
            }
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                    continue;
                string headers = part.Substring(0, headerEnd);
                if (headers.IndexOf("name=\"" + field + "\"", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                int nameAt = headers.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                if (nameAt < 0)
                    continue;
                nameAt += 10;
                string fileName = headers.Substring(nameAt, headers.IndexOf('"', nameAt) - nameAt);
                string data = part.Substring(headerEnd + 4);
                if (data.EndsWith("\r\n"))
                    data = data.Substring(0, data.Length - 2);
                content = latin1.GetBytes(data);
                return fileName;
            }
            return null;
        }

        Reply Media(string name)
        {
            string path = Path.Combine(MediaDirectory, Path.GetFileName(name));
            if (!File.Exists(path))
                return Reply.Message(404, "No such media");
            return new Reply { ContentType = "application/octet-stream", Body = File.ReadAllBytes(path) };
        }

        /// <summary>The URL of the first of the session's media (as its usage log names them) that was uploaded.</summary>
        string MediaUrl(string sessionId, string host)
        {
            if (string.IsNullOrEmpty(sessionId) || !usageLogs.TryGetValue(sessionId, out var log))
                return null;
            var names = (log["UsageLogMedias"] as JArray ?? new JArray()).Select(media => (string)media["Name"]);
            string uploaded = names.FirstOrDefault(name => !string.IsNullOrEmpty(name) && File.Exists(Path.Combine(MediaDirectory, Path.GetFileName(name))));
            return uploaded == null ? null : string.Format("http://{0}/media/{1}", host, Uri.EscapeDataString(Path.GetFileName(uploaded)));
        }

        Reply Send(HttpListenerRequest request, string type, string toParameter)
        {
            string sessionId = request.QueryString["sessionId"], to = request.QueryString[toParameter];
            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(to))
                return Reply.Message(400, "sessionId and " + toParameter + " are needed");
            lock (gate)
            {
                if (!usageLogs.ContainsKey(sessionId))
                    return Reply.Message(404, "Unknown session");
                var message = new OutboxMessage { Type = type, SessionId = sessionId, To = to, Url = MediaUrl(sessionId, request.UserHostName), Time = DateTime.Now };
                outbox.Add(message);
                File.AppendAllText(Path.Combine(DataDirectory, "outbox.jsonl"), JsonConvert.SerializeObject(message) + "\n");
            }
            return Reply.Message(200, type + " sent");
        }

        Reply Enqueue(string body)
        {
            JToken message;
            try
            {
                message = JToken.Parse(body);
            }
            catch (JsonException)
            {
                return Reply.Message(400, "The body is not JSON");
            }
            var fields = message as JObject;
            string queue = (string)(fields?["key"] ?? fields?["type"]) ?? "mm-log";
            try
            {
                var factory = new ConnectionFactory { Uri = new Uri(amqpUri), RequestedConnectionTimeout = TimeSpan.FromSeconds(5) };
                using (var connection = factory.CreateConnection())
                using (var channel = connection.CreateModel())
                {
                    channel.QueueDeclare(queue, true, false, false, null);
                    var properties = channel.CreateBasicProperties();
                    properties.ContentType = "application/json";
                    properties.Persistent = true;
                    channel.BasicPublish("", queue, properties, Encoding.UTF8.GetBytes(body));
                }
            }
            catch (Exception e)
            {
                return Reply.Message(502, "The broker is not reachable: " + e.Message);
            }
            lock (gate)
                Record("queueRabbitMQ", message);
            return Reply.Message(200, "queued");
        }
    }
}
