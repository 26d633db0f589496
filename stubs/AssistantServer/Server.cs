// Stand-in of the strain-recommendation web function: POST /StrainRecommendationQuery {input, threadId} answers {threadId, responseText, suggestionObjects}.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AssistantServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly StrainMatcher matcher;

        Server(int port, string dataFile)
        {
            DataFile = dataFile;
            matcher = new StrainMatcher(dataFile);
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public string DataFile { get; }

        // dataFile null: env PARSE_DATA, else the Parse stand-in's sample file shipped beside this assembly.
        public static Server Start(int port, string dataFile = null)
        {
            if (string.IsNullOrEmpty(dataFile))
                dataFile = Environment.GetEnvironmentVariable("PARSE_DATA");
            if (string.IsNullOrEmpty(dataFile))
                dataFile = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "parse-data.json");
            return new Server(port, dataFile);
        }

        public void Dispose() => listener.Close();

        async Task Serve()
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
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                if (request.Url.AbsolutePath.TrimEnd('/') != "/StrainRecommendationQuery")
                {
                    Reply(response, 404, new JObject { ["error"] = "Not found" });
                    return;
                }
                if (request.HttpMethod != "POST")
                {
                    Reply(response, 405, new JObject { ["error"] = "Use POST" });
                    return;
                }

                JObject body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    try
                    {
                        body = JObject.Parse(reader.ReadToEnd());
                    }
                    catch (JsonException)
                    {
                        Reply(response, 400, new JObject { ["error"] = "The body is not a JSON object" });
                        return;
                    }
                }

                var input = (string)body["input"] ?? "";
                var threadId = (string)body["threadId"];
                if (string.IsNullOrEmpty(threadId))
                    threadId = "thread_" + Guid.NewGuid().ToString("N");

                var found = matcher.Match(input);
                var text = found.Strains.Count == 0
                    ? "I could not find a strain for that. Tell me a condition, symptom, effect, flavor or strain name."
                    : $"Strains for {string.Join(", ", found.Words)}: {string.Join(", ", found.Strains.Select(s => (string)s["name"]))}.";

                Reply(response, 200, new JObject
                {
                    ["threadId"] = threadId,
                    ["responseText"] = text,
                    ["suggestionObjects"] = new JArray(found.Strains)
                });
            }
            catch (Exception e)
            {
                Reply(response, 500, new JObject { ["error"] = e.Message });
            }
        }

        static void Reply(HttpListenerResponse response, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
