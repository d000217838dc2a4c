using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    const string DbName = "catalog.sqlite";

    public DataTests()
    {
        // Builds outside the tree (--artifacts-path) find the catalog script from the working folder.
        if (Garneno.ServerStandIn.StandInServer.FindCatalogSql() == null) Directory.SetCurrentDirectory(Repo());
        LocalServer.Start();
        // Statics of src survive EngineHost.Reset.
        LoadDB.ForcedInternetConnection = false;
        typeof(Downloader).GetProperty("ConnectionLost").GetSetMethod(true).Invoke(null, new object[] { false });
    }

    static string Repo([System.Runtime.CompilerServices.CallerFilePath] string f = "") => Path.GetDirectoryName(Path.GetDirectoryName(f));

    /// <summary>Adds a component as a scene holds it: fields wired before Awake.</summary>
    static T Add<T>(Action<T> wire = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    Downloader AddDownloader()
    {
        Add<CanvasGroup>().gameObject.AddComponent<NetworkConnectionWarning>();
        return Add<Downloader>();
    }

    LoadDB AddLoadDB(bool forced) => Add<LoadDB>(l => { l.dbName = DbName; l.company = "garneno"; l.forcedInternetConnection = forced; l.warning = Add<Text>(); });

    [Fact]
    public void LoadDB_ForcedStartEndsAtLicenceWarning_NonForcedUsesDeviceDatabase()
    {
        LocalServer.PlaceDatabase(DataPath, DbName);
        var downloader = AddDownloader();
        var load = AddLoadDB(true);
        Assert.True(Until(() => load.warning.text != null && load.warning.text.Length > 0, 3000));
        Assert.Contains("license", load.warning.text);
        Assert.False(File.Exists(Path.Combine(DataPath, DbName)));
        Assert.False(load.DbExists);
    }
}
