// Stand-in for the Unity engine's WWW (UnityEngine): a GET, or a POST when post data is given, done by
// real HTTP; isDone turns true at the frame step after the response arrives.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        HttpResult result;
        Texture2D tex;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Http.Send(postData == null ? "GET" : "POST", url, postData, "application/x-www-form-urlencoded", headers, r => result = r);
        }

        public string url { get; }
        public bool isDone => result != null;
        public override bool keepWaiting => !isDone;
        public string error => result?.error;
        public byte[] bytes => result?.body ?? new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public int bytesDownloaded => bytes.Length;
        public Dictionary<string, string> responseHeaders => result?.headers ?? new Dictionary<string, string>();

        // A blank texture of the downloaded image's size (8x8 when the data is not an image).
        public Texture2D texture
        {
            get
            {
                if (tex != null) return tex;
                tex = new Texture2D(2, 2);
                if (!tex.LoadImage(bytes)) tex = new Texture2D(8, 8);
                return tex;
            }
        }

        public void Dispose() { }
    }
}
