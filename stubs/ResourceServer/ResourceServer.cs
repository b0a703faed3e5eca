// Stand-in for the remote HTTP service that JsonServiceClient and XmlServiceClient call: it keeps
// resources in memory, keyed by the request's raw path and query, and is not that service.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class ResourceServer
    {
        private class Entry
        {
            public byte[] Body;
            public string ContentType;
        }

        private readonly ConcurrentDictionary<string, Entry> resources = new ConcurrentDictionary<string, Entry>();
        private readonly HttpListener listener = new HttpListener();

        public ResourceServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: mono ResourceServer.exe http://127.0.0.1:8080/");
                return;
            }

            new ResourceServer(args[0]).Start();
            Console.WriteLine("Listening on " + args[0] + "; stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var key = request.RawUrl;
            Entry entry;

            if (request.HttpMethod == "POST" && (request.ContentType ?? "").StartsWith("multipart/form-data"))
                entry = StoreParts(key, request);
            else if (request.HttpMethod == "PUT" || request.HttpMethod == "POST")
                resources[key] = entry = new Entry { Body = ReadAll(request), ContentType = request.ContentType };
            else if (request.HttpMethod == "GET")
                resources.TryGetValue(key, out entry);
            else if (request.HttpMethod == "DELETE")
                resources.TryRemove(key, out entry);
            else
                entry = null;

            var response = context.Response;
            if (entry == null)
            {
                response.StatusCode = 404;
                entry = new Entry { Body = Encoding.UTF8.GetBytes("No resource at " + key), ContentType = "text/plain; charset=utf-8" };
            }

            response.ContentType = entry.ContentType;
            response.ContentLength64 = entry.Body.Length;
            response.OutputStream.Write(entry.Body, 0, entry.Body.Length);
            response.Close();
        }

        private Entry StoreParts(string key, HttpListenerRequest request)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);

            var stored = new List<string>();
            foreach (var part in content.ReadAsMultipartAsync().Result.Contents)
            {
                // As a form handler does, only named form-data parts count.
                var disposition = part.Headers.ContentDisposition;
                if (disposition == null || disposition.DispositionType != "form-data" || disposition.Name == null)
                    continue;
                var partKey = key + "/" + (disposition.FileName ?? disposition.Name).Trim('"');
                var type = part.Headers.ContentType;
                resources[partKey] = new Entry
                {
                    Body = part.ReadAsByteArrayAsync().Result,
                    ContentType = type == null ? "application/octet-stream" : type.ToString()
                };
                stored.Add(partKey);
            }

            var receipt = new JavaScriptSerializer().Serialize(new { Stored = stored });
            return new Entry { Body = Encoding.UTF8.GetBytes(receipt), ContentType = "application/json; charset=utf-8" };
        }

        private static byte[] ReadAll(HttpListenerRequest request)
        {
            using (var buffer = new System.IO.MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
