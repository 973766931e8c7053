// Stand-in for the game's server: what a request carries, whichever way the client sent it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// A request's fields (query string, form or JSON body, matched without regard to case), its
    /// headers and the logged-in player.
    /// </summary>
    public class Request
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpContext Context { get; private set; }
        public Account User { get; private set; }
        public JObject Json { get; private set; }
        public string Body { get; private set; }

        public static async Task<Request> Read(HttpContext context, World world)
        {
            var request = new Request { Context = context };
            foreach (var q in context.Request.Query)
            {
                request._fields[q.Key] = q.Value.ToString();
            }
            if (context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync();
                foreach (var f in form)
                {
                    request._fields[f.Key] = f.Value.ToString();
                }
            }
            else if (context.Request.ContentLength > 0 || context.Request.Method == "POST")
            {
                using (var reader = new StreamReader(context.Request.Body))
                {
                    request.Body = await reader.ReadToEndAsync();
                }
                if (request.Body.TrimStart().StartsWith("{"))
                {
                    request.Json = JObject.Parse(request.Body);
                    foreach (var p in request.Json.Properties())
                    {
                        if (p.Value.Type != JTokenType.Object && p.Value.Type != JTokenType.Array)
                        {
                            request._fields[p.Name] = p.Value.ToString();
                        }
                    }
                }
            }
            var token = request.Header("Auth") ?? request.Header("token") ?? request.Field("token");
            request.User = world.UserOfToken(token);
            return request;
        }

        public string Field(string name)
        {
            string value;
            return _fields.TryGetValue(name, out value) ? value : null;
        }

        public int IntField(string name)
        {
            int value;
            return int.TryParse(Field(name) ?? Header(name), out value) ? value : 0;
        }

        public string Header(string name)
        {
            var value = Context.Request.Headers[name].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public IDictionary<string, string> Fields => _fields;

        /// <summary>
        /// This server's address as the client reached it, ending with '/'.
        /// </summary>
        public string BaseUrl => Context.Request.Scheme + "://" + Context.Request.Host + "/";

        public string WebsocketUrl => "ws://" + Context.Request.Host + "/ws";
    }

    /// <summary>
    /// An answer the client reads as an error: {"result":"err","message":...}.
    /// </summary>
    public class ServerError : Exception
    {
        public ServerError(string message) : base(message)
        {
        }
    }
}
