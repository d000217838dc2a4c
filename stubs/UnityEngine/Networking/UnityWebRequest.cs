// Stand-in for UnityEngine.Networking.UnityWebRequest (+ DownloadHandler(Buffer), UploadHandler(Raw), UnityWebRequestAsyncOperation): real HTTP on a background thread.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";
        HttpTransfer t;
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] data = formData.data;
            if (data.Length > 0) r.uploadHandler = new UploadHandlerRaw(data);
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        /// <summary>
        /// Any name and value are stored here without checks, unlike Unity, which throws on a null
        /// or empty header name.
        /// </summary>
        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (t != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            var headers = new Dictionary<string, string>(requestHeaders);
            t = new HttpTransfer(url, method, uploadHandler != null ? uploadHandler.data : null, headers, timeout);
            if (downloadHandler != null) downloadHandler.source = t;
            t.Start();
            var op = new UnityWebRequestAsyncOperation();
            NetworkPump.Add(() =>
            {
                if (!t.IsDone) { op.progress = t.DownloadProgress * 0.99f; return false; }
                op.progress = 1f;
                op.isDone = true;
                return true;
            });
            return op;
        }

        public bool isNetworkError { get { return t != null && t.IsNetworkError; } }
        public bool isHttpError { get { return t != null && t.IsHttpError; } }

        /// <summary>Null unless failed: Unity's transport texts, or "HTTP/1.1 &lt;code&gt; &lt;reason&gt;" for HTTP codes from 400.</summary>
        public string error
        {
            get
            {
                if (isNetworkError) return t.networkError;
                if (isHttpError) return "HTTP/" + t.httpVersion + " " + t.responseCode + " " + t.ReasonPhrase;
                return null;
            }
        }

        public void Abort() { if (t != null) t.Abort(); }

        public void Dispose()
        {
            Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public partial class DownloadHandler : IDisposable
    {
        internal HttpTransfer source;
        public bool isDone { get { return source != null && source.IsDone; } }
        public string text { get { return GetText(); } }
        protected virtual string GetText() { return isDone && source.data != null ? source.Text() : null; }
        public virtual void Dispose() { }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
        protected override string GetText() { return isDone && source.data != null ? source.Text() : ""; }
    }

    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public virtual void Dispose() { }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
