// Stand-in for the product's servers: the CDN (asset bundles, manifests, public key, worker
// address file), the DB_PHP_Calls scripts, and the upload and segmentation workers. It refuses
// the licence download (the company database host fixed in LoadDB). One HttpListener on
// http://*:PORT/, which also answers proxied requests whose absolute URL names another host.
// Usage: mono Server.exe <port> <dataFolder> [catalog.sql]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace Garneno.ServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: mono Server.exe <port> <dataFolder> [catalog.sql]");
                return 2;
            }
            string sql = args.Length > 2 ? args[2] : StandInServer.FindCatalogSql();
            if (sql == null || !File.Exists(sql))
            {
                Console.Error.WriteLine("catalog.sql not found; pass its path as third argument");
                return 2;
            }
            var server = new StandInServer(port, args[1], sql);
            server.Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    public class StandInServer
    {
        /// <summary>Host of the licence download in LoadDB; always refused.</summary>
        public const string LicenceHost = "cdn.example";
        /// <summary>Any path ending in this name answers the worker address file.</summary>
        public const string WorkerAddressFile = "workeraddress.txt";
        public const string PublicKeyFile = "publicKey.pem";
        public const string DatabaseFile = "catalog.sqlite";

        const string ValueSep = "<ENDVALUE>", RowSep = "<ENDROW>";
        const string AssetRoot = "Garneno/AssetBundles/";

        readonly int port;
        readonly string dataFolder, sqlPath;
        readonly HttpListener listener = new HttpListener();
        RSACryptoServiceProvider rsa;
        /// <summary>Upload path -> AES key followed by IV, as the client sent them.</summary>
        readonly ConcurrentDictionary<string, byte[]> uploadKeys = new ConcurrentDictionary<string, byte[]>();

        public string DatabasePath => Path.Combine(dataFolder, DatabaseFile);

        public StandInServer(int port, string dataFolder, string sqlPath)
        {
            this.port = port;
            this.dataFolder = Path.GetFullPath(dataFolder);
            this.sqlPath = Path.GetFullPath(sqlPath);
        }

        /// <summary>Looks for src/de/garneno/EB/DB/catalog.sql above the program and the working folder.</summary>
        public static string FindCatalogSql()
        {
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string p = Path.Combine(dir.FullName, "src/de/garneno/EB/DB/catalog.sql");
                    if (File.Exists(p)) return p;
                }
            return null;
        }

        public void Start()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Directory.CreateDirectory(dataFolder);
            // The key pair is made while the catalog and bundles are built (it takes seconds on Mono).
            // It is kept beside the data folder, out of what is served, so a server started again
            // on the same folder answers the key that apps have stored.
            string keyFile = dataFolder + ".key.xml";
            var keys = System.Threading.Tasks.Task.Run(() =>
            {
                var k = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
                if (File.Exists(keyFile)) k.FromXmlString(File.ReadAllText(keyFile));
                else File.WriteAllText(keyFile, k.ToXmlString(true));
                return k;
            });
            BuildDatabase(sqlPath, DatabasePath);
            int bundles = BuildBundles();
            rsa = keys.Result;
            File.WriteAllText(Path.Combine(dataFolder, PublicKeyFile), PublicKeyPem(rsa.ExportParameters(false)));
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "server" }.Start();
            Log("listening on port " + port + ", data " + dataFolder + ", " + bundles + " bundles, ready in " + clock.ElapsedMilliseconds + " ms");
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        static void Log(string s) => Console.WriteLine("[server] " + s);

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        #region catalog and bundles

        /// <summary>Makes a fresh SQLite file from the SQL script.</summary>
        public static void BuildDatabase(string sqlPath, string dbPath)
        {
            if (File.Exists(dbPath)) File.Delete(dbPath);
            using (var conn = new SqliteConnection("Data Source=" + dbPath + "; Version=3;"))
            {
                conn.Open();
                using (var tx = conn.BeginTransaction())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = File.ReadAllText(sqlPath);
                    cmd.ExecuteNonQuery();
                    tx.Commit();
                }
            }
            SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// One zip per bundle under Android/ (bundle = asset path up to its last '/'), with a
        /// manifest beside it. Texture2D and Sprite assets are entries "asset.png",
        /// Texture2DArray assets entries "asset/slice.png". Images are blank (one colour).
        /// </summary>
        int BuildBundles()
        {
            var bundles = new SortedDictionary<string, SortedDictionary<string, byte[]>>(StringComparer.Ordinal);
            void Add(string assetPath, string suffix, int slices, Color c)
            {
                int cut = assetPath.LastIndexOf('/');
                if (cut <= 0 || !assetPath.StartsWith(AssetRoot)) throw new InvalidDataException("asset path outside " + AssetRoot + ": " + assetPath);
                string bundle = assetPath.Substring(0, cut), asset = assetPath.Substring(cut + 1) + suffix;
                if (!bundles.TryGetValue(bundle, out var entries)) bundles[bundle] = entries = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
                if (slices <= 0) entries[asset + ".png"] = BlankPng(16, 16, c);
                else for (int i = 0; i < slices; i++) entries[asset + "/" + i + ".png"] = BlankPng(16, 16, c);
            }
            using (var conn = Open())
            {
                foreach (var r in Rows(conn, "SELECT Bundle, TextureCount, avgColorR, avgColorG, avgColorB FROM shaderparameter"))
                {
                    int n = Convert.ToInt32(r[1]);
                    Add((string)r[0], "-albedo", n, Rgb(r[2], r[3], r[4]));
                    Add((string)r[0], "-nrm", n, Color.FromArgb(128, 128, 255));
                    Add((string)r[0], "-spec", n, Color.FromArgb(48, 48, 48));
                }
                foreach (var r in Rows(conn, "SELECT Texture, NormalTexture FROM joint"))
                {
                    Add((string)r[0], "", 0, Color.FromArgb(200, 200, 200));
                    Add((string)r[1], "", 0, Color.FromArgb(128, 128, 255));
                }
                foreach (var r in Rows(conn, "SELECT pi.PreviewAlbedo, sp.avgColorR, sp.avgColorG, sp.avgColorB FROM productinfo pi " +
                                             "LEFT JOIN shaderparameter sp ON sp.ID = pi.ID"))
                    Add((string)r[0], "", 0, r[1] is DBNull ? Color.Gray : Rgb(r[1], r[2], r[3]));
                foreach (var r in Rows(conn, "SELECT PreviewAlbedo FROM pattern"))
                    Add((string)r[0], "", 0, Color.FromArgb(220, 220, 220));
            }
            foreach (var b in bundles)
            {
                string file = Path.Combine(dataFolder, "Android", b.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var ms = new MemoryStream())
                {
                    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                        foreach (var e in b.Value)
                            using (var s = zip.CreateEntry(e.Key, CompressionLevel.NoCompression).Open())
                                s.Write(e.Value, 0, e.Value.Length);
                    byte[] bytes = ms.ToArray();
                    File.WriteAllBytes(file, bytes);
                    File.WriteAllText(file + ".manifest", Manifest(bytes, b.Value.Keys));
                }
            }
            return bundles.Count;
        }

        static Color Rgb(object r, object g, object b) => Color.FromArgb(Convert.ToInt32(r), Convert.ToInt32(g), Convert.ToInt32(b));

        /// <summary>A manifest in the shape of Unity's bundle manifests (YAML text).</summary>
        static string Manifest(byte[] bundle, IEnumerable<string> entries)
        {
            string hash;
            using (var md5 = MD5.Create()) hash = string.Concat(md5.ComputeHash(bundle).Select(x => x.ToString("x2")));
            var assets = entries.Select(e => e.Contains('/') ? e.Substring(0, e.IndexOf('/')) : e.Substring(0, e.Length - 4)).Distinct();
            var sb = new StringBuilder();
            sb.Append("ManifestFileVersion: 0\nCRC: ").Append(Crc32(bundle)).Append('\n');
            sb.Append("Hashes:\n  AssetFileHash:\n    serializedVersion: 2\n    Hash: ").Append(hash).Append('\n');
            sb.Append("HashAppended: 0\nAssets:\n");
            foreach (var a in assets) sb.Append("- ").Append(a).Append('\n');
            sb.Append("Dependencies: []\n");
            return sb.ToString();
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }

        static byte[] BlankPng(int w, int h, Color c)
        {
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(c);
                using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); return ms.ToArray(); }
            }
        }

        #endregion

        #region HTTP

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 500;
            try
            {
                string host = req.Url.Host, path = Uri.UnescapeDataString(req.Url.AbsolutePath);
                if (host.Equals(LicenceHost, StringComparison.OrdinalIgnoreCase) || path.StartsWith("/content/"))
                    status = Send(ctx, 404, "text/plain", "Not Found");   // the licence download stays refused
                else if (path.StartsWith("/DB_PHP_Calls/") && path.EndsWith(".php"))
                    status = Php(ctx, path.Substring("/DB_PHP_Calls/".Length, path.Length - "/DB_PHP_Calls/".Length - 4));
                else if (req.HttpMethod == "POST" && req.QueryString["aes"] != null)
                    status = Upload(ctx);
                else if (req.QueryString["path"] != null)
                    status = Segmentation(ctx);
                else if (path.EndsWith("/" + WorkerAddressFile))
                    status = Send(ctx, 200, "text/plain", "UPLOADADDRESS%http://" + host + "#UPLOADPORT%" + req.Url.Port +
                                                   "#SEGMENTATIONADDRESS%http://" + host + "#SEGMENTATIONPORT%" + req.Url.Port);
                else
                    status = StaticFile(ctx, path);
            }
            catch (Exception e)
            {
                Log("error on " + req.Url + ": " + e);
                try { status = Send(ctx, 500, "text/plain", "Internal Server Error"); } catch (Exception) { }
            }
            Log(req.HttpMethod + " " + req.Url + " -> " + status);
        }

        static int Send(HttpListenerContext ctx, int status, string type, string text) =>
            Send(ctx, status, type + "; charset=UTF-8", Encoding.UTF8.GetBytes(text));

        static int Send(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            var res = ctx.Response;
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = body.Length;
            if (ctx.Request.HttpMethod != "HEAD") res.OutputStream.Write(body, 0, body.Length);
            res.OutputStream.Close();
            return status;
        }

        int StaticFile(HttpListenerContext ctx, string path)
        {
            if (ctx.Request.HttpMethod != "GET" && ctx.Request.HttpMethod != "HEAD")
                return Send(ctx, 405, "text/plain", "Method Not Allowed");
            string full = Path.GetFullPath(Path.Combine(dataFolder, path.TrimStart('/')));
            bool inside = full.StartsWith(dataFolder + Path.DirectorySeparatorChar) &&
                          !full.StartsWith(Path.Combine(dataFolder, "uploads") + Path.DirectorySeparatorChar);
            if (!inside || !File.Exists(full)) return Send(ctx, 404, "text/plain", "Not Found");
            string type = full.EndsWith(".pem") || full.EndsWith(".manifest") || full.EndsWith(".txt") ? "text/plain" : "application/octet-stream";
            return Send(ctx, 200, type, File.ReadAllBytes(full));
        }

        /// <summary>Query string and body fields (urlencoded or multipart), text as UTF-8.</summary>
        static Dictionary<string, byte[]> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, byte[]>();
            foreach (string k in req.QueryString.AllKeys) if (k != null) form[k] = Encoding.UTF8.GetBytes(req.QueryString[k]);
            if (!req.HasEntityBody) return form;
            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = req.ContentType ?? "";
            var m = Regex.Match(type, "boundary=(\"?)([^\";]+)\\1", RegexOptions.IgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && m.Success)
                ParseMultipart(body, m.Groups[2].Value, form);
            else
                foreach (var pair in Encoding.UTF8.GetString(body).Split('&'))
                {
                    if (pair.Length == 0) continue;
                    int eq = pair.IndexOf('=');
                    string k = Unescape(eq < 0 ? pair : pair.Substring(0, eq)), v = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
                    form[k] = Encoding.UTF8.GetBytes(v);
                }
            return form;
        }

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static void ParseMultipart(byte[] body, string boundary, Dictionary<string, byte[]> form)
        {
            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary), next = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headEnd = { 13, 10, 13, 10 };
            int pos = IndexOf(body, delim, 0);
            while (pos >= 0)
            {
                int start = pos + delim.Length;
                if (start + 1 >= body.Length || (body[start] == '-' && body[start + 1] == '-')) break;
                int hEnd = IndexOf(body, headEnd, start);
                if (hEnd < 0) break;
                string headers = Encoding.UTF8.GetString(body, start, hEnd - start);
                int dataStart = hEnd + 4, end = IndexOf(body, next, dataStart);
                if (end < 0) break;
                var name = Regex.Match(headers, "\\bname=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (name.Success)
                {
                    var data = new byte[end - dataStart];
                    Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                    form[name.Groups[1].Value] = data;
                }
                pos = end + 2;
            }
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        static string Text(Dictionary<string, byte[]> form, string key) =>
            form.TryGetValue(key, out var v) ? Encoding.UTF8.GetString(v) : null;

        #endregion

        #region DB_PHP_Calls

        SqliteConnection Open()
        {
            if (!File.Exists(DatabasePath)) throw new IOException("database file missing: " + DatabasePath);
            var conn = new SqliteConnection("Data Source=" + DatabasePath + "; Version=3;");
            conn.Open();
            return conn;
        }

        static List<object[]> Rows(SqliteConnection conn, string sql, params (string name, object value)[] pars)
        {
            var rows = new List<object[]>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var p in pars) cmd.Parameters.Add(new SqliteParameter(p.name, p.value));
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        const string ByProduct = "(SELECT flooring.ProductType_ID FROM flooring WHERE flooring.ID = @productId)";

        /// <summary>The SQL of each script, as DBCalls runs it locally, with values as parameters.</summary>
        static readonly Dictionary<string, (string sql, string[] ints, string[] texts)> Scripts =
            new Dictionary<string, (string, string[], string[])>
        {
            ["GetMatchingPatterns"] = ("SELECT `Pattern_ID` FROM _x_flooring_pattern WHERE `Flooring_ID`=@productId AND `MaterialID`=@materialId",
                                       new[] { "productId", "materialId" }, new string[0]),
            ["GetMatchingProductsByPattern"] = ("SELECT `Flooring_ID` FROM _x_flooring_pattern WHERE `Pattern_ID`=@patternId AND `MaterialID`=@materialId",
                                                new[] { "patternId", "materialId" }, new string[0]),
            ["GetProductsByType"] = ("SELECT `ID` FROM flooring WHERE `ProductType_ID`=(SELECT `ID` FROM `producttype` WHERE `TypeName`=@typeName)",
                                     new string[0], new[] { "typeName" }),
            ["GetProductsOfCollection"] = ("SELECT `Flooring_ID` FROM `_x_flooring_collection` WHERE `Collection_ID`=(SELECT `ID` FROM `collection` WHERE Name=@collection)",
                                           new string[0], new[] { "collection" }),
            ["GetProductsByBrightness"] = ("SELECT `ID` FROM `productinfo` WHERE `Brightness`=@brightness", new string[0], new[] { "brightness" }),
            ["GetMaterialCountOfPattern"] = ("SELECT `MaterialCount` FROM `pattern` WHERE `ID`=@patternId", new[] { "patternId" }, new string[0]),
            ["GetAllTypes"] = ("SELECT `TypeName` FROM producttype", new string[0], new string[0]),
            ["GetAllCollections"] = ("SELECT `Name` FROM collection", new string[0], new string[0]),
            ["GetShaderparameterByTile"] = ("SELECT sp.ID, sp.Bundle, en.EdgeType, sp.PhaseIntensity, sp.NormalIntensity, sp.Gloss, sp.Gloss_Map, " +
                                            "sp.MetallicFactor, sp.TextureCount, sp.Length, sp.Width, sp.bevelY, sp.bevelX, sp.textureLength, " +
                                            "sp.textureWidth, sp.avgColorR, sp.avgColorG, sp.avgColorB FROM shaderparameter AS sp " +
                                            "INNER JOIN edgenormal AS en ON sp.BevelNormal_ID = en.ID WHERE sp.ID = @tileId",
                                            new[] { "tileId" }, new string[0]),
            ["GetJointSizeByProductID"] = ("SELECT jointsize.* FROM jointsize WHERE jointsize.ID=(SELECT producttype.JointSize_ID FROM producttype " +
                                           "WHERE producttype.ID=" + ByProduct + ")", new[] { "productId" }, new string[0]),
            ["GetJointByProductId"] = ("SELECT * FROM joint WHERE joint.ID = (SELECT _x_producttype_joint.Joint_ID FROM _x_producttype_joint " +
                                       "WHERE _x_producttype_joint.ProductType_ID=" + ByProduct + ")", new[] { "productId" }, new string[0]),
            ["GetColorPaletteByProduct"] = ("SELECT id, r, g, b FROM color WHERE ID IN (SELECT Color_ID FROM _x_colorpalette_color WHERE Colorpalette_ID IN " +
                                            "(SELECT Colorpalette_ID FROM _x_joint_colorpalette WHERE Joint_ID IN (SELECT Joint_ID FROM _x_producttype_joint " +
                                            "WHERE ProductType_ID = " + ByProduct + ")))", new[] { "productId" }, new string[0]),
            ["GetAllPatterns"] = ("SELECT `Name` FROM pattern", new string[0], new string[0]),
            ["GetIdFromPatternName"] = ("SELECT `ID` FROM pattern WHERE `Name`=@patternName", new string[0], new[] { "patternName" }),
            ["GetInfoBoxFromTileId"] = ("SELECT pi.Name, pi.Description, pi.Price, pi.PackageArea, pt.TypeName, pi.ManufacturProductID, sp.Length, " +
                                        "sp.Width, sp.Height, pi.SurfaceType FROM productinfo AS pi INNER JOIN flooring AS fl ON pi.ID = fl.ID " +
                                        "INNER JOIN producttype AS pt ON fl.ProductType_ID = pt.ID INNER JOIN shaderparameter AS sp ON sp.ID = fl.ID " +
                                        "WHERE pi.ID = @tileId", new[] { "tileId" }, new string[0]),
        };

        int Php(HttpListenerContext ctx, string script)
        {
            var form = ReadForm(ctx.Request);
            var pars = new List<(string, object)>();
            string sql;
            if (Scripts.TryGetValue(script, out var s))
            {
                sql = s.sql;
                foreach (var n in s.ints)
                {
                    if (!long.TryParse(Text(form, n), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v))
                        return Send(ctx, 400, "text/plain", "missing or non-integer field '" + n + "'");
                    pars.Add(("@" + n, v));
                }
                foreach (var n in s.texts)
                {
                    string v = Text(form, n);
                    if (v == null) return Send(ctx, 400, "text/plain", "missing field '" + n + "'");
                    pars.Add(("@" + n, v));
                }
            }
            else if (script == "GetProductsByTypes")
            {
                // One comma-joined field, e.g. "Parquet,Tile"; an empty one matches nothing.
                var types = (Text(form, "typesName") ?? "").Split(',');
                for (int i = 0; i < types.Length; i++) pars.Add(("@t" + i, types[i]));
                sql = "SELECT `ID` FROM flooring WHERE `ProductType_ID` IN (SELECT `ID` FROM `producttype` WHERE `TypeName` IN (" +
                      string.Join(",", pars.Select(p => p.Item1)) + "))";
            }
            else if (script == "GetTableContent" || script == "GetRowFromTable")
            {
                string table = Text(form, "tableName");
                if (table == null) return Send(ctx, 400, "text/plain", "missing field 'tableName'");
                sql = null;
                pars.Add(("@table", table));
                if (script == "GetRowFromTable")
                {
                    if (!long.TryParse(Text(form, "id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id))
                        return Send(ctx, 400, "text/plain", "missing or non-integer field 'id'");
                    pars.Add(("@id", id));
                }
            }
            else
                return Send(ctx, 404, "text/plain", "Not Found");

            var sb = new StringBuilder();
            try
            {
                using (var conn = Open())
                {
                    if (sql == null)
                    {
                        // Table names can't be parameters: only names of existing tables pass.
                        var known = Rows(conn, "SELECT name FROM sqlite_master WHERE type='table' AND name=@table COLLATE NOCASE", pars[0]);
                        if (known.Count == 0) return Send(ctx, 200, "text/html", "");
                        sql = "SELECT * FROM `" + ((string)known[0][0]).Replace("`", "``") + "`" + (pars.Count > 1 ? " WHERE ID=@id" : "");
                        pars.RemoveAt(0);
                    }
                    foreach (var row in Rows(conn, sql, pars.ToArray()))
                    {
                        foreach (var v in row) sb.Append(v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture)).Append(ValueSep);
                        sb.Append(RowSep);
                    }
                }
            }
            catch (Exception e) when (e is SqliteException || e is IOException || e is InvalidOperationException)
            {
                return Send(ctx, 200, "text/html", "Connection Failed. " + e.Message);
            }
            return Send(ctx, 200, "text/html", sb.ToString());
        }

        #endregion

        #region workers

        /// <summary>
        /// Multipart fields: aes_key (key then 16-byte IV, RSA PKCS#1 v1.5), image (PNG, AES-CBC
        /// PKCS7), frameCount. Stores the image and answers its path.
        /// </summary>
        int Upload(HttpListenerContext ctx)
        {
            var form = ReadForm(ctx.Request);
            if (!form.TryGetValue("aes_key", out var encKey) || !form.TryGetValue("image", out var encImage))
                return Send(ctx, 400, "text/plain", "fields 'aes_key' and 'image' required");
            byte[] keyIv, png;
            try
            {
                keyIv = rsa.Decrypt(encKey, false);
                if (keyIv.Length != 32 && keyIv.Length != 40 && keyIv.Length != 48) throw new CryptographicException("key length " + keyIv.Length);
                png = Aes(keyIv, encImage, false);
                using (var ms = new MemoryStream(png)) using (var bmp = new Bitmap(ms)) { }
            }
            catch (Exception e) when (e is CryptographicException || e is ArgumentException || e is ExternalException)
            {
                return Send(ctx, 400, "text/plain", "could not decrypt image: " + e.Message);
            }
            string rel = "uploads/" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".png";
            Directory.CreateDirectory(Path.Combine(dataFolder, "uploads"));
            File.WriteAllBytes(Path.Combine(dataFolder, rel), png);
            uploadKeys[rel] = keyIv;
            return Send(ctx, 200, "text/plain", rel);
        }

        static byte[] Aes(byte[] keyIv, byte[] data, bool encrypt)
        {
            using (var aes = new AesCryptoServiceProvider { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            {
                byte[] key = keyIv.Take(keyIv.Length - 16).ToArray(), iv = keyIv.Skip(keyIv.Length - 16).ToArray();
                using (var t = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv))
                    return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Query: path (from the upload), leftx, lefty, rightx, righty (horizon points as screen
        /// fractions, y from the bottom). Answers, under the upload's AES key: the vanishing point
        /// as two little-endian int32 in 10-byte fields (1/100000 of the screen), then a PNG mask.
        /// </summary>
        int Segmentation(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string rel = q["path"];
            if (!uploadKeys.TryGetValue(rel, out var keyIv)) return Send(ctx, 404, "text/plain", "Not Found");
            var p = new float[4];
            string[] names = { "leftx", "lefty", "rightx", "righty" };
            for (int i = 0; i < 4; i++)
                if (q[names[i]] == null || !float.TryParse(q[names[i]].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out p[i])
                    || float.IsNaN(p[i]) || float.IsInfinity(p[i]))
                    return Send(ctx, 400, "text/plain", "field '" + names[i] + "' must be a number");

            byte[] mask;
            float vpX, vpY;
            using (var img = new Bitmap(Path.Combine(dataFolder, rel)))
                mask = FloorMask(img, p[0], p[1], p[2], p[3], out vpX, out vpY);
            var answer = new byte[20 + mask.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(Fixed(vpX)), 0, answer, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(Fixed(vpY)), 0, answer, 10, 4);
            Buffer.BlockCopy(mask, 0, answer, 20, mask.Length);
            return Send(ctx, 200, "application/octet-stream", Aes(keyIv, answer, true));
        }

        static int Fixed(float f) => (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(f * 100000.0)));

        /// <summary>
        /// Floor = pixels below the horizon line through the two points that are reached from the
        /// bottom edge by stepping between 4-neighbours of similar colour (RGB distance below 60).
        /// White opaque for floor, transparent elsewhere. The vanishing point lies on the horizon
        /// line above the floor's mean x (centre when there is no floor).
        /// </summary>
        static byte[] FloorMask(Bitmap src, float lx, float ly, float rx, float ry, out float vpX, out float vpY)
        {
            int w = src.Width, h = src.Height;
            int[] px = new int[w * h];
            using (var bmp = src.Clone(new Rectangle(0, 0, w, h), PixelFormat.Format32bppArgb))
            {
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++) Marshal.Copy(data.Scan0 + y * data.Stride, px, y * w, w);
                bmp.UnlockBits(data);
            }
            float slope = Math.Abs(rx - lx) < 1e-6f ? 0 : (ry - ly) / (rx - lx);
            float baseY = Math.Abs(rx - lx) < 1e-6f ? (ly + ry) / 2 : ly - slope * lx;
            Func<float, float> horizon = x => baseY + slope * x;
            // PNG rows run top to bottom; the horizon's y fractions run bottom to top.
            Func<int, bool> below = i => 1f - (i / w + 0.5f) / h < horizon((i % w + 0.5f) / w);

            var floor = new bool[w * h];
            var queue = new Queue<int>();
            for (int x = 0; x < w; x++)
            {
                int i = (h - 1) * w + x;
                if (below(i)) { floor[i] = true; queue.Enqueue(i); }
            }
            long sumX = 0, count = 0;
            while (queue.Count > 0)
            {
                int i = queue.Dequeue(), x = i % w, y = i / w;
                sumX += x; count++;
                foreach (int n in new[] { x > 0 ? i - 1 : -1, x < w - 1 ? i + 1 : -1, y > 0 ? i - w : -1, y < h - 1 ? i + w : -1 })
                    if (n >= 0 && !floor[n] && below(n) && ColourDistance(px[i], px[n]) < 60) { floor[n] = true; queue.Enqueue(n); }
            }
            vpX = count > 0 ? (sumX / (float)count + 0.5f) / w : 0.5f;
            vpY = horizon(vpX);

            var outPx = floor.Select(f => f ? unchecked((int)0xFFFFFFFF) : 0).ToArray();
            using (var mask = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                var data = mask.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++) Marshal.Copy(outPx, y * w, data.Scan0 + y * data.Stride, w);
                mask.UnlockBits(data);
                using (var ms = new MemoryStream()) { mask.Save(ms, ImageFormat.Png); return ms.ToArray(); }
            }
        }

        static int ColourDistance(int a, int b) =>
            Math.Abs(((a >> 16) & 255) - ((b >> 16) & 255)) + Math.Abs(((a >> 8) & 255) - ((b >> 8) & 255)) + Math.Abs((a & 255) - (b & 255));

        /// <summary>RSA public key as PEM SubjectPublicKeyInfo ("BEGIN PUBLIC KEY").</summary>
        static string PublicKeyPem(RSAParameters p)
        {
            byte[] rsaKey = Der(0x30, Der(0x02, UnsignedInt(p.Modulus)), Der(0x02, UnsignedInt(p.Exponent)));
            byte[] algorithm = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(0x05));
            byte[] spki = Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, rsaKey));
            string b64 = Convert.ToBase64String(spki);
            var sb = new StringBuilder("-----BEGIN PUBLIC KEY-----\n");
            for (int i = 0; i < b64.Length; i += 64) sb.Append(b64, i, Math.Min(64, b64.Length - i)).Append('\n');
            return sb.Append("-----END PUBLIC KEY-----\n").ToString();
        }

        static byte[] UnsignedInt(byte[] bigEndian)
        {
            var v = bigEndian.SkipWhile(b => b == 0).ToList();
            if (v.Count == 0 || v[0] >= 0x80) v.Insert(0, 0);
            return v.ToArray();
        }

        static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(x => x).ToArray();
            var o = new List<byte> { tag };
            int n = content.Length;
            if (n < 0x80) o.Add((byte)n);
            else
            {
                var len = new List<byte>();
                for (; n > 0; n >>= 8) len.Insert(0, (byte)n);
                o.Add((byte)(0x80 | len.Count));
                o.AddRange(len);
            }
            o.AddRange(content);
            return o.ToArray();
        }

        #endregion
    }
}
