// Stand-in helper (no Unity counterpart): one real HTTP (or file://) request on a background thread, shared by WWW and UnityWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UnityEngine
{
    internal sealed partial class HttpTransfer
    {
        internal readonly string url, method;
        readonly byte[] body;
        readonly Dictionary<string, string> headers;
        readonly int timeoutSeconds;
        volatile WebRequest request;
        volatile bool done, aborted, responded;
        long received, contentLength = -1;

        // Written by the worker before `done` turns true, read only after.
        internal byte[] data;
        internal long responseCode;
        internal string statusDescription = "", httpVersion = "1.1", networkError, contentType;

        internal HttpTransfer(string url, string method, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            this.url = url; this.method = method; this.body = body; this.timeoutSeconds = timeoutSeconds;
            this.headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
        }

        internal void Start() { new Thread(Run) { IsBackground = true, Name = "HTTP " + url }.Start(); }

        internal bool IsDone { get { return done; } }
        internal long Received { get { return Interlocked.Read(ref received); } }
        internal bool IsNetworkError { get { return done && networkError != null; } }
        internal bool IsHttpError { get { return done && networkError == null && responseCode >= 400; } }

        /// <summary>0 until the response arrives, then the share of the body read (0.5 while the length is unknown), 1 when done.</summary>
        internal float DownloadProgress
        {
            get
            {
                if (done) return 1f;
                if (!responded) return 0f;
                long len = Interlocked.Read(ref contentLength);
                if (len <= 0) return 0.5f;
                return Math.Min(0.99f, Math.Max(0.01f, (float)Received / len));
            }
        }

        internal void Abort()
        {
            if (done) return;
            aborted = true;
            var r = request;
            if (r != null) try { r.Abort(); } catch { }
        }

        void Run()
        {
            try
            {
                var req = WebRequest.Create(url);
                request = req;
                req.Method = method;
                if (timeoutSeconds > 0) req.Timeout = timeoutSeconds * 1000;
                var http = req as HttpWebRequest;
                if (http != null)
                {
                    http.AllowAutoRedirect = true;
                    // .NET's default of 2 connections per host would queue Downloader's parallel downloads; Unity has no such limit.
                    http.ServicePoint.ConnectionLimit = 64;
                    http.ServicePoint.Expect100Continue = false;
                    if (timeoutSeconds > 0) http.ReadWriteTimeout = timeoutSeconds * 1000;
                    foreach (var h in headers) SetHeader(http, h.Key, h.Value);
                }
                if (aborted) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
                if (body != null && (method == "POST" || method == "PUT"))
                {
                    req.ContentLength = body.Length;
                    using (var s = req.GetRequestStream())
                        for (int off = 0; off < body.Length; off += 16384)
                        {
                            int n = Math.Min(16384, body.Length - off);
                            s.Write(body, off, n);
                        }
                }
                WebResponse resp;
                try { resp = req.GetResponse(); }
                catch (WebException we) when (we.Response != null) { resp = we.Response; }
                using (resp)
                {
                    var hr = resp as HttpWebResponse;
                    if (hr != null)
                    {
                        responseCode = (long)hr.StatusCode;
                        statusDescription = hr.StatusDescription ?? "";
                        httpVersion = hr.ProtocolVersion.ToString();
                    }
                    else responseCode = 200;  // file:// and other non-HTTP schemes
                    contentType = resp.ContentType;
                    Interlocked.Exchange(ref contentLength, resp.ContentLength);
                    responded = true;
                    var ms = new MemoryStream();
                    using (var s = resp.GetResponseStream())
                    {
                        var buf = new byte[16384];
                        int n;
                        while ((n = s.Read(buf, 0, buf.Length)) > 0)
                        {
                            if (aborted) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
                            ms.Write(buf, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    data = ms.ToArray();
                }
            }
            catch (WebException we) { networkError = aborted ? "Request aborted" : ErrorText(we); }
            catch (Exception e) { networkError = aborted ? "Request aborted" : (e is IOException || e is UnauthorizedAccessException) && !IsHttp ? "Cannot connect to destination host" : "Unknown Error"; }
            finally
            {
                if (networkError != null) data = null;
                done = true;
            }
        }

        bool IsHttp { get { return url.StartsWith("http", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>Unity's UnityWebRequest error texts for transport failures.</summary>
        string ErrorText(WebException we)
        {
            switch (we.Status)
            {
                case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                case WebExceptionStatus.ProxyNameResolutionFailure: return "Cannot resolve proxy";
                case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                case WebExceptionStatus.Timeout: return "Request timeout";
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                case WebExceptionStatus.SendFailure: return "Failed to transmit data";
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.ConnectionClosed: return "Failed to receive data";
                case WebExceptionStatus.RequestCanceled: return "Request aborted";
                case WebExceptionStatus.UnknownError:
                    // Mono reports missing local files (file://) this way; Unity calls them unreachable.
                    return IsHttp ? "Unknown Error" : "Cannot connect to destination host";
                default: return "Unknown Error";
            }
        }

        static void SetHeader(HttpWebRequest r, string k, string v)
        {
            switch (k.ToLowerInvariant())
            {
                case "content-type": r.ContentType = v; break;
                case "user-agent": r.UserAgent = v; break;
                case "accept": r.Accept = v; break;
                case "referer": r.Referer = v; break;
                case "content-length": break;
                default: r.Headers[k] = v; break;
            }
        }

        /// <summary>Standard reason phrase, as Unity's table gives it ("404 Not Found").</summary>
        internal string ReasonPhrase
        {
            get
            {
                string name = ((HttpStatusCode)responseCode).ToString();
                if (char.IsDigit(name[0])) return statusDescription;
                return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
            }
        }

        /// <summary>Body as text: charset from Content-Type, else UTF-8 (a BOM is dropped).</summary>
        internal string Text()
        {
            if (data == null) return "";
            Encoding enc = Encoding.UTF8;
            var m = contentType == null ? null : Regex.Match(contentType, "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
            if (m != null && m.Success) try { enc = Encoding.GetEncoding(m.Groups[1].Value.Trim()); } catch (ArgumentException) { }
            string s = enc.GetString(data);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }
    }
}
