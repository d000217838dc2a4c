// Stand-in for UnityEngine.Networking.UnityWebRequest (+ DownloadHandler(Buffer), UploadHandler(Raw), UnityWebRequestAsyncOperation): real HTTP on a background thread.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        HttpTransfer t;
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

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
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public string GetRequestHeader(string name) { string v; return requestHeaders.TryGetValue(name, out v) ? v : null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (t != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            var headers = new Dictionary<string, string>(requestHeaders);
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = uploadHandler.contentType;
            t = new HttpTransfer(url, method, uploadHandler != null ? uploadHandler.data : null, headers, timeout);
            if (downloadHandler != null) downloadHandler.source = t;
            t.Start();
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            NetworkPump.Add(() =>
            {
                if (!t.IsDone) { op.progress = t.DownloadProgress * 0.99f; return false; }
                op.progress = 1f;
                op.isDone = true;
                return true;
            });
            return op;
        }

        public bool isDone { get { return t != null && t.IsDone; } }
        public bool isNetworkError { get { return t != null && t.IsNetworkError; } }
        public bool isHttpError { get { return t != null && t.IsHttpError; } }
        public bool isModifiable { get { return t == null; } }
        public long responseCode { get { return t == null || !t.IsDone ? -1 : t.IsNetworkError ? 0 : t.responseCode; } }
        public float downloadProgress { get { return t == null ? -1f : t.DownloadProgress; } }
        public float uploadProgress { get { return t == null ? -1f : t.UploadProgress; } }
        public ulong downloadedBytes { get { return t == null ? 0UL : (ulong)t.Received; } }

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

        public string GetResponseHeader(string name)
        {
            if (t == null || !t.IsDone) return null;
            foreach (var h in t.responseHeaders) if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return t != null && t.IsDone && !t.IsNetworkError ? new Dictionary<string, string>(t.responseHeaders) : null;
        }

        public void Abort() { if (t != null) t.Abort(); }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public partial class DownloadHandler : IDisposable
    {
        internal HttpTransfer source;
        public bool isDone { get { return source != null && source.IsDone; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        protected virtual byte[] GetData() { return isDone ? source.data : null; }
        protected virtual string GetText() { return isDone && source.data != null ? source.Text() : null; }
        public virtual void Dispose() { }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
        protected override string GetText() { return isDone && source.data != null ? source.Text() : ""; }
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
    }

    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress { get; internal set; }
        public virtual void Dispose() { }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
