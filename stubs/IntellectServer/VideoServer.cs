// Stand-in for the Intellect video server that the Intellect driver (004) watches, on 127.0.0.1 with
// three ports, as the driver's recorder settings name them: the web server (Port: web2 object
// classes, version, configuration pages, actions, archive, PTZ), the event stream (HttpServerPort:
// core/GetLastID, core/Events) and the script server (HttpScriptPort: intellect_core/React).
// Cameras, macros and archive records are its own settings; it sends the events its host posts,
// and those that its cameras raise when React switches their recording; it records every request
// it gets. Every request needs the login and password of its settings (HTTP Basic).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace IntellectServer
{
    public class Camera
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>The PTZ (telemetry) object that turns this camera, or null.</summary>
        public string Telemetry { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Connected { get; set; } = true;
        public bool Armed { get; set; }
        public bool Recording { get; set; }

        public string StateId => !Enabled ? "disabled" : !Connected ? "disconnected"
            : (Armed ? "armed" : "connected") + (Recording ? "_recording" : "");
    }

    public class Record
    {
        public int Camera { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    public class VideoServer
    {
        /// <summary>What the driver skips before each event of the stream: "id:" and the id in 19 digits.</summary>
        private const string EventIdFormat = "id:{0:D19}";
        private static readonly string[] PtzCommands =
            { "UP", "DOWN", "LEFT", "RIGHT", "LEFT_UP", "LEFT_DOWN", "RIGHT_UP", "RIGHT_DOWN", "ZOOM_IN", "ZOOM_OUT", "STOP", "GO_PRESET" };

        private readonly List<string> _events = new List<string>();
        private HttpListener _listener;
        private int _streams;

        public VideoServer(int port, int eventsPort, int scriptPort, string login, string password)
        {
            Port = port;
            EventsPort = eventsPort;
            ScriptPort = scriptPort;
            Login = login;
            Password = password;
        }

        public int Port { get; }
        public int EventsPort { get; }
        public int ScriptPort { get; }
        public string Login { get; }
        public string Password { get; }
        public string Version { get; set; } = "4.11.0";
        /// <summary>Objects on one page of the configuration.</summary>
        public int PageSize { get; set; } = 10;
        public List<Camera> Cameras { get; } = new List<Camera>();
        public Dictionary<int, string> Macros { get; } = new Dictionary<int, string>();
        public List<Record> Records { get; } = new List<Record>();

        /// <summary>Every request, as "port method path-and-query status".</summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();
        public event Action<string> OnReceived;

        /// <summary>Event streams open now.</summary>
        public int Streams => _streams;

        public void Start()
        {
            var listener = new HttpListener();
            foreach (var port in new[] { Port, EventsPort, ScriptPort })
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _listener = listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the ports and every open connection, the event streams too.
        /// </summary>
        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            listener?.Close();
            lock (_events) Monitor.PulseAll(_events);
        }

        /// <summary>
        /// Adds an event of an object to the stream and gives its id. The camera events that change
        /// what its configuration shows change it.
        /// </summary>
        public long Post(string objType, string objId, string action)
        {
            var camera = objType == "CAM" ? Cameras.FirstOrDefault(x => x.Id.ToString() == objId) : null;
            if (camera != null)
                switch (action)
                {
                    case "REC": camera.Recording = true; break;
                    case "REC_STOP": camera.Recording = false; break;
                    case "ATTACH": camera.Connected = true; break;
                    case "DETACH":
                    case "SIGNAL_LOST": camera.Connected = false; break;
                    case "ARM": camera.Armed = true; break;
                    case "DISARM": camera.Armed = false; break;
                }
            return PostRaw(JsonConvert.SerializeObject(new
            {
                src_objtype = objType,
                src_objid = objId,
                src_action = action,
                time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
            }));
        }

        /// <summary>
        /// Adds a text as it stands to the stream, after the id.
        /// </summary>
        public long PostRaw(string text)
        {
            lock (_events)
            {
                _events.Add(text);
                Monitor.PulseAll(_events);
                return _events.Count;
            }
        }

        private void Accept(HttpListener listener)
        {
            while (_listener == listener)
                try
                {
                    var context = listener.GetContext();
                    new Thread(() => Serve(listener, context)) { IsBackground = true }.Start();
                }
                catch (Exception) { }
        }

        private void Serve(HttpListener listener, HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var user = request.Headers["Authorization"];
                var events = request.Url.Port == EventsPort && request.Url.AbsolutePath == "/core/Events";
                string answer = null;
                if (user != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Login + ":" + Password)))
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"video server\"");
                }
                else if (!events)
                {
                    answer = Answer(request.Url.Port, Uri.UnescapeDataString(request.Url.AbsolutePath), request.QueryString);
                    response.StatusCode = answer == null ? 404 : answer.StartsWith("!") ? 400 : 200;
                }
                Log(request, response.StatusCode == 200 && events ? "stream" : response.StatusCode + (response.StatusCode == 400 ? " " + answer.Substring(1) : ""));
                if (response.StatusCode != 200)
                    return;
                if (events)
                {
                    Stream(listener, response, request.QueryString);
                    return;
                }
                var body = Encoding.UTF8.GetBytes(answer);
                response.ContentType = answer.StartsWith("[") || answer.StartsWith("{") ? "application/json" : "text/plain";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Log(request, e.Message);
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception) { }
            }
        }

        private void Log(HttpListenerRequest request, string status)
        {
            var line = $"{request.Url.Port} {request.HttpMethod} {Uri.UnescapeDataString(request.Url.PathAndQuery)} {status}";
            Received.Enqueue(line);
            OnReceived?.Invoke(line);
        }

        /// <summary>
        /// The answer's text, null for a path this server has not, or "!" and the reason for a
        /// command it refuses.
        /// </summary>
        private string Answer(int port, string path, NameValueCollection query)
        {
            if (port == Port && path == "/web2/secure/objectClasses")
                return JsonConvert.SerializeObject(Objects().Select(x => x.Type).Distinct());
            if (port == Port && path == "/web2/product/version")
                return "version = " + Version;
            if (port == Port && path == "/web2/secure/configuration")
            {
                int.TryParse(query["page"], out var page);
                return JsonConvert.SerializeObject(Objects().Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize));
            }
            if (port == Port && path.TrimEnd('/') == "/web2/secure/actions")
                return JsonConvert.SerializeObject(Macros.Select(x => new { id = x.Key.ToString(), name = x.Value }));
            if (port == Port && path.StartsWith("/web2/secure/archive/CAM:"))
                return Archive(path.Split('/'), query);
            if (port == Port && path == "/web2/secure/video/action.do")
                return "errmsg=" + Ptz(query);
            if (port == EventsPort && path == "/core/GetLastID")
                lock (_events) return $"{{\"eventId\":\"{_events.Count}\"}}";
            if (port == ScriptPort && path == "/intellect_core/React")
                return React(query["command"]);
            return null;
        }

        /// <summary>
        /// The objects of the configuration: the cameras, then the macros.
        /// </summary>
        private List<ConfigObject> Objects() =>
            Cameras.Select(x => new ConfigObject { Type = "CAM", Name = x.Name, ExtId = x.Id.ToString(), TelemetryId = x.Telemetry, State = new ObjectState { Id = x.StateId } })
                .Concat(Macros.Select(x => new ConfigObject { Type = "MACRO", Name = x.Value, ExtId = x.Key.ToString() }))
                .ToList();

        private class ConfigObject
        {
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("extId")] public string ExtId { get; set; }
            [JsonProperty("telemetryId")] public string TelemetryId { get; set; }
            [JsonProperty("state")] public ObjectState State { get; set; }
        }

        private class ObjectState
        {
            [JsonProperty("id")] public string Id { get; set; }
        }

        /// <summary>
        /// archive/CAM:{camera}/{yyyy-MM-dd}?days=N: the camera's records of each day from that
        /// date, cut at the day's ends (its records are apart already: splitTreshold is not used).
        /// </summary>
        private string Archive(string[] parts, NameValueCollection query)
        {
            if (parts.Length < 6 || !int.TryParse(parts[4].Substring(4), out var camera) || Cameras.All(x => x.Id != camera)
                || !DateTime.TryParseExact(parts[5], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return null;
            var days = int.TryParse(query["days"], out var n) ? n : 1;
            const string format = "yyyy-MM-ddTHH:mm:ss.fff";
            return JsonConvert.SerializeObject(Enumerable.Range(0, days).Select(x => date.AddDays(x)).Select(day => new
            {
                id = day.ToString(format, CultureInfo.InvariantCulture),
                records = Records.Where(x => x.Camera == camera && x.From < day.AddDays(1) && x.To > day).OrderBy(x => x.From).Select(x => new
                {
                    from = (x.From < day ? day : x.From).ToString(format, CultureInfo.InvariantCulture),
                    to = (x.To > day.AddDays(1) ? day.AddDays(1) : x.To).ToString(format, CultureInfo.InvariantCulture)
                })
            }));
        }

        /// <summary>
        /// video/action.do?cam.id=&amp;target=PTZ&amp;targetid=&amp;command=[&amp;preset=]&amp;speed=:
        /// the reason it is refused, empty when it is carried out.
        /// </summary>
        private string Ptz(NameValueCollection query)
        {
            var camera = Cameras.FirstOrDefault(x => x.Id.ToString() == query["cam.id"]);
            if (camera == null)
                return "no camera " + query["cam.id"];
            if (query["target"] != "PTZ" || camera.Telemetry == null || camera.Telemetry != query["targetid"])
                return $"no PTZ {query["targetid"]} on camera {camera.Id}";
            if (!PtzCommands.Contains(query["command"]))
                return "unknown command " + query["command"];
            if (query["command"] == "GO_PRESET" && !int.TryParse(query["preset"], out _))
                return "no preset";
            return "";
        }

        /// <summary>
        /// React?command=TYPE|id|ACTION|params: a macro's RUN, a camera's REC and REC_STOP.
        /// </summary>
        private string React(string command)
        {
            var parts = command?.Split('|');
            if (parts == null || parts.Length < 3)
                return "!bad command";
            if (parts[0] == "MACRO" && int.TryParse(parts[1], out var macro) && Macros.ContainsKey(macro))
                return parts[2] == "RUN" ? "OK" : "!unknown action " + parts[2];
            if (parts[0] == "CAM" && Cameras.Any(x => x.Id.ToString() == parts[1]))
            {
                if (parts[2] != "REC" && parts[2] != "REC_STOP")
                    return "!unknown action " + parts[2];
                Post("CAM", parts[1], parts[2]);
                return "OK";
            }
            return null;
        }

        /// <summary>
        /// core/Events?keepAliveTime=s&amp;startingID=id: the events after that id, each in a chunk of
        /// its own, then each new one as it comes, and a blank line when there has been none for
        /// keepAliveTime seconds; until this server stops or the client goes.
        /// </summary>
        private void Stream(HttpListener listener, HttpListenerResponse response, NameValueCollection query)
        {
            long.TryParse(query["startingID"], out var next);
            var keepAlive = TimeSpan.FromSeconds(int.TryParse(query["keepAliveTime"], out var s) && s > 0 ? s : 1);
            response.SendChunked = true;
            response.ContentType = "application/json";
            var output = response.OutputStream;
            Interlocked.Increment(ref _streams);
            while (listener == _listener)
            {
                string text = null;
                lock (_events)
                {
                    if (next >= _events.Count)
                        Monitor.Wait(_events, keepAlive);
                    if (next < _events.Count)
                        text = string.Format(EventIdFormat, next + 1) + _events[(int)next++];
                }
                if (listener != _listener)
                    break;
                var chunk = Encoding.UTF8.GetBytes((text ?? "") + "\r\n");
                try
                {
                    output.Write(chunk, 0, chunk.Length);
                    output.Flush();
                }
                catch (Exception)
                {
                    break;
                }
            }
            Interlocked.Decrement(ref _streams);
        }
    }
}
