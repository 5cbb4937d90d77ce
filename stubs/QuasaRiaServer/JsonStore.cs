using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRiaServer
{
    /// <summary>
    /// The stand-in's storage: one plain JSON file per collection in the data folder, read on first
    /// use and written back after each change. All access goes through <see cref="Sync"/>.
    /// </summary>
    public class JsonStore
    {
        private readonly Dictionary<string, JToken> cache = new Dictionary<string, JToken>();

        public JsonStore(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string Folder { get; }

        public object Sync { get; } = new object();

        public JArray List(string name)
        {
            return (JArray)Load(name, () => new JArray());
        }

        public JObject Map(string name)
        {
            return (JObject)Load(name, () => new JObject());
        }

        public void Save(string name)
        {
            if (!cache.ContainsKey(name))
            {
                return;
            }

            string path = PathOf(name);
            File.WriteAllText(path + ".tmp", cache[name].ToString(Formatting.Indented));
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>
        /// Appends one line of JSON to a log file (JSON lines), for collections that only grow.
        /// </summary>
        public void Append(string name, JToken line)
        {
            File.AppendAllText(Path.Combine(Folder, name + ".jsonl"), line.ToString(Formatting.None) + Environment.NewLine);
        }

        private JToken Load(string name, Func<JToken> empty)
        {
            if (!cache.TryGetValue(name, out JToken token))
            {
                string path = PathOf(name);
                token = File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : empty();
                cache[name] = token;
            }

            return token;
        }

        private string PathOf(string name)
        {
            return Path.Combine(Folder, name + ".json");
        }
    }

    /// <summary>
    /// One request as the handlers see it: its body parsed as JSON, the query, and the user the
    /// bearer token belongs to.
    /// </summary>
    public class Call
    {
        public Call(HttpContext context, JToken body)
        {
            Context = context;
            Body = body;
        }

        public HttpContext Context { get; }

        public JToken Body { get; }

        public JObject User => Context.Items["user"] as JObject;

        public string UserName => (string)User?["Username"];

        public string Q(string name)
        {
            return Context.Request.Query[name].FirstOrDefault();
        }

        public IEnumerable<string> QAll(string name)
        {
            return Context.Request.Query[name].Where(v => !string.IsNullOrWhiteSpace(v));
        }

        public bool QBool(string name)
        {
            return bool.TryParse(Q(name), out bool value) && value;
        }

        public string B(string name)
        {
            return Json.S(Body as JObject, name);
        }
    }

    public static class Json
    {
        /// <summary>
        /// Case-insensitive member read: the clients send anonymous objects in camel case and models
        /// in Pascal case.
        /// </summary>
        public static string S(JObject o, string name)
        {
            JToken value = o?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return value == null || value.Type == JTokenType.Null ? null : (string)value;
        }

        public static JToken T(JObject o, string name)
        {
            return o?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        public static IResult Ok(JToken value)
        {
            return Results.Text(value == null ? "null" : value.ToString(Formatting.None), "application/json");
        }

        public static IResult Fail(string message)
        {
            return Results.BadRequest(message);
        }

        public static Guid? Id(string text)
        {
            return Guid.TryParse(text, out Guid id) ? id : (Guid?)null;
        }

        /// <summary>
        /// Maps a route whose handler runs under the store's lock after its JSON body is read.
        /// </summary>
        public static void On(this IEndpointRouteBuilder app, JsonStore store, string method, string pattern, Func<Call, IResult> handler)
        {
            app.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            {
                JToken body = null;
                string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    body = JToken.Parse(text);
                }

                lock (store.Sync)
                {
                    return handler(new Call(context, body));
                }
            });
        }
    }
}
