// Stand-in for AMap's place-text web service: GET /v3/place/text?keywords=K&city=C, answered from places.json beside it,
// on 127.0.0.1 at the port given as the first argument.
namespace AMapPlaceServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json.Linq;

    public static class Program
    {
        public static void Main(string[] args)
        {
            JArray places = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "places.json")));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("AMap place search stand-in on " + listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                if (context.Request.Url.AbsolutePath != "/v3/place/text")
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }

                string keywords = Parameter(context.Request.Url, "keywords");
                string city = Parameter(context.Request.Url, "city");
                // Results come from name substring matching and an exact city match, and any key
                // parameter is ignored, whereas AMap's service ranks matches by relevance and
                // answers a request without a valid key with status 0.
                JObject[] pois = places
                    .Where(p => ((string)p["name"]).Contains(keywords) && (city.Length == 0 || (string)p["city"] == city))
                    .Select(p => new JObject { ["name"] = p["name"], ["location"] = p["lng"] + "," + p["lat"] })
                    .ToArray();
                JObject answer = new JObject { ["status"] = "1", ["info"] = "OK", ["count"] = pois.Length.ToString() };
                if (pois.Length > 0)
                {
                    answer["pois"] = new JArray(pois);
                }

                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        // A query parameter's value, decoded from UTF-8; empty where the query has none
        private static string Parameter(Uri url, string name)
        {
            string pair = url.Query.TrimStart('?').Split('&').FirstOrDefault(p => p.StartsWith(name + "="));
            return pair == null ? string.Empty : Uri.UnescapeDataString(pair.Substring(name.Length + 1).Replace('+', ' '));
        }
    }
}
