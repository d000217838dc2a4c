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
    public MobileCatalogTests()
    {
        LocalServer.Start();
        Application.StandInVersion = "1.0";
    }

    void Start()
    {
        MobileApp.Prepare(DataPath);
        SceneManager.LoadSceneAsync(0);
        EngineHost.Frames(3);
    }

    CatalogManager StartCatalog()
    {
        Start();
        GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
        Assert.True(Catalog.WaitStarted());
        return Catalog.Manager;
    }

    [Fact]
    public void DisclaimerIsStoredAndSkippedNextTime_NewVersionDeletesPhotosOnce()
    {
        string images = Path.Combine(DataPath, "UserImages");
        Directory.CreateDirectory(images);
        File.WriteAllText(Path.Combine(images, "1.bin"), "");
        Start();
        Assert.False(File.Exists(Path.Combine(images, "1.bin")));
        Assert.False(Catalog.SceneLoaded(1));
        GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
        EngineHost.Frames(2);
        Assert.Equal(3, PlayerPrefs.GetInt("mobileDataDisclamer"));
        Assert.True(Catalog.SceneLoaded(0) && Catalog.SceneLoaded(1));

        // The same version again: the photo stays and the catalog loads without a tap.
        File.WriteAllText(Path.Combine(images, "2.bin"), "");
        Start();
        EngineHost.Frames(2);
        Assert.True(Catalog.SceneLoaded(1));
        Assert.True(File.Exists(Path.Combine(images, "2.bin")));
    }

    [Fact]
    public void CatalogStartShowsPreviewsAndFilterOptionsFromTheDatabase()
    {
        var m = StartCatalog();
        Assert.False(Catalog.SceneLoaded(0));
        Assert.Equal(new[] { 100001, 100002, 100003, 100004, 100005 }, Catalog.Visible(m.materialTabs[0]));
        Assert.All(m.materialTabs[0].tilePreviewParent.GetComponentsInChildren<Image>().Where(i => i.name == "Image"), i => Assert.NotNull(i.sprite));
        Assert.Equal(16, m.patternTab.TileCount);
        Assert.Equal(new[] { "Collection", "Klassik", "Modern", "Bestseller" }, Catalog.Find<Dropdown>("CollectionFilter").options.Select(o => o.text));
        Assert.Equal(17, Catalog.Find<Dropdown>("PatternFilter").options.Count);
        Assert.Equal(new[] { "Type", "Parquet", "Tile", "Laminate", "Vinyl" }, Catalog.Find<Dropdown>("TypeFilter").options.Select(o => o.text));
    }

    [Fact]
    public void FiltersNarrowTheMaterialTilesAndResetBringsAllBack()
    {
        var m = StartCatalog();
        var tab = m.materialTabs[0];
        var all = new[] { 100001, 100002, 100003, 100004, 100005 };
        var tile = Catalog.Find<TypeButton>("TileButton");
        Catalog.Click(tile);
        Assert.Equal(new[] { 100003, 100004 }, Catalog.Visible(tab));
        Catalog.Click(tile);
        var colours = Object.FindObjectsOfType<ColorFilter>();
        Catalog.Click(Catalog.Find<ColorFilter>("DARKFilter"));
        Assert.Equal(new[] { 100002 }, Catalog.Visible(tab));
        foreach (var c in colours.Where(c => c.name != "DARKFilter")) Catalog.Click(c);
        Assert.Equal(all, Catalog.Visible(tab));
        foreach (var c in colours) Catalog.Click(c);
        Catalog.Choose("CollectionFilter", 1);
        Assert.Equal(new[] { 100001, 100002 }, Catalog.Visible(tab));
        Catalog.Choose("PatternFilter", 14);
        Assert.Empty(Catalog.Visible(tab));
        Catalog.Choose("CollectionFilter", Catalog.Find<Dropdown>("CollectionFilter").options.FindIndex(o => o.text == DropDownFilter.noneSelectionValueName));
        Assert.Equal(new[] { 100003, 100004 }, Catalog.Visible(tab));
        m.ResetFilter();
        Catalog.Settle();
        Assert.Equal(all, Catalog.Visible(tab));
    }
}
