// Stand-in for the cloud servers of Trimble Ag Software (TAS) and Topcon TAP and for their OAuth2
// sign-in server, which can't be had here: one local HTTP/1.1 server on 127.0.0.1 (a TcpListener:
// HttpListener can't run beside a registered code-page provider under Mono).
// It answers from the data folder given at its start, whose JSON files are the collections at the
// same paths (<data>/tas/config/organizations.json answers GET /tas/config/organizations; a file
// holds one object whose only property is the list, named as the API names it), and it keeps in
// memory what is posted. GET <collection>?key=value lists the records whose key has that value,
// GET <collection>/<id> gives one record; a record gets "link" and, for each "xId" of a collection
// beside it, "xLink". A collection without a file, beside others, is empty.
// Sign-in: /oauth/authorize redirects to redirect_uri with a one-time code, /oauth/token exchanges
// a code or a refresh token for signed tokens; data requests need a valid bearer token, and an API
// folder with a partners collection refuses (403) a client that is not listed in it.
// Start: AgCloudServer.exe <port> <data folder>, or Server.Start(port, folder) in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace AgCloudServer
{
    public class Server
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, JObject> _store = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, (string client, string redirect, DateTime until)> _codes = new ConcurrentDictionary<string, (string, string, DateTime)>();
        private readonly byte[] _key;
        public string Url { get; }

        // One request: method, path, query (unescaped), headers and body.
        private class Request
        {
            public string Method, Path, Body;
            public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Location;
        }

        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : 5080, args.Length > 1 ? args[1] : "data");
            Console.WriteLine("AgCloudServer at " + server.Url + " with " + server._store.Count + " collections");
            Thread.Sleep(Timeout.Infinite);
        }

        // Port 0 takes a free one. Tokens are signed with the data folder's path: they hold as long as the data.
        public static Server Start(int port, string dataFolder)
        {
            return new Server(port, Path.GetFullPath(dataFolder));
        }

        private Server(int port, string dataFolder)
        {
            _key = Encoding.UTF8.GetBytes(dataFolder);
            foreach (string file in Directory.GetFiles(dataFolder, "*.json", SearchOption.AllDirectories))
            {
                string path = "/" + file.Substring(dataFolder.Length + 1, file.Length - dataFolder.Length - 6).Replace('\\', '/');
                _store[path] = JObject.Parse(File.ReadAllText(file));
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => Answer(client));
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static void Fill(Dictionary<string, string> into, string query)
        {
            foreach (string pair in query.Split('&').Where(p => p.Length > 0))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                into[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
            }
        }

        // Reads one request and answers it; the connection then closes.
        private void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var request = new Request();
                int status;
                string body;
                try
                {
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    string[] first = reader.ReadLine().Split(' ');
                    for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    {
                        request.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                    int length = request.Headers.TryGetValue("Content-Length", out string text) ? int.Parse(text) : 0;
                    var content = new StringBuilder();
                    // Only a body sized by Content-Length is read: a chunked request body, which
                    // every HTTP/1.1 recipient must be able to decode, is read here as an empty
                    // body.
                    for (int c; Encoding.UTF8.GetByteCount(content.ToString()) < length && (c = reader.Read()) >= 0;)
                    {
                        content.Append((char)c);
                    }
                    request.Method = first[0];
                    request.Body = content.ToString();
                    request.Path = Unescape(first[1].Split('?')[0]).TrimEnd('/');
                    Fill(request.Query, first[1].Contains("?") ? first[1].Substring(first[1].IndexOf('?') + 1) : "");
                    (status, body) = Route(request);
                }
                catch (Exception ex)
                {
                    (status, body) = (500, Message(ex.Message));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                // The reason phrase follows only the range of the status: a 201 also reads OK, any
                // 3xx reads Found, and every 4xx or 5xx reads Error.
                string head = "HTTP/1.1 " + status + " " + (status < 300 ? "OK" : status < 400 ? "Found" : "Error") + "\r\nContent-Type: "
                    + (body != null && body.StartsWith("<") ? "text/html" : "application/json") + "; charset=utf-8\r\nContent-Length: " + bytes.Length
                    + (request.Location == null ? "" : "\r\nLocation: " + request.Location) + "\r\nConnection: close\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static string Message(string text)
        {
            return new JObject { ["message"] = text }.ToString();
        }

        private (int, string) Route(Request request)
        {
            string path = request.Path;
            if (path.StartsWith("/oauth/", StringComparison.OrdinalIgnoreCase))
            {
                return Auth(path.Substring(7).ToLowerInvariant(), request);
            }
            if (path.StartsWith("/platform", StringComparison.OrdinalIgnoreCase))
            {
                return (200, "<html><body><h1>" + WebUtility.HtmlEncode(path.Substring(9)) + "</h1></body></html>");
            }
            string header = request.Headers.TryGetValue("Authorization", out string value) ? value : "";
            string client = header.StartsWith("Bearer ") ? Verify(header.Substring(7), "at") : null;
            if (client == null)
            {
                return (401, Message("The access token is missing, invalid or expired."));
            }
            string root = path.Split('/').ElementAtOrDefault(1) ?? "";
            lock (_store)
            {
                if (_store.TryGetValue("/" + root + "/partners", out JObject partners) && !Items(partners).Any(p => (string)p["id"] == client))
                {
                    return (403, Message("The application " + client + " is not enabled as a partner of this account."));
                }
                // Any method other than POST, PUT and DELETE among them, is answered as a read, so
                // records can be added here but never changed or removed.
                return request.Method == "POST" ? Post(path, request.Body) : Get(path, request.Query);
            }
        }

        private static JArray Items(JObject collection)
        {
            return (JArray)collection.Properties().First().Value;
        }

        private static string Singular(string name)
        {
            return name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y" : name.TrimEnd('s');
        }

        private static string Plural(string name)
        {
            return name.EndsWith("y") ? name.Substring(0, name.Length - 1) + "ies" : name + "s";
        }

        private static string Id(JToken record, string collection)
        {
            return (string)(record["id"] ?? record[Singular(collection.Substring(collection.LastIndexOf('/') + 1)) + "Id"]);
        }

        private (int, string) Get(string path, Dictionary<string, string> query)
        {
            string parent = path.Substring(0, Math.Max(path.LastIndexOf('/'), 0));
            if (_store.TryGetValue(path, out JObject collection))
            {
                var records = Items(collection).Where(r => query.All(q => string.Equals(((JObject)r).GetValue(q.Key, StringComparison.OrdinalIgnoreCase)?.ToString(), q.Value, StringComparison.OrdinalIgnoreCase)));
                return (200, new JObject { [collection.Properties().First().Name] = new JArray(records.Select(r => Linked(r, path))) }.ToString());
            }
            if (_store.TryGetValue(parent, out collection))
            {
                var record = Items(collection).FirstOrDefault(r => Id(r, parent) == path.Substring(parent.Length + 1));
                return record == null ? (404, Message("No record " + path)) : (200, Linked(record, parent).ToString());
            }
            var sibling = _store.FirstOrDefault(s => s.Key.StartsWith(parent + "/") && s.Key.LastIndexOf('/') == parent.Length);
            return sibling.Value == null ? (404, Message("Nothing at " + path)) : (200, new JObject { [sibling.Value.Properties().First().Name] = new JArray() }.ToString());
        }

        private JObject Linked(JToken record, string collection)
        {
            var copy = (JObject)record.DeepClone();
            string folder = collection.Substring(0, collection.LastIndexOf('/') + 1);
            if (copy["link"] == null && Id(copy, collection) != null)
            {
                copy["link"] = Url + collection + "/" + Id(copy, collection);
            }
            foreach (var p in copy.Properties().ToList())
            {
                string other = p.Name.EndsWith("Id") && p.Name.Length > 2 ? folder + Plural(p.Name.Substring(0, p.Name.Length - 2)) : null;
                if (other != null && other != collection && _store.ContainsKey(other) && copy[p.Name.Substring(0, p.Name.Length - 2) + "Link"] == null)
                {
                    copy[p.Name.Substring(0, p.Name.Length - 2) + "Link"] = Url + other + "/" + p.Value;
                }
            }
            return copy;
        }

        private (int, string) Post(string path, string body)
        {
            var record = JObject.Parse(body);
            string id = Guid.NewGuid().ToString("N");
            foreach (string key in new[] { "id", Singular(path.Substring(path.LastIndexOf('/') + 1)) + "Id" })
            {
                record[key] = record[key] ?? id;
            }
            record["createdAt"] = record["createdAt"] ?? DateTime.UtcNow;
            record["modifiedAt"] = record["modifiedAt"] ?? DateTime.UtcNow;
            if (!_store.TryGetValue(path, out JObject collection))
            {
                string root = path.Substring(0, path.IndexOf('/', 1) + 1);
                string name = _store.Where(s => s.Key.StartsWith(root)).Select(s => s.Value.Properties().First().Name).FirstOrDefault() ?? "items";
                _store[path] = collection = new JObject { [name] = new JArray() };
            }
            Items(collection).Add(record);
            return (201, Linked(record, path).ToString());
        }

        private (int, string) Auth(string action, Request request)
        {
            string Q(string key) => request.Query.TryGetValue(key, out string v) ? v : null;
            string redirect = Q("redirect_uri");
            if (action == "authorize")
            {
                // These errors get a 400 here, whereas OAuth2 sends an unsupported or invalid
                // response_type back to a valid redirect_uri as an error parameter. Any absolute
                // redirect_uri is taken, and it is not checked against addresses registered for
                // the client.
                if (Q("response_type") != "code" || string.IsNullOrEmpty(Q("client_id")) || !Uri.IsWellFormedUriString(redirect, UriKind.Absolute))
                {
                    return (400, Message("authorize needs response_type=code, client_id and an absolute redirect_uri"));
                }
                string code = Guid.NewGuid().ToString().Substring(1);
                _codes[code] = (Q("client_id"), redirect, DateTime.UtcNow.AddMinutes(5));
                request.Location = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code + (Q("state") == null ? "" : "&state=" + Uri.EscapeDataString(Q("state")));
                return (302, "");
            }
            if (action == "logout")
            {
                request.Location = Q("post_logout_redirect_uri");
                return (request.Location == null ? 200 : 302, "<html><body>Signed out</body></html>");
            }
            if (action != "token" || request.Method != "POST")
            {
                return (404, Message("No such sign-in address"));
            }
            var form = new Dictionary<string, string>();
            Fill(form, request.Body);
            form.TryGetValue("client_id", out string client);
            string basic = request.Headers.TryGetValue("Authorization", out string value) ? value : "";
            // Only the user name of a Basic header is used. The client secret, whether there or as
            // client_secret in the form, is never checked, whereas OAuth2 requires a confidential
            // client to authenticate at the token endpoint.
            if (client == null && basic.StartsWith("Basic "))
            {
                client = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6))).Split(':')[0];
            }
            form.TryGetValue("grant_type", out string grant);
            if (grant == "authorization_code")
            {
                var issued = (client: "", redirect: "", until: DateTime.MinValue);
                bool known = form.TryGetValue("code", out string code) && _codes.TryRemove(code, out issued);
                // redirect_uri is compared only when the form sends it. OAuth2 requires it in this
                // request whenever the authorize request carried one, which it always does here.
                if (!known || issued.until < DateTime.UtcNow || issued.client != client || (form.TryGetValue("redirect_uri", out redirect) && redirect != issued.redirect))
                {
                    return (400, Refusal("The authorization code is invalid, used or expired."));
                }
            }
            else if (grant == "refresh_token")
            {
                string owner = form.TryGetValue("refresh_token", out string refresh) ? Verify(refresh, "rt") : null;
                if (owner == null || (client != null && owner != client))
                {
                    return (400, Refusal("The refresh token is invalid or expired."));
                }
                client = owner;
            }
            else
            {
                return (400, new JObject { ["error"] = "unsupported_grant_type" }.ToString());
            }
            // The id_token has the same dotted kind.client.expiry.signature form as the other
            // tokens. It is not the signed JWT that OpenID Connect prescribes, so it cannot be
            // decoded as one.
            return (200, new JObject
            {
                ["access_token"] = Sign("at", client, TimeSpan.FromHours(1)),
                ["refresh_token"] = Sign("rt", client, TimeSpan.FromDays(30)),
                ["id_token"] = Sign("id", client, TimeSpan.FromHours(1)),
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["scope"] = form.TryGetValue("scope", out string scope) ? scope : "openid"
            }.ToString());
        }

        private static string Refusal(string description)
        {
            return new JObject { ["error"] = "invalid_grant", ["error_description"] = description }.ToString();
        }

        // kind.client.expiry.signature: the server keeps no token, it checks the signature.
        private string Sign(string kind, string client, TimeSpan life)
        {
            string text = kind + "." + Convert.ToBase64String(Encoding.UTF8.GetBytes(client)) + "." + DateTime.UtcNow.Add(life).Ticks;
            return text + "." + Signature(text);
        }

        private string Signature(string text)
        {
            using (var hmac = new HMACSHA256(_key))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        private string Verify(string token, string kind)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 4 || parts[0] != kind || !long.TryParse(parts[2], out long until) || new DateTime(until) < DateTime.UtcNow
                || Signature(string.Join(".", parts, 0, 3)) != parts[3])
            {
                return null;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
        }
    }
}
