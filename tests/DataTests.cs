/*
 * Runs the catalog's data components against a local server started for every test, with a copy of
 * the catalog database placed under DataPath. The components covered are LoadDB, Downloader,
 * DBCalls, DBConnection, asset-bundle download and loading, Cryption and GenericTableCall. Each
 * test builds components with Add, which wires fields while the object is inactive. It then polls
 * with Until and checks the Log lines, the files on disk and the components' public dictionaries.
 * CountProbe records the most downloads running at once, and raw TCP listeners are used for hosts
 * that stall or never answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using de.garneno.ABL;
using de.garneno.EB.Crypt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using de.garneno.EB.DB;
using de.garneno.EB.Universal.UI;
using de.garneno.Network;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The catalog jobs on the engine stand-in against the server stand-in (issue 4).</summary>
public class DataTests : EngineTest
{
    /// <summary>
    /// The same file name is used for the server copy and for the device copy that LoadDB looks
    /// for.
    /// </summary>
    const string DbName = "catalog.sqlite";

    /// <summary>
    /// xUnit creates a new instance for every test, so this runs before each one and every test
    /// starts with the server up.
    /// </summary>
    public DataTests()
    {
        // Builds outside the tree (--artifacts-path) find the catalog script from the working folder.
        if (Garneno.ServerStandIn.StandInServer.FindCatalogSql() == null) Directory.SetCurrentDirectory(Repo());
        LocalServer.Start();
    }

    /// <summary>
    /// Two GetDirectoryName calls on this source file's path give the folder above tests, so a path
    /// ending in tests/DataTests.cs yields its parent folder.
    /// </summary>
    static string Repo([System.Runtime.CompilerServices.CallerFilePath] string f = "") => Path.GetDirectoryName(Path.GetDirectoryName(f));

    /// <summary>Adds a component as a scene holds it: fields wired before Awake.</summary>
    static T Add<T>(Action<T> wire = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // The object is inactive while the component is added, so its Awake only runs at
        // SetActive(true), after wire has set the fields.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    Downloader AddDownloader()
    {
        // The connection warning is added first so the Downloader has it available when it wakes.
        // A later test reads its CanvasGroup alpha.
        Add<CanvasGroup>().gameObject.AddComponent<NetworkConnectionWarning>();
        // The connection test fetches the public key file from the local server, a URL that
        // succeeds while the server is up.
        return Add<Downloader>(d => d.connectionTestUrl = LocalServer.Url + "publicKey.pem");
    }

    /// <summary>
    /// forced sets forcedInternetConnection. The warning Text is where a licence message would
    /// appear.
    /// </summary>
    LoadDB AddLoadDB(bool forced) => Add<LoadDB>(l => { l.dbName = DbName; l.company = "garneno"; l.forcedInternetConnection = forced; l.warning = Add<Text>(); });

    /// <summary>
    /// Resolves a path relative to the folder of the server's database, where the served files lie.
    /// </summary>
    static string Server(string rel = "") => Path.Combine(Path.GetDirectoryName(LocalServer.Server.DatabasePath), rel);

    [Fact]
    public void LoadDB_UsesDeviceDatabaseUnforced_UpdateAndForcedStartFindNoLicence()
    {
        LocalServer.PlaceDatabase(DataPath, DbName);
        string db = Path.Combine(DataPath, DbName);
        var downloader = AddDownloader();
        var load = AddLoadDB(false);
        // Unforced, LoadDB takes the database already on the device. The log shows the licence
        // host was tried and refused.
        Assert.True(Until(() => load.DbExists && Logged("unknown connection: https://cdn.example/")));
        Assert.True(File.Exists(db));

        // UpdateDB fetches the licensed database again: the licence host refuses, nothing is left.
        load.UpdateDB();
        Assert.True(Until(() => Log.Count(l => l.Contains("unknown connection: https://cdn.example/")) == 2));
        Assert.False(load.DbExists);
        Assert.False(File.Exists(db));

        // The first loader is destroyed so only the forced one reacts to the connection events.
        UnityEngine.Object.Destroy(load.gameObject);
        bool lost = false;
        downloader.LostConnection += (s, e) => lost = true;
        load = AddLoadDB(true);
        // A forced start turns the refused licence host into a lost connection and activates the
        // warning.
        Assert.True(Until(() => lost));
        Assert.True(Logged("#+Activate()"));
        // The probe reaches the stand-in, so the connection comes back and LoadDB downloads again: refused again.
        Assert.True(Until(() => Log.Count(l => l.Contains("OnLostConnection")) >= 2));
        Assert.True(Log.Count(l => l.Contains("Download DB: 'garneno/" + DbName + "'")) >= 2);
        Assert.False(load.DbExists || File.Exists(db));
        // The refused https licence host is a lost connection under a forced start; only a 404 would reach the licence warning.
        Assert.True(string.IsNullOrEmpty(load.warning.text));
    }

    [Fact]
    public void Downloader_RunsMaxDownloadsPriorityFirst_404_LostConnection()
    {
        var d = AddDownloader();
        // At most two downloads may run at a time.
        d.maxDownloads = 2;
        // Takes five served files and builds their URLs from the paths relative to the server
        // folder.
        var urls = Directory.GetFiles(Server("Android"), "*", SearchOption.AllDirectories).Take(5)
            .Select(f => LocalServer.Url + f.Substring(Server().Length).TrimStart('/')).ToList();
        // The destination mirrors the URL's path under DataPath/dl.
        string Dest(string url) => Path.Combine(DataPath, "dl", url.Substring(LocalServer.Url.Length));
        foreach (var u in urls.Take(4)) d.QueueDownloadFile(u, Dest(u));
        d.QueueDownloadFile(urls[4], Dest(urls[4]), true);
        EngineHost.Frame();
        // After one frame only the priority download is running, even though two slots exist. The
        // four normal downloads wait.
        Assert.Equal(new[] { urls[4] }, d.activeDownloadRoutines.Keys);
        d.QueueDownloadFile(urls[4], Dest(urls[4]), true);   // running already: ignored
        Assert.Single(Log, l => l.Contains("Queued Download: " + urls[4] + " to "));
        var probe = Add<CountProbe>(p => p.d = d);   // counts after the Downloader's Update, before coroutines finish
        // Progress 1 means a download finished. The probe shows no more than two ever ran at once,
        // and each file is byte-identical to the server's.
        Assert.True(Until(() => urls.All(u => d.downloadsRelProgress[Dest(u)] == 1)));
        Assert.Equal(2, probe.most);
        Assert.All(urls, u => Assert.Equal(File.ReadAllBytes(Server(u.Substring(LocalServer.Url.Length))), File.ReadAllBytes(Dest(u))));

        string missing = LocalServer.Url + "Android/missing";
        // A missing file ends with progress -1 and a URLNotFoundException stored under its URL. It
        // does not count as a lost connection.
        d.QueueDownloadFile(missing, Dest(missing));
        Assert.True(Until(() => d.downloadsRelProgress[Dest(missing)] == -1 && d.downloadExceptions.ContainsKey(missing)));
        Assert.IsType<URLNotFoundException>(d.downloadExceptions[missing]);
        Assert.False(Downloader.ConnectionLost);

        // A server that stops sending after 2,000 of 100,000 bytes: the download fails after the timeout and frees its slot.
        // The timeout is fixed when first read: 10 s if an earlier test read it under a forced connection, else 1 s.
        var stall = new TcpListener(IPAddress.Loopback, 0);
        stall.Start();
        Socket client = null;
        // The listener answers once, with a header promising 100000 bytes followed by 2000 zero
        // bytes, then sends nothing more while keeping the socket open.
        stall.BeginAcceptSocket(r => { client = stall.EndAcceptSocket(r); client.Receive(new byte[4096]); client.Send(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n").Concat(new byte[2000]).ToArray()); }, null);
        string stalled = "http://127.0.0.1:" + ((IPEndPoint)stall.LocalEndpoint).Port + "/stall";
        d.QueueDownloadFile(stalled, Path.Combine(DataPath, "stall"));
        bool ended = Until(() => d.downloadsRelProgress[Path.Combine(DataPath, "stall")] == -1 && !d.activeDownloadRoutines.ContainsKey(stalled), 1500);
        // client stays null if nothing connected, hence the null-conditional close.
        client?.Close();
        stall.Stop();
        Assert.True(ended);

        // With a forced connection a failing host is a lost connection. A probe that gets no answer is tried
        // again after the timeout; once the probe reaches the stand-in, the connection is back.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        string standIn = d.connectionTestUrl, noAnswer = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/probe";
        d.connectionTestUrl = noAnswer;
        LoadDB.ForcedInternetConnection = true;
        bool lost = false, back = false;
        d.LostConnection += (s, e) => lost = true;
        d.ReestablishedConnection += s => back = true;
        // Nothing listens on port 1, so the download fails at once and, with the forced flag,
        // counts as a lost connection.
        d.QueueDownloadFile("http://127.0.0.1:1/x", Path.Combine(DataPath, "x"));
        // At least two reconnection attempts against the silent probe show it is retried after
        // each timeout.
        Assert.True(Until(() => lost && Log.Count(l => l.Contains("Try to reestablish network connection to '" + noAnswer + "'")) >= 2, 2500));
        Assert.True(Downloader.ConnectionLost && Logged("#+Activate()") && Logged("Download from '" + noAnswer + "' timed out."));
        d.connectionTestUrl = standIn;
        Assert.True(Until(() => back, 2500));
        Assert.False(Downloader.ConnectionLost);
        // Once the connection is back, the warning is hidden again with alpha 0.
        Assert.Equal(0, UnityEngine.Object.FindObjectOfType<NetworkConnectionWarning>().GetComponent<CanvasGroup>().alpha);

        // A connection test that gets no answer counts as a lost connection and starts the regain loop.
        LoadDB.ForcedInternetConnection = false;
        d.connectionTestUrl = noAnswer;
        back = false;
        d.TestInternetConnection();
        Assert.True(Until(() => Downloader.ConnectionLost, 2500));
        d.connectionTestUrl = standIn;
        Assert.True(Until(() => back, 2500));

        // Both slots busy with a priority and a normal download: a second priority URL stops the normal one,
        // which frees its slot, waits in the queue and runs again once the held requests fail.
        string prio = noAnswer + "/prio", normal = noAnswer + "/normal", prio2 = noAnswer + "/prio2";
        d.QueueDownloadFile(prio, Path.Combine(DataPath, "prio"), true);
        EngineHost.Frame();
        d.QueueDownloadFile(normal, Path.Combine(DataPath, "normal"));
        EngineHost.Frame();
        d.QueueDownloadFile(prio2, Path.Combine(DataPath, "prio2"), true);
        EngineHost.Frame();
        // The keys are sorted because the order of the routines dictionary is not asserted.
        Assert.Equal(new[] { prio, prio2 }, d.activeDownloadRoutines.Keys.OrderBy(k => k));
        Assert.True(d.queuedDownloads.ContainsKey(normal));
        // Stopping the listener makes the held requests fail, so the normal download ends with -1
        // and both the slots and the queue empty.
        silent.Stop();
        Assert.True(Until(() => d.downloadsRelProgress[Path.Combine(DataPath, "normal")] == -1 && d.activeDownloadRoutines.Count == 0 && d.queuedDownloads.Count == 0));
    }

    /// <summary>
    /// Sets up a connected catalog: database on the device, downloader, unforced LoadDB and a
    /// DBCalls using that loader.
    /// </summary>
    DBCalls AddCatalog(out LoadDB load)
    {
        LocalServer.PlaceDatabase(DataPath, DbName);
        AddDownloader();
        var l = load = AddLoadDB(false);
        return Add<DBCalls>(c => c.dbLoader = l);
    }

    /// <summary>
    /// Reads the first column as integers sorted ascending, so the row order of a query does not
    /// matter.
    /// </summary>
    static int[] Ids(TableContainer t) => t.ColumnToIntArray(0).OrderBy(i => i).ToArray();

    [Fact]
    public void DBCalls_MinusOneUntilConnected_ThenEachQueryKindAnswers()
    {
        var db = AddCatalog(out _);
        // Before the connection is open a query is not started and returns -1 instead of a call
        // id.
        Assert.Equal(-1, db.GetAllTypes());
        Assert.True(Until(() => db.Connected));
        int missing = db.LoadTableContent("missing");   // throws when it runs; the queries after it still run
        // Each query returns a call id, used as the key for a check of its result table.
        var calls = new Dictionary<int, Func<TableContainer, bool>>
        {
            [db.LoadTableContent("producttype")] = t => t.rowCount == 4,
            [db.LoadRowOfTable("collection", 2)] = t => t[0][1] == "Modern",
            [db.GetMatchingPatterns(100001, 2)] = t => Ids(t).SequenceEqual(new[] { 12 }),
            [db.GetMatchingProductsByPattern(15, 2)] = t => Ids(t).SequenceEqual(new[] { 100003, 100004 }),
            [db.GetProductsOfType("Tile")] = t => Ids(t).SequenceEqual(new[] { 100003, 100004 }),
            [db.GetProductsOfTypes(new List<string> { "Parquet", "Laminate" })] = t => Ids(t).SequenceEqual(new[] { 100001, 100002, 100005 }),
            [db.GetProductsOfTypes(new List<string>())] = t => t.rowCount == 0,
            [db.GetProductsOfCollection("Bestseller")] = t => Ids(t).SequenceEqual(new[] { 100001, 100003 }),
            [db.GetProductsOfBrightness("LIGHT")] = t => Ids(t).SequenceEqual(new[] { 100001, 100004 }),
            [db.GetMaterialCountOfPattern(12)] = t => t[0][0] == "2",
            [db.GetAllCollections()] = t => t.rowCount == 3,
            [db.GetAllShaderparameter(100001)] = t => t[0][1].EndsWith("am_100001") && t[0][2] == "V4",
            [db.GetJointSizeByProductId(100003)] = t => t[0][0] == "2",
            [db.GetJointByProductId(100003)] = t => t[0][0] == "2",
            [db.GetColorPaletteByProductId(100003)] = t => t.rowCount == 4,
            [db.GetAllPatterns()] = t => t.rowCount == 16,
            [db.GetIdFromPatternName("Kiste")] = t => t[0][0] == "11",
            [db.GetInfoBoxById(100001)] = t => t[0][0] == "Eiche Natur" && t[0][4] == "Parquet",
            [db.GetAllTexturesForProductId(100001)] = t => t[0][0].EndsWith("joint_01_albedo") && t[0][2].EndsWith("am_100001"),
            [db.GetAllPatternPreviewsForProductId(100005)] = t => t.rowCount == 3,
            [db.GetProductPreviewForProductId(100002)] = t => t[0][0].EndsWith("preview_100002"),
            [db.GetProductInfosOf(new List<int> { 100001, 100002 })] = t => t.rowCount == 2,
            [db.GetAllPatternForProductIds(new List<int> { 100003 })] = t => Ids(t).Distinct().SequenceEqual(new[] { 14, 15, 16 }),
            [db.GetAllProductIds()] = t => t.rowCount == 5,
        };
        // Waits until every call id reports completion, then runs each check against its result.
        Assert.True(Until(() => calls.Keys.All(db.DbCallCompleted)));
        foreach (var c in calls) Assert.True(c.Value(db.DbCallResult(c.Key)), "call " + c.Key);
        // The failure of the query on the missing table surfaces when its completion is asked for.
        Assert.Throws<Exception>(() => db.DbCallCompleted(missing));

        // GetOverlap keeps the values present in every array: 2 and 4 appear in all three.
        Assert.Equal(new[] { 2, 4 }, DBCalls.GetOverlap(new List<int[]> { new[] { 1, 2, 3, 4 }, new[] { 4, 2, 6 }, new[] { 2, 4 } }));
        // GetDifference keeps the values of the first array that are absent from the second: 1 and
        // 3.
        Assert.Equal(new[] { 1, 3 }, DBCalls.GetDifference(new[] { 1, 2, 3, 4 }, new[] { 4, 2, 6 }));
    }

    [Fact]
    public void DBConnection_WritesRunEachTime_EachColumnKeepsItsValue_DisconnectBeforeAnyCommand()
    {
        Directory.CreateDirectory(DataPath);
        string file = Path.Combine(DataPath, "rows.sqlite");
        // Connecting and disconnecting before any command must work, and it leaves the file so the
        // second connection opens it.
        new DBConnection(file).Disconnect();
        var conn = new DBConnection(file);
        conn.ExecuteSQLCommand("CREATE TABLE t (ID INTEGER, Name mediumtext, Area REAL, Stamp int(11))");
        // The identical insert runs twice, giving two rows; a repeated command is not skipped.
        conn.ExecuteSQLCommand("INSERT INTO t VALUES (1, NULL, 0.5, 5000000000)");
        conn.ExecuteSQLCommand("INSERT INTO t VALUES (1, NULL, 0.5, 5000000000)");
        var rows = conn.ExecuteSQLCommand("SELECT * FROM t");
        Assert.Equal(2, rows.rowCount);
        // The NULL name comes back as an empty string, 0.5 as 0.5, and 5000000000, which exceeds a
        // 32-bit int, keeps all its digits.
        Assert.Equal(new[] { "1", "", "0.5", "5000000000" }, rows[1]);
        conn.Disconnect();
    }

    [Fact]
    public void UserPatternSelection_FromText_KeepsNameMaterialsAndRotationInAnyCulture()
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // Turkish culture uses a comma as the decimal separator and has its own casing rules for
        // i. Parsing 22.5 and the pattern name therefore only succeed if culture is not applied.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
        try
        {
            // Two TileData components passed with the selection. The material count asserted below
            // is 2.
            var tiles = new List<de.garneno.EB.DataStructures.TileData> { Add<de.garneno.EB.DataStructures.TileData>(), Add<de.garneno.EB.DataStructures.TileData>() };
            var s = new de.garneno.EB.DataStructures.UserPatternSelection("verband_kiste_2artikel", 12, "22.5", tiles, new List<de.garneno.EB.DataStructures.ProductInfo>(), null);
            Assert.Equal(de.garneno.EB.Enums.PatternName.VERBAND_KISTE_2ARTIKEL, s.pattern);
            Assert.Equal(22.5f, s.rotation);
            Assert.Equal(2, s.materialCount);
        }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void LoadAssetBundlesToDevice_ProductAndPreviewBundlesLandAndAreDeleted()
    {
        var db = AddCatalog(out _);
        var assets = Add<LoadAssetBundlesToDevice>(l => l.assetBundleSource = LocalServer.Url);
        Assert.True(Until(() => db.Connected));
        var ids = new List<int> { 100001 };
        assets.CheckAndPrepareAssetBundlesForProducts(ids);
        assets.CheckPreviewAssets(ids);
        // Each progress query takes its own id from NextProgressId.
        int product = assets.NextProgressId, preview = assets.NextProgressId;
        assets.StartCoroutine(assets.GetProgressOfProductDownload(ids, product));
        assets.StartCoroutine(assets.GetProgressOfPreviewDownload(ids, preview));
        // Progress 1 for both ids means the product and preview bundles are complete. The files
        // are then compared byte for byte with the server's.
        Assert.True(Until(() => assets.progressQuerys[product] == 1 && assets.progressQuerys[preview] == 1));
        foreach (var f in new[] { "Textures/Tiles/100001", "Textures/Joints/joint_01.manifest", "Previews/Products/100001", "Previews/Patterns/verband_kiste_2artikel" })
            Assert.Equal(File.ReadAllBytes(Server("Android/Garneno/AssetBundles/" + f)), File.ReadAllBytes(Path.Combine(DataPath, "Garneno/AssetBundles", f)));
        // DeleteAssets removes the whole local bundle folder.
        assets.DeleteAssets();
        Assert.False(Directory.Exists(Path.Combine(DataPath, "Garneno/AssetBundles")));
    }

    [Fact]
    public void AssetBundleLoader_LoadsSpritesTexturesArrays_ExpiresAndLoadsAgain()
    {
        // The bundles as LoadAssetBundlesToDevice leaves them, and the one AssetBundleLoadingTest asks for.
        void Place(params string[] bundles)
        {
            foreach (var b in bundles)
            {
                // Copies each bundle from the server folder into the local bundle folder, creating
                // parent folders as needed.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(DataPath, "Garneno/AssetBundles", b)));
                File.Copy(Server("Android/Garneno/AssetBundles/" + b), Path.Combine(DataPath, "Garneno/AssetBundles", b));
            }
        }
        Place("Textures/Tiles/100001", "Textures/Joints/joint_01", "Previews/Products/100001");
        string testBundle = Path.Combine(DataPath, "Garneno/AssetBundles/Textures/Tiles/35992009");
        // The test bundle is written as a zip archive holding one 4 by 4 PNG under the entry name
        // the loading test asks for.
        using (var zip = ZipFile.Open(testBundle, ZipArchiveMode.Create))
        using (var s = zip.CreateEntry("am_35992009-test/0.png").Open())
        {
            var png = new Texture2D(4, 4).EncodeToPNG();
            s.Write(png, 0, png.Length);
        }
        // Textures expire after 1 s and bundles after 1.5 s, so the 1600 ms sleep below outlasts
        // both.
        var loader = Add<AssetBundleLoader>(l => { l.defaultTextureExpireTime = 1f; l.defaultBundleExpireTime = 1.5f; });
        var test = Add<MeshRenderer>().gameObject.AddComponent<AssetBundleLoadingTest>();
        EngineHost.Frame();
        test.StartCoroutine(test.LoadTextureTest());
        Assert.True(Until(() => Logged("Texture loaded")));
        Assert.IsType<Texture2DArray>(test.GetComponent<Renderer>().material.GetTexture("_MainTex"));

        string array = "Garneno/AssetBundles/Textures/Tiles/100001/am_100001", tex = "Garneno/AssetBundles/Textures/Joints/joint_01/joint_01_albedo",
            sprite = "Garneno/AssetBundles/Previews/Products/100001/preview_100001";
        // The second pass loads the same assets after they expired, showing that expiry does not
        // block a reload.
        for (int pass = 0; pass < 2; pass++)
        {
            loader.StartCoroutine(loader.RequestTextureArray(array, "albedo"));
            loader.StartCoroutine(loader.RequestTexture(tex));
            loader.RequestSprite(sprite);
            Assert.True(Until(() => loader.GetTextureArray(array + "-albedo") != null && loader.GetTexture(tex) != null && loader.GetSprite(sprite) != null));
            // The albedo array holds 4 layers.
            Assert.Equal(4, loader.GetTextureArray(array + "-albedo").depth);
            // After sleeping past both expiry times, one frame lets the loader drop the array, the
            // texture and the sprite.
            System.Threading.Thread.Sleep(1600);
            EngineHost.Frame();
            Assert.Null(loader.GetTextureArray(array + "-albedo"));
            Assert.Null(loader.GetTexture(tex));
            Assert.Null(loader.GetSprite(sprite));
        }

        // An array and a texture asked for before their bundles are on the device load when asked for again once they are.
        string tile = "Garneno/AssetBundles/Textures/Tiles/100003/am_100003", preview = "Garneno/AssetBundles/Previews/Patterns/verband_kiste/preview_verband_kiste";
        loader.StartCoroutine(loader.RequestTextureArray(tile, "albedo"));
        loader.StartCoroutine(loader.RequestTexture(preview));
        // The bundles are placed only after the first requests, which therefore cannot load. The
        // repeated requests then succeed.
        Place("Textures/Tiles/100003", "Previews/Patterns/verband_kiste");
        loader.StartCoroutine(loader.RequestTextureArray(tile, "albedo"));
        loader.StartCoroutine(loader.RequestTexture(preview));
        Assert.True(Until(() => loader.GetTextureArray(tile + "-albedo") != null && loader.GetTexture(preview) != null));
    }

    [Fact]
    public void Cryption_KeyFromServer_ServerOpensUploadAndReplyDecrypts()
    {
        // Started with the servers down: the key is fetched once they are back.
        LocalServer.Stop();
        var d = AddDownloader();
        var crypt = Add<Cryption>(c => c.publicKeyUrl = LocalServer.Url + "publicKey.pem");
        // With the servers down the key download fails, shown by a negative progress value.
        Assert.True(Until(() => d.downloadsRelProgress.Values.Any(p => p < 0)));
        LocalServer.Start();
        // After the server restarts, Cryption fetches the key on its own.
        Assert.True(Until(() => crypt.publicKeyLoaded));
        var tex = new Texture2D(8, 8);
        var form = new WWWForm();
        // The AES key is sent encrypted, and the image is encrypted with that AES key.
        form.AddBinaryData("aes_key", crypt.CreateEncryptedAES());
        form.AddBinaryData("image", crypt.EncryptTexture2D(tex));
        var upload = new WWW(LocalServer.Url + "?aes=aes", form);
        Assert.True(Until(() => upload.isDone) && upload.error == null, upload.text);
        // The server decrypts the upload, stores the PNG and replies with its relative path. The
        // stored file equals the original encoding.
        Assert.Equal(tex.EncodeToPNG(), File.ReadAllBytes(Server(upload.text)));
        // The second request names the stored image and two points, both at a height of 0.4.
        var seg = new WWW(LocalServer.Url + "?path=" + upload.text + "&leftx=0&lefty=0.4&rightx=1&righty=0.4");
        Assert.True(Until(() => seg.isDone) && seg.error == null, seg.text);
        byte[] reply = crypt.DecryptWWW(seg);
        // The decrypted reply carries the start of the PNG signature in bytes 20 to 23.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, reply.Skip(20).Take(4));
    }

    [Fact]
    public void GenericTableCall_EachCallKindFillsTableContent_FailureLeavesNull()
    {
        // serverName is host and port without a scheme.
        var g = Add<DB.GenericTableCall>(c => c.serverName = "127.0.0.1:" + LocalServer.Port);
        var checks = new Dictionary<int, Func<DB.TableContainer, bool>>();
        // Each call takes the next id, registers its check and starts the call's coroutine with
        // that id.
        void Call(Func<int, IEnumerator> start, Func<DB.TableContainer, bool> check) { int id = g.NextTableCallId; checks[id] = check; g.StartCoroutine(start(id)); }
        Call(id => g.LoadTableContent("producttype", id), t => t.rowCount == 4);
        Call(id => g.LoadRowOfTable("collection", 2, id), t => t[0][1] == "Modern");
        Call(id => g.GetMatchingPatterns(100001, 2, id), t => t[0][0] == "12");
        Call(id => g.GetMatchingProductsByPattern(15, 2, id), t => t.rowCount == 2);
        Call(id => g.GetProductsOfType("Tile", id), t => t.rowCount == 2);
        Call(id => g.GetProductsOfTypes(new List<string> { "Parquet", "Laminate" }, id), t => t.rowCount == 3);
        Call(id => g.GetProductsOfCollection("Bestseller", id), t => t.rowCount == 2);
        Call(id => g.GetProductsOfBrightness(de.garneno.EB.Enums.TileBrightness.LIGHT, id), t => t.rowCount == 2);
        Call(id => g.GetMaterialCountOfPattern(12, id), t => t[0][0] == "2");
        Call(id => g.GetAllTypes(id), t => t.rowCount == 4);
        Call(id => g.GetAllCollections(id), t => t.rowCount == 3);
        Call(id => g.GetAllShaderparameter(100001, id), t => t[0][1].EndsWith("am_100001"));
        Call(id => g.GetJointSizeByProductId(100003, id), t => t[0][0] == "2");
        Call(id => g.GetJointByProductId(100003, id), t => t[0][0] == "2");
        Call(id => g.GetColorPaletteByProductId(100003, id), t => t.rowCount == 4);
        Call(id => g.GetAllPatterns(id), t => t.rowCount == 16);
        Call(id => g.GetIdFromPatternName("Kiste", id), t => t[0][0] == "11");
        Call(id => g.GetInfoBoxById(100001, id), t => t[0][0] == "Eiche Natur");
        // upToDate becomes true per id once the call has ended, whether or not it returned rows.
        Assert.True(Until(() => checks.Keys.All(id => g.upToDate[id])));
        foreach (var c in checks) Assert.True(c.Value(g.tableContent[c.Key]), "call " + c.Key);

        string dbFile = LocalServer.Server.DatabasePath;
        // With the database file moved away, the call still completes but leaves null content. The
        // finally moves the file back even when an assertion fails.
        File.Move(dbFile, dbFile + ".away");
        try
        {
            int failed = g.NextTableCallId;
            g.StartCoroutine(g.GetAllTypes(failed));
            Assert.True(Until(() => g.upToDate[failed]));
            Assert.Null(g.tableContent[failed]);
        }
        finally { File.Move(dbFile + ".away", dbFile); }

        g.serverName = "127.0.0.1:1";   // nothing listens there: an empty reply with an error
        int unreachable = g.NextTableCallId;
        g.StartCoroutine(g.GetAllTypes(unreachable));
        Assert.True(Until(() => g.upToDate[unreachable]));
        Assert.Null(g.tableContent[unreachable]);
    }
}

/// <summary>
/// Its Update samples the number of running downloads every frame and keeps the largest seen in
/// most.
/// </summary>
public class CountProbe : MonoBehaviour
{
    public Downloader d;
    public int most;
    void Update() => most = Math.Max(most, d.activeDownloadRoutines.Count);
}
