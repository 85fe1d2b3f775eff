// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking): GET/POST by real HTTP,
// finished at the frame step after the response arrives.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];
        public byte[] data => bytes;
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string method;
        readonly byte[] body;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        HttpResult result;

        UnityWebRequest(string url, string method, byte[] body)
        {
            this.url = url;
            this.method = method;
            this.body = body;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null);
        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, "POST", Encoding.UTF8.GetBytes(postData));

        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => result != null;
        public string error => result?.error;
        public long responseCode => result?.code ?? 0;

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetResponseHeader(string name) => result != null && result.headers.TryGetValue(name, out string v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => result?.headers;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Http.Send(method, url, body, "application/x-www-form-urlencoded", headers, r =>
            {
                result = r;
                downloadHandler.bytes = r.body;
                op.Complete();
            });
            return op;
        }

        public void Dispose() { }
    }
}
