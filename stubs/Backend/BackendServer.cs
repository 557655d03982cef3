// Stands in for the app's JSON web service (Backend.svc/secure): hosting on loopback, routing and the WCF-style envelope.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalriVel;

namespace Backend
{
    public static class BackendServer
    {
        /// <summary>
        /// dotnet run --project stubs/Backend -- --urls http://127.0.0.1:PORT (default http://127.0.0.1:5080).
        /// </summary>
        public static void Main(string[] args)
        {
            Build(args, null).Run();
        }

        /// <summary>
        /// Starts a service with empty data on url (e.g. "http://127.0.0.1:5123"); the caller stops it
        /// with StopAsync. The client's DALVETIA_ENDPOINT is then url + "/Backend.svc/secure/".
        /// </summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new string[0], url);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string[] args, string url)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // The service is also registered, for the tests that set up an account's history.
            var service = new Service();
            builder.Services.AddSingleton(service);
            var app = builder.Build();
            if (url != null)
                app.Urls.Add(url);
            else if (string.IsNullOrEmpty(app.Configuration["urls"]))
                app.Urls.Add("http://127.0.0.1:5080");
            app.Run(service.HandleAsync);
            return app;
        }
    }

    /// <summary>A non-2xx answer; the message is the plain-text body the client searches.</summary>
    class Fail : Exception
    {
        public int Code;
        public Fail(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>One call: the JSON body, the GET path values after the route, and the session's user.</summary>
    class Req
    {
        public JObject B;
        public string[] A;
        public int Uid;
        public User Me;

        public string S(string name)
        {
            var t = B[name];
            if (t == null || t.Type == JTokenType.Null)
                return null;
            return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        public long L(string name)
        {
            long v;
            if (!long.TryParse(S(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                throw new Fail(400, "Bad value for " + name);
            return v;
        }

        public int I(string name)
        {
            return (int)L(name);
        }

        public T O<T>(string name)
        {
            var t = B[name];
            if (t == null || t.Type == JTokenType.Null)
                throw new Fail(400, "Missing " + name);
            return t.ToObject<T>();
        }
    }

    partial class Service
    {
        class Route
        {
            public string Result;
            public bool Open;
            public Func<Req, object> Fn;
        }

        readonly object gate = new object();
        readonly Dictionary<string, Route> posts = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Route> gets = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);

        void Post(string path, string result, Func<Req, object> fn, bool open = false)
        {
            posts[path] = new Route { Result = result, Fn = fn, Open = open };
        }

        void Get(string path, string result, Func<Req, object> fn, bool open = false)
        {
            gets[path] = new Route { Result = result, Fn = fn, Open = open };
        }

        public async Task HandleAsync(HttpContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            // Any prefix is accepted (e.g. /Backend.svc/secure/); empty segments cover the "//users" quirk.
            var segs = (ctx.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            int status = 200;
            string type = "application/json; charset=utf-8";
            byte[] output;
            lock (gate)
            {
                try
                {
                    output = Dispatch(ctx.Request.Method, segs, body, ref type);
                }
                catch (Fail f)
                {
                    status = f.Code;
                    type = "text/plain; charset=utf-8";
                    output = Encoding.UTF8.GetBytes(f.Message);
                }
                catch (Exception e)
                {
                    status = 400;
                    type = "text/plain; charset=utf-8";
                    output = Encoding.UTF8.GetBytes(e.Message);
                }
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            await ctx.Response.Body.WriteAsync(output, 0, output.Length);
        }

        byte[] Dispatch(string method, string[] segs, string body, ref string type)
        {
            Route route = null;
            var req = new Req { A = new string[0] };
            if (HttpMethods.IsGet(method))
            {
                if (segs.Length > 0 && segs[segs.Length - 1].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] picture;
                    if (!pictures.TryGetValue(segs[segs.Length - 1].Substring(0, segs[segs.Length - 1].Length - 4), out picture))
                        throw new Fail(404, "No such picture");
                    type = "image/jpeg";
                    return picture;
                }
                for (int i = 0; i + 1 < segs.Length && route == null; i++)
                {
                    if (gets.TryGetValue(segs[i] + "/" + segs[i + 1], out route))
                        req.A = segs.Skip(i + 2).ToArray();
                }
            }
            else
            {
                for (int i = 0; i < segs.Length && route == null; i++)
                    posts.TryGetValue(string.Join("/", segs.Skip(i)), out route);
            }
            if (route == null)
                throw new Fail(404, "No such operation: " + method + " " + string.Join("/", segs));

            var reader = new JsonTextReader(new StringReader(string.IsNullOrWhiteSpace(body) ? "{}" : body))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Decimal
            };
            req.B = HttpMethods.IsGet(method) ? new JObject() : JObject.Load(reader);
            if (!route.Open)
            {
                var sid = HttpMethods.IsGet(method) ? req.A.FirstOrDefault() : req.S("pSessionId");
                int uid;
                if (sid == null || !sessions.TryGetValue(sid, out uid) || !users.ContainsKey(uid))
                    throw new Fail(403, "Unknown session");
                req.Uid = uid;
                req.Me = users[uid];
                if (HttpMethods.IsGet(method))
                    req.A = req.A.Skip(1).ToArray();
            }
            var result = route.Fn(req);
            var json = JsonConvert.SerializeObject(new Dictionary<string, object> { { route.Result, result } });
            return Encoding.UTF8.GetBytes(json);
        }
    }
}
