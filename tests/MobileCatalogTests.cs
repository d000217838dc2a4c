/*
 * Drives the mobile app's disclaimer and catalog through the engine host frame by frame, with the
 * local server and app version set per test in the constructor. Start prepares the data path,
 * loads scene 0 and runs three frames. StartCatalog goes on to tap Accept and waits until the
 * catalog manager exists. Assertions read visible tile ids through the Catalog helpers, the filter
 * dropdowns, and the ground's material once WaitFloor reports the floor laid. Catalog.Settle or a
 * FramesUntil wait comes between a tap and any check of its effect.
 */
using System.IO;
using System.Linq;
using de.garneno.EB.Universal.UI;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The mobile app's disclaimer and catalog, started as the example starts them.</summary>
public class MobileCatalogTests : EngineTest
{
    /// <summary>
    /// Runs after EngineTest's constructor has reset the engine. The server and version are
    /// therefore set again for every test, before any scene loads.
    /// </summary>
    public MobileCatalogTests()
    {
        LocalServer.Start();
        Application.StandInVersion = "1.0";
    }

    /// <summary>
    /// May be called more than once in one test to relaunch the app on the same data path. The
    /// three frames let scene 0 build its Accept button, which callers look up by name.
    /// </summary>
    void Start()
    {
        MobileApp.Prepare(DataPath);
        SceneManager.LoadSceneAsync(0);
        EngineHost.Frames(3);
    }

    /// <summary>Starts the catalog; beforeAccept runs on the disclaimer, before the catalog scene is built.</summary>
    CatalogManager StartCatalog(System.Action beforeAccept = null)
    {
        // The order matters: beforeAccept sees the disclaimer while the database and scene
        // registrations can still be changed, before Accept builds the catalog from them.
        Start();
        beforeAccept?.Invoke();
        GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
        // Manager is only read after WaitStarted has succeeded.
        Assert.True(Catalog.WaitStarted());
        return Catalog.Manager;
    }

    [Fact]
    public void DisclaimerIsStoredAndSkippedNextTime_NewVersionDeletesPhotosOnce()
    {
        // A photo file is placed before the first launch, so the start-up cleanup has something to
        // delete.
        string images = Path.Combine(DataPath, "UserImages");
        Directory.CreateDirectory(images);
        File.WriteAllText(Path.Combine(images, "1.bin"), "");
        Start();
        Assert.False(File.Exists(Path.Combine(images, "1.bin")));
        // Until Accept is tapped only the disclaimer is up, and scene 1 is not loaded.
        Assert.False(Catalog.SceneLoaded(1));
        GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
        EngineHost.Frames(2);
        // Accepting stores this value under the key; the next Start reads it to skip the
        // disclaimer.
        Assert.Equal(3, PlayerPrefs.GetInt("mobileDataDisclamer"));
        Assert.True(Catalog.SceneLoaded(0) && Catalog.SceneLoaded(1));

        // The same version again: the photo stays and the catalog loads without a tap.
        File.WriteAllText(Path.Combine(images, "2.bin"), "");
        // Relaunch with the same data path and version: the stored key skips the tap, scene 1
        // loads within two frames, and 2.bin survives.
        Start();
        EngineHost.Frames(2);
        Assert.True(Catalog.SceneLoaded(1));
        Assert.True(File.Exists(Path.Combine(images, "2.bin")));
    }

    [Fact]
    public void CatalogStartShowsPreviewsAndFilterOptionsFromTheDatabase()
    {
        var m = StartCatalog();
        // Scene 0 is unloaded once the catalog has started.
        Assert.False(Catalog.SceneLoaded(0));
        Assert.Equal(0f, Object.FindObjectOfType<NetworkConnectionWarning>().GetComponent<CanvasGroup>().alpha);
        // A warning activated twice while it blinks stays hidden once hidden.
        var warning = Object.FindObjectOfType<NetworkConnectionWarning>();
        // Activate, two frames, Activate again, then Hide: after twenty frames the alpha is still
        // 0, so the second Activate during the blink does not undo Hide.
        warning.Activate();
        EngineHost.Frames(2);
        warning.Activate();
        warning.Hide();
        EngineHost.Frames(20);
        Assert.Equal(0f, warning.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(new[] { 100001, 100002, 100003, 100004, 100005 }, Catalog.Visible(m.materialTabs[0]));
        Assert.All(m.materialTabs[0].tilePreviewParent.GetComponentsInChildren<Image>().Where(i => i.name == "Image"), i => Assert.NotNull(i.sprite));
        Assert.Equal(16, m.patternTab.TileCount);
        Assert.Equal(new[] { "Collection", "Klassik", "Modern", "Bestseller" }, Catalog.Find<Dropdown>("CollectionFilter").options.Select(o => o.text));
        // Seventeen options, one more than the 16 pattern tiles above.
        Assert.Equal(17, Catalog.Find<Dropdown>("PatternFilter").options.Count);
        Assert.Equal(new[] { "Type", "Parquet", "Tile", "Laminate", "Vinyl" }, Catalog.Find<Dropdown>("TypeFilter").options.Select(o => o.text));
    }

    [Fact]
    public void FiltersNarrowTheMaterialTilesAndResetBringsAllBack()
    {
        var m = StartCatalog();
        // The filters still act after the catalog was disabled and enabled again.
        m.enabled = false;
        m.enabled = true;
        var tab = m.materialTabs[0];
        var all = new[] { 100001, 100002, 100003, 100004, 100005 };
        // Option 1 of the type list is "Parquet", which leaves products 100001 and 100002.
        Catalog.Choose("TypeFilter", 1);
        Assert.Equal(new[] { 100001, 100002 }, Catalog.Visible(tab));
        var tile = Catalog.Find<TypeButton>("TileButton");
        Catalog.Click(tile);
        Assert.Equal(new[] { 100003, 100004 }, Catalog.Visible(tab));
        // A second click on the same type button toggles it off again.
        Catalog.Click(tile);
        var colours = Object.FindObjectsOfType<ColorFilter>();
        Catalog.Click(Catalog.Find<ColorFilter>("DARKFilter"));
        Assert.Equal(new[] { 100002 }, Catalog.Visible(tab));
        // With every colour selected, the filter lets all five products through, just as with none
        // selected.
        foreach (var c in colours.Where(c => c.name != "DARKFilter")) Catalog.Click(c);
        Assert.Equal(all, Catalog.Visible(tab));
        // Clicking each colour once more clears them before the dropdown checks.
        foreach (var c in colours) Catalog.Click(c);
        // Option 1 is "Klassik": 100001 and 100002.
        Catalog.Choose("CollectionFilter", 1);
        Assert.Equal(new[] { 100001, 100002 }, Catalog.Visible(tab));
        // Pattern option 14 together with "Klassik" matches nothing, so the filters combine.
        Catalog.Choose("PatternFilter", 14);
        Assert.Empty(Catalog.Visible(tab));
        // The none entry is found by its name, not by index; the pattern filter stays and gives
        // 100003 and 100004.
        Catalog.Choose("CollectionFilter", Catalog.Find<Dropdown>("CollectionFilter").options.FindIndex(o => o.text == DropDownFilter.noneSelectionValueName));
        Assert.Equal(new[] { 100003, 100004 }, Catalog.Visible(tab));
        m.ResetFilter();
        // ResetFilter needs a Settle before the tiles show again.
        Catalog.Settle();
        Assert.Equal(all, Catalog.Visible(tab));
    }

    [Fact]
    public void PredownloadWithoutAnAssignedDownloaderStartsTheCatalog()
    {
        StartCatalog(() =>
        {
            // Replaces the builder of scene 1: the catalog is built as usual, but is told to
            // predownload with no downloader set.
            EngineHost.RegisterScene(1, "Catalog", () =>
            {
                MobileApp.BuildCatalog();
                var c = GameObject.Find("AppManager").GetComponent<CatalogManager>();
                c.predownloadProducts = true;
                c.assetDownloader = null;
            });
            // Start resets the engine, so the log is listened to again.
            Application.logMessageReceivedThreaded += (text, stack, type) => { lock (Log) Log.Add(text); };
        });
        Assert.True(Logged("Downloaded Products: 1"));
    }

    [Fact]
    public void AFloorUpdateForAProductWithoutAJointRowEndsAndTheNextProductIsLaid()
    {
        // The laminate (product 100005) has no joint.
        var m = StartCatalog(() =>
        {
            // The database file in DataPath is edited before the catalog reads it. ClearAllPools
            // keeps no pooled connection on the file.
            using (var c = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(DataPath, MobileApp.DbName)))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM _x_producttype_joint WHERE ProductType_ID = 3";
                    cmd.ExecuteNonQuery();
                }
            }
            Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
        });
        // A photo is taken and opened to get a ground to lay floors on.
        Photos.SetCameraImage();
        var ground = Photos.OpenGallery(Photos.Gallery, Photos.TakePhoto(Photos.Gallery)).dummyGround;
        Assert.True(Catalog.WaitFloor(m));
        // The laminate is chosen, and the laying direction turned while it loads: its update fails,
        // and the floor keeps its product.
        Catalog.Tap(m.materialTabs[0], 100005);
        Catalog.Settle();
        var compass = Catalog.Find<de.garneno.EB.Mobile.TranformManipulation.AngleInput>("LayingDirectionJoystick");
        Catalog.Turn(compass);
        Catalog.Settle();
        // The failed update leaves the product laid before it, 100001.
        Assert.Equal(100001, ground.curSelection.tileData[0].id);
        Catalog.Tap(m.materialTabs[0], 100001);
        Assert.True(Catalog.WaitFloor(m));
        // The 90 degrees from the turn made during the failed update are kept on the next
        // successful lay.
        Assert.Equal(90f, ground.globalShaderRotation);
    }

    [Fact]
    public void ChoosingAProductShowsItsPatternsJointsAndSecondMaterial()
    {
        var m = StartCatalog();
        // A product with a fixed joint size hides the joint tab.
        Catalog.Tap(m.materialTabs[0], 100001);
        Assert.True(EngineHost.FramesUntil(() => m.materialTabs[0].SelectedId == 100001, 2000));
        // 100001 has a fixed joint size, so the joint tab and the slider both hide.
        Assert.True(EngineHost.FramesUntil(() => !m.jointTab.Active && !Object.FindObjectOfType<JointSlider>().Active, 1000));
        Catalog.Tap(m.materialTabs[0], 100003);
        // Also waits for a pattern to be chosen (SelectedId >= 0) before the tabs are read.
        Assert.True(EngineHost.FramesUntil(() => m.materialTabs[0].SelectedId == 100003 && m.patternTab.SelectedId >= 0, 2000));
        Catalog.Settle();
        Assert.Equal(new[] { 14, 15, 16 }, Catalog.Visible(m.patternTab));
        Assert.True(m.jointTab.Active);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Catalog.Visible(m.jointTab));
        Assert.True(Object.FindObjectOfType<JointSlider>().Active);
        // The second material tab stays hidden until pattern 15 is tapped; then it shows with a
        // selection.
        Assert.False(m.materialTabs[1].Active);
        Catalog.Tap(m.patternTab, 15);
        Assert.True(EngineHost.FramesUntil(() => m.materialTabs[1].Active && m.materialTabs[1].SelectedId > 0, 300));

        // A loaded product chosen while another one loads keeps the selection once that one is loaded.
        var loading = Catalog.Tile(m.materialTabs[0], 100002).GetComponent<PrevManager>();
        Catalog.Tap(m.materialTabs[0], 100002);
        Catalog.Tap(m.materialTabs[0], 100003);
        // Waits until 100002's preview has loaded, then five more frames so any late selection
        // would land.
        Assert.True(EngineHost.FramesUntil(() => loading.ReadyLoaded, 2000));
        EngineHost.Frames(5);
        Assert.Equal(100003, m.materialTabs[0].SelectedId);
        Assert.False(loading.Selected);
        Assert.True(Catalog.Tile(m.materialTabs[0], 100003).GetComponent<PrevManager>().Selected);

    }

    [Fact]
    public void FloorGetsEveryPatternAndAppliesRotationAndJointChanges()
    {
        var m = StartCatalog();
        // The gallery makes a photo's ground current when the photo is opened.
        Photos.SetCameraImage();
        var ground = Photos.OpenGallery(Photos.Gallery, Photos.TakePhoto(Photos.Gallery)).dummyGround;
        Assert.Same(ground, m.curShaderManager);
        // Pattern names are collected across both products to count the distinct patterns laid.
        var laid = new System.Collections.Generic.HashSet<string>();
        foreach (int product in new[] { 100001, 100003 })
        {
            Catalog.Tap(m.materialTabs[0], product);
            Assert.True(EngineHost.FramesUntil(() => m.materialTabs[0].SelectedId == product, 2000));
            Catalog.Settle();
            foreach (int pattern in Catalog.Visible(m.patternTab))
            {
                Catalog.Tap(m.patternTab, pattern);
                Assert.True(Catalog.WaitFloor(m));
                Assert.Equal(pattern, ground.curSelection.patternId);
                Assert.NotNull(ground.m_Material.GetTexture("_TexArray01"));
                if (ground.curSelection.materialCount == 2)
                    Assert.NotNull(ground.m_Material.GetTexture("_TexArray02"));
                // The pattern's slots use as many materials as the pattern has.
                var on = ground.m_Material.GetFloatArray("_ArrayTexToggle");
                Assert.Equal(ground.curSelection.materialCount, ground.m_Material.GetFloatArray("_ArrayTextureID").Where((id, i) => on[i] == 1).Distinct().Count());
                laid.Add(ground.curSelection.pattern.ToString());
            }
        }
        // 16 distinct patterns across 100001 and 100003, the same as the pattern tab's tile count.
        Assert.Equal(16, laid.Count);
        Assert.Contains("Hexagon", m.infoBox.infoText.text);

        // The ids are copied before the turn, to show that rotating does not reassign textures.
        var ids = ground.m_Material.GetFloatArray("_ArrayTextureID").ToArray();
        Catalog.Turn(Catalog.Find<de.garneno.EB.Mobile.TranformManipulation.AngleInput>("LayingDirectionJoystick"));
        Assert.True(Catalog.WaitFloor(m));
        Assert.Equal(90f, ground.globalShaderRotation);
        Assert.Equal(ids, ground.m_Material.GetFloatArray("_ArrayTextureID"));

        var slider = Object.FindObjectOfType<JointSlider>();
        // One step on the slider; the ground's joint width must match the slider's JointWidth to
        // four decimals.
        slider.slider.value += 1;
        Assert.True(Catalog.WaitFloor(m));
        Assert.Equal(slider.JointWidth, ground.jointWidth, 4);
        // The last joint colour is tapped, so the product switch below has to fall back to its
        // palette's first colour.
        var colour = Catalog.Visible(m.jointTab).Last();
        Catalog.Tap(m.jointTab, colour);
        Assert.True(Catalog.WaitFloor(m));
        Assert.Equal(Catalog.Tile(m.jointTab, colour).transform.Find("ProductMask/Image").GetComponent<Image>().color, ground.jointColor);

        // A product whose joint palette lacks the chosen colour gets its palette's first colour; so does the tile again.
        foreach (var (product, first) in new[] { (100005, 5), (100003, 1) })
        {
            Catalog.Tap(m.materialTabs[0], product);
            Assert.True(Catalog.WaitFloor(m));
            Assert.Equal(first, m.jointTab.SelectedId);
            Assert.Equal(Catalog.Tile(m.jointTab, first).transform.Find("ProductMask/Image").GetComponent<Image>().color, ground.jointColor);
        }

        // A second product chosen while the first one's selection loads is laid as well.
        foreach (int gap in new[] { 3, 4, 5 })
        {
            Catalog.Tap(m.materialTabs[0], 100001);
            EngineHost.Frames(gap);
            Catalog.Tap(m.materialTabs[0], 100003);
            Assert.True(Catalog.WaitFloor(m));
            Assert.Equal(100003, ground.curSelection.tileData[0].id);
        }

        // The catalog deactivated while an update loads: the update runs once it is active again.
        int other = Catalog.Visible(m.patternTab).First(p => p != m.patternTab.SelectedId);
        Catalog.Tap(m.patternTab, other);
        // shaderUpToDate turns false and then true again, yet the new pattern is not on the ground
        // until the deactivate and activate cycle.
        Assert.True(EngineHost.FramesUntil(() => !m.shaderUpToDate, 100));
        Assert.True(EngineHost.FramesUntil(() => m.shaderUpToDate, 100));
        Assert.NotEqual(other, ground.curSelection.patternId);
        m.gameObject.SetActive(false);
        m.gameObject.SetActive(true);
        Assert.True(Catalog.WaitFloor(m));
        Assert.Equal(other, ground.curSelection.patternId);

        // Clearing the current ground leaves none.
        m.curShaderManager = null;
        Assert.Null(m.curShaderManager);
    }
}
