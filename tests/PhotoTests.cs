using System.IO;
using System.Linq;
using de.garneno.EB.Mobile.EARGLE;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Universal.UI;
using de.garneno.VuforiaExt;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The mobile app's photos and gallery, played as the example plays them.</summary>
public class PhotoTests : EngineTest
{
    public PhotoTests()
    {
        LocalServer.Start();
        Application.StandInVersion = "1.0";
    }

    CatalogManager StartCatalog()
    {
        MobileApp.Prepare(DataPath);
        // Prepare resets the engine, so the log is listened to again.
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (Log) Log.Add(type + ": " + text); };
        SceneManager.LoadSceneAsync(0);
        EngineHost.Frames(3);
        GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
        Assert.True(Catalog.WaitStarted());
        Catalog.Settle();
        return Catalog.Manager;
    }

    static void AssertReady(ScreenshotWorker w)
    {
        Assert.Equal(PhotoTabManager.Status.READY, w.Status);
        Assert.False(w.StoppedByError);
        Assert.NotNull(w.pictureMask);
        Assert.Equal(1f, w.progressSquare.Progress);
        Assert.True(File.Exists(w.savePath));
    }

    [Fact]
    public void PhotoFromTheScreenIsProcessedToReadyWithTheDefaultWorkerAddress()
    {
        StartCatalog();
        var g = Photos.Gallery;
        // Without the camera image manager the worker captures the screen with the UI hidden.
        Object.DestroyImmediate(Object.FindObjectOfType<CamImageManager>());
        RenderTexture.SetScreenPixels(Enumerable.Repeat(new Color32(100, 90, 80, 255), Screen.width * Screen.height).ToArray());
        var w = Photos.TakePhoto(g);
        AssertReady(w);
        Assert.True(Logged("Set to default Upload Adress: http://upload.example:80"));
        Assert.True(Logged("Vanishing Point"));
        Assert.Equal(900, w.screenshot.width);
        Assert.True(g.canvases.All(c => c.enabled), "UI back on after the screenshot");
        Assert.True(Object.FindObjectsOfType<Renderer>().All(r => r.enabled), "renderers back on after the screenshot");
        Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "UserImages"), "*.bin"));
    }

    [Fact]
    public void ReadyTileOpensTheGalleryWithTheFloorLaidAndBackReturnsToPhotoMode()
    {
        var m = StartCatalog();
        var g = Photos.Gallery;
        Photos.SetCameraImage();
        var w = Photos.TakePhoto(g);
        AssertReady(w);
        var cam = Photos.OpenGallery(g, w);
        Assert.True(cam.Activated);
        Assert.True(g.GalleryModeActivated);
        Assert.Same(cam.dummyGround, m.curShaderManager);
        Assert.True(g.galleryForground.enabled);
        Assert.Same(w.pictureMask.texture, g.galleryForground.material.GetTexture("_MainTex"));
        Assert.False(g.arCamera.enabled);
        Assert.True(Catalog.WaitFloor(m));

        Object.FindObjectOfType<GalleryTabButton>().ActivatePhotoManipulation(false);
        EngineHost.Frames(5);
        Assert.False(g.GalleryModeActivated);
        Assert.False(g.galleryForground.enabled);
        Assert.True(g.arCamera.enabled);
    }

    [Fact]
    public void SavedPhotoIsReloadedAfterARestart()
    {
        StartCatalog();
        Photos.SetCameraImage();
        var first = Photos.TakePhoto(Photos.Gallery);
        AssertReady(first);
        string file = first.savePath;
        Photos.Restart(DataPath);
        var g = Photos.Gallery;
        Assert.True(Until(() => Photos.Workers(g).Any(x => x.Status == PhotoTabManager.Status.READY)));
        var w = Photos.Workers(g).Single();
        Assert.Equal(file, w.savePath);
        Assert.NotNull(w.pictureMask);
        Assert.True(g.PhotoAvailable);
    }
}
