// Stand-in for the Firebase Realtime Database server that holds the shared decks: one JSON tree in
// memory behind a loopback HTTP server. GET /<path>.json answers the value there or null; PUT
// /<path>.json stores the body there, creating the objects on the way, and answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseServer
{
    public class DatabaseServer
    {
        private readonly HttpListener listener = new HttpListener();
        private JToken root = JValue.CreateNull();

        public int Port { get; private set; }

        public string Url => "http://127.0.0.1:" + Port + "/";

        /// <summary>
        /// Listens on 127.0.0.1 at the port, or at a free one when the port is 0.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // The client went away; the next request is unaffected.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var keys = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            if (keys.Count > 0 && keys[^1].EndsWith(".json"))
                keys[^1] = keys[^1][..^5];
            keys.RemoveAll(k => k == "");
            int status = 200;
            string body;
            lock (listener)
            {
                if (request.HttpMethod == "GET")
                    body = Find(keys).ToString(Formatting.None);
                else if (request.HttpMethod == "PUT")
                {
                    try
                    {
                        var reader = new JsonTextReader(new StreamReader(request.InputStream, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None };
                        var value = JToken.ReadFrom(reader);
                        Store(keys, value);
                        body = value.ToString(Formatting.None);
                    }
                    catch (JsonException ex)
                    {
                        status = 400;
                        body = JsonConvert.SerializeObject(new { error = ex.Message });
                    }
                }
                else
                {
                    status = 405;
                    body = "{\"error\":\"method not allowed\"}";
                }
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JToken Find(List<string> keys)
        {
            var node = root;
            foreach (var key in keys)
                node = (node as JObject)?[key];
            return node ?? JValue.CreateNull();
        }

        private void Store(List<string> keys, JToken value)
        {
            if (keys.Count == 0)
            {
                root = value;
                return;
            }
            if (root is not JObject)
                root = new JObject();
            var node = (JObject)root;
            foreach (var key in keys.Take(keys.Count - 1))
            {
                if (node[key] is not JObject child)
                    node[key] = child = new JObject();
                node = child;
            }
            // Storing null here keeps the key with a null value and leaves its parents in place.
            // The Firebase server deletes the node on a null write and drops parents left empty.
            node[keys[^1]] = value;
        }
    }
}
