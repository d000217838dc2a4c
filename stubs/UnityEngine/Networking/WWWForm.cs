// Stand-in for UnityEngine.WWWForm: form fields and files, serialised as urlencoded or (with files) multipart/form-data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class WWWForm
    {
        readonly List<string> names = new List<string>(), fileNames = new List<string>(), types = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        bool containsFiles;
        readonly string boundary;

        public WWWForm()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var rnd = new System.Random();
            var sb = new StringBuilder();
            for (int i = 0; i < 40; i++) sb.Append(chars[rnd.Next(chars.Length)]);
            boundary = sb.ToString();
        }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            names.Add(fieldName); fileNames.Add(null); types.Add("text/plain; charset=\"" + e.WebName + "\"");
            values.Add(e.GetBytes(value ?? ""));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            containsFiles = true;
            names.Add(fieldName); fileNames.Add(fileName ?? fieldName + ".dat");
            types.Add(mimeType ?? "application/octet-stream"); values.Add(contents);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> {
                    { "Content-Type", containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                Action<string> put = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                if (!containsFiles)
                {
                    for (int i = 0; i < names.Count; i++)
                        put((i > 0 ? "&" : "") + Escape(names[i]) + "=" + Escape(Encoding.UTF8.GetString(values[i])));
                    return ms.ToArray();
                }
                for (int i = 0; i < names.Count; i++)
                {
                    put("--" + boundary + "\r\n");
                    if (fileNames[i] == null)
                        put("Content-Type: " + types[i] + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"\r\n\r\n");
                    else
                        put("Content-Disposition: form-data; name=\"" + names[i] + "\"; filename=\"" + fileNames[i] + "\"\r\nContent-Type: " + types[i] + "\r\n\r\n");
                    ms.Write(values[i], 0, values[i].Length);
                    put("\r\n");
                }
                put("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }

        static string Escape(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
    }
}
