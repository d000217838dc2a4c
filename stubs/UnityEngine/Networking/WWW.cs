// Stand-in for UnityEngine.WWW: a real HTTP GET/POST on a background thread; a CustomYieldInstruction that waits until done.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpTransfer t;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            t = new HttpTransfer(url, postData != null ? "POST" : "GET", postData, headers, 0);
            t.Start();
        }

        public override bool keepWaiting { get { return !t.IsDone; } }
        public bool isDone { get { return t.IsDone; } }
        public float progress { get { return t.DownloadProgress; } }
        public int bytesDownloaded { get { return (int)t.Received; } }

        /// <summary>Null while running and on success; Unity's transport texts, or "&lt;code&gt; &lt;reason&gt;" for HTTP codes from 400.</summary>
        public string error
        {
            get
            {
                if (!t.IsDone) return null;
                if (t.IsNetworkError) return t.networkError;
                if (t.responseCode >= 400) return t.responseCode + " " + t.ReasonPhrase;
                return null;
            }
        }

        public byte[] bytes { get { return Ready() && t.data != null ? t.data : new byte[0]; } }
        public string text { get { return Ready() && !t.IsNetworkError ? t.Text() : ""; } }

        public void Dispose() { t.Abort(); }

        bool Ready()
        {
            if (t.IsDone) return true;
            Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
            return false;
        }
    }
}
