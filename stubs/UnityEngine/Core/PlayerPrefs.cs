// Stand-in for UnityEngine.PlayerPrefs: int/float/string values persisted to PlayerPrefs.txt in persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        static readonly object s_lock = new object();
        /// <summary>
        /// Keys and values are kept in a text file under persistentDataPath, whereas Unity keeps
        /// PlayerPrefs in platform stores such as the Windows registry or a macOS plist.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        static string UnB64(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));

        internal static void Load()
        {
            lock (s_lock)
            {
                s_values.Clear();
                if (!File.Exists(FilePath)) return;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var p = line.Split('\t'); if (p.Length != 3) continue;
                    string key = UnB64(p[1]);
                    switch (p[0])
                    {
                        case "i": s_values[key] = int.Parse(p[2], CultureInfo.InvariantCulture); break;
                        case "f": s_values[key] = float.Parse(p[2], CultureInfo.InvariantCulture); break;
                        case "s": s_values[key] = UnB64(p[2]); break;
                    }
                }
            }
        }
        public static void Save()
        {
            lock (s_lock)
            {
                var sb = new StringBuilder();
                foreach (var kv in s_values)
                {
                    string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string v = kv.Value is string s ? B64(s) : ((IFormattable)kv.Value).ToString(kv.Value is float ? "R" : null, CultureInfo.InvariantCulture);
                    sb.Append(t).Append('\t').Append(B64(kv.Key)).Append('\t').Append(v).Append('\n');
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, sb.ToString());
            }
        }
        /// <summary>
        /// Every set rewrites the whole file at once through Save, whereas Unity holds changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object v) { lock (s_lock) s_values[key] = v; Save(); }
        static T Get<T>(string key, T def) { lock (s_lock) return s_values.TryGetValue(key, out var v) && v is T t ? t : def; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
    }
}
