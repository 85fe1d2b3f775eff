// Stand-in for the Unity engine's HTTP transport (UnityEngine, internal): real requests on a shared
// HttpClient; each result is handed to the main thread at the next frame step (a step with requests in
// flight and nothing arrived waits up to one frame of real time, as a device's frame would take).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class HttpResult
    {
        public long code;
        public string error;
        public byte[] body = new byte[0];
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal static class Http
    {
        static readonly HttpClient client = new HttpClient();
        internal static int InFlight;

        internal static void Send(string method, string url, byte[] body, string defaultContentType, Dictionary<string, string> headers, Action<HttpResult> done)
        {
            Interlocked.Increment(ref InFlight);
            Task.Run(async () =>
            {
                var result = new HttpResult();
                try
                {
                    using var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", defaultContentType);
                    }
                    if (headers != null)
                        foreach (var h in headers)
                        {
                            if (request.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                request.Content.Headers.Remove("Content-Type");
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                            else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using HttpResponseMessage response = await client.SendAsync(request);
                    result.code = (long)response.StatusCode;
                    result.body = await response.Content.ReadAsByteArrayAsync();
                    result.headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers) result.headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) result.headers[h.Key] = string.Join(", ", h.Value);
                    if (!response.IsSuccessStatusCode) result.error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    result.error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host: " + e.Message;
                }
                Interlocked.Decrement(ref InFlight);
                EngineLoop.Post(() => done(result));
            });
        }
    }
}
