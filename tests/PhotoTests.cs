using System.Collections.Generic;
using System.IO;
using System.Linq;
using de.garneno.EB.Mobile.EARGLE;
using de.garneno.EB.Mobile.Quality;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Universal.UI;
using de.garneno.Network;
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

    CatalogManager StartCatalog(bool forcedInternetConnection = false)
    {
        MobileApp.Prepare(DataPath, forcedInternetConnection);
        // Prepare resets the engine, so the log is listened to again.
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (Log) Log.Add(type + ": " + text); };
        SceneManager.LoadSceneAsync(0);
        EngineHost.Frames(3);
        GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
        if (forcedInternetConnection) return null;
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
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE"); // a decimal comma
        ScreenshotWorker w;
        try { w = Photos.TakePhoto(g); }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        AssertReady(w);
        Assert.True(Logged("?path=uploads%2F") && Logged("&lefty=0.5&"), "segmentation query escaped and locale-independent");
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
        // The portrait upload's mask is the floor outline, not the walls beside and behind it below the horizon;
        // its mean x, left of centre, turns the floor.
        var mask = w.pictureMask.texture;
        Assert.Equal(new[] { 1f, 0f, 0f, 0f }, new[] { mask.GetPixel(100, 20), mask.GetPixel(20, 200), mask.GetPixel(460, 200), mask.GetPixel(125, 256) }.Select(c => c.a));
        Assert.InRange(w.floorRotation, -4f, -2f);
        var cam = Photos.OpenGallery(g, w);
        Assert.True(cam.Activated);
        Assert.Equal(cam.floorCam.aspect, EARGLECam.GetAspectRationFromFOV(EARGLECam.GetFOVof(cam.floorCam)), 3);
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

        // Activated again without a worker, the AR system keeps its view and shows the gallery.
        cam.StartCoroutine(cam.ActivateEargleCam(true));
        Assert.True(Until(() => cam.Activated, 200));
        Assert.True(g.galleryForground.enabled);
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

    [Fact]
    public void ForcedConnectionTakesTheWorkerAddressFromTheCdnAndPhotosWaitWhileTheConnectionIsLost()
    {
        StartCatalog(forcedInternetConnection: true);
        string host = "http://127.0.0.1";
        // With the servers down the address file is asked again once they are back, and no address comes from the error.
        LocalServer.Stop();
        Assert.True(Until(() => Logged("Error: WorkerAdress")));
        Assert.False(Logged("Loaded Upload Adress"));
        LocalServer.Start();
        Assert.True(Until(() => Logged("Loaded Upload Adress: " + host + ":" + LocalServer.Port)));
        Assert.True(Logged("Loaded Segmentation Adress: " + host + ":" + LocalServer.Port));
        // The licence host refuses a forced start, so the connection counts as lost; with the servers stopped the
        // probe can't bring it back, and new photos wait.
        Assert.True(Until(() => Downloader.ConnectionLost));
        LocalServer.Stop();
        EngineHost.Frames(20);
        Assert.True(Until(() => Downloader.ConnectionLost));
        Photos.SetCameraImage();
        var g = Photos.Gallery;
        g.CreateWorker();
        var w = Photos.Workers(g).Single();
        EngineHost.Frames(100);
        Assert.Equal(PhotoTabManager.Status.IDLE, w.Status);
    }

    [Fact]
    public void FailingUploadStopsTheWorkerReloadRetriesOnlyWithTheConnectionBackAndARestartProcessesItAgain()
    {
        StartCatalog();
        Photos.SetCameraImage();
        var g = Photos.Gallery;
        LocalServer.Stop();
        var w = Photos.TakePhoto(g);
        Assert.True(w.StoppedByError);
        Assert.Equal(PhotoTabManager.Status.UPLOADING, w.Status);
        Assert.True(Logged("NetworkException on Uploading Picture"));
        Assert.Equal(-1f, w.progressSquare.Progress);
        var reload = w.prevManager.reloadButton;
        Assert.True(Until(() => reload.gameObject.activeSelf && reload.interactable));

        // The probe after the failure can't reach the stopped servers: the connection counts as lost, and reload only highlights.
        Assert.True(Downloader.ConnectionLost);
        var tile = w.prevManager.highlightGraphic;
        Color before = tile.color;
        reload.onClick.Invoke();
        Assert.True(Until(() => tile.color != before, 100));
        Assert.True(w.StoppedByError);
        Assert.Equal(PhotoTabManager.Status.UPLOADING, w.Status);

        // With the servers back the probe regains the connection, and reload processes the photo.
        LocalServer.Start();
        Assert.True(Until(() => !Downloader.ConnectionLost));
        reload.onClick.Invoke();
        Assert.Equal(PhotoTabManager.Status.IDLE, w.Status);
        Assert.True(Until(() => w.Status == PhotoTabManager.Status.READY && w.progressSquare.Progress == 1));
        AssertReady(w);
        Assert.False(reload.gameObject.activeSelf);

        // A photo that failed before a restart is processed again by the restarted app.
        LocalServer.Stop();
        var unfinished = Photos.TakePhoto(g);
        Assert.True(unfinished.StoppedByError);
        LocalServer.Start();
        Assert.True(Until(() => !Downloader.ConnectionLost));
        // The restarted app fetches its key again; the photo waits for it and is uploaded once.
        File.Delete(Path.Combine(DataPath, "publicKey.pem"));
        string received = Path.Combine(Path.GetDirectoryName(LocalServer.Server.DatabasePath), "uploads");
        int uploads = Directory.GetFiles(received).Length;
        Photos.Restart(DataPath);
        Assert.True(Until(() => Photos.Workers(Photos.Gallery).Length == 2 && Photos.Workers(Photos.Gallery).All(x => x.Status == PhotoTabManager.Status.READY)));
        Assert.All(Photos.Workers(Photos.Gallery), AssertReady);
        Assert.Equal(uploads + 1, Directory.GetFiles(received).Length);
    }

    [Fact]
    public void AtMostMaxWorkerCountPhotosAreProcessedAndTheGalleryTabFollowsTheirCounts()
    {
        StartCatalog();
        Photos.SetCameraImage();
        var g = Photos.Gallery;
        var states = new List<int>();
        int most = Photos.TakeAtOnce(g, 3, states);
        Assert.All(Photos.Workers(g), AssertReady);
        Assert.Equal(g.maxWorkerCount, most);
        // Only working photos, then working and ready ones, then only ready ones.
        Assert.Equal(new[] { 1, 3, 2 }, states);
    }

    [Fact]
    public void HeightSliderMovesTheGalleryCamerasAndDeletingMovesToAnotherPhotoThenBackToPhotoMode()
    {
        var m = StartCatalog();
        Photos.SetCameraImage();
        var g = Photos.Gallery;
        Photos.TakeAtOnce(g, 2, new List<int>());
        var w = Photos.Workers(g)[0];
        var other = Photos.Workers(g)[1];
        var cam = Photos.OpenGallery(g, w);
        Assert.True(Logged("CVP: are equal: True"));
        var slider = g.heightSlider.GetComponent<Slider>();
        float y0 = cam.floorCam.transform.localPosition.y, h0 = slider.value;
        // A drag: the first change wires the slider's callbacks, the next ones move the cameras.
        for (int i = 1; i <= 3; i++) { slider.value = h0 + 0.2f * i; EngineHost.Frames(2); }
        Assert.Equal(slider.value, w.camHeight, 3);
        Assert.NotEqual(y0, cam.floorCam.transform.localPosition.y);

        // Deleting the photo on view moves the gallery to the other READY photo.
        string file = w.savePath;
        Assert.Equal(1f, Photos.Delete(w));
        Assert.True(Until(() => other.eargleCam.Activated));
        Assert.Same(other, g.SelectedWorker);
        Assert.Same(other.picture, g.galleryBackground.sprite); // the other photo is shown, not the deleted one
        Assert.True(g.GalleryModeActivated);
        Assert.Same(other.eargleCam.dummyGround, m.curShaderManager);
        Assert.False(File.Exists(file));
        Assert.Equal(1, g.arSystemParent.childCount);

        Photos.Delete(other);
        Assert.Equal(0, g.TileCount);
        Assert.Empty(Directory.GetFiles(ScreenshotWorker.userImagesDir));
        Assert.Equal(0, g.arSystemParent.childCount);
        Assert.True(g.SelectedId < 0);
        Assert.False(g.GalleryModeActivated);
        Assert.Equal(1f, Object.FindObjectOfType<GalleryTabButton>().photoTakingCanvas.alpha);
        Assert.Equal(0, Object.FindObjectOfType<GalleryTabButton>().GetComponent<Animator>().GetInteger("state"));
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void RestApiCreatesWorkersUpToMaxWorker()
    {
        StartCatalog();
        var api = new GameObject("RestAPI").AddComponent<RestAPI>();
        api.workerPrefab = Photos.Gallery.tilePreviewPrefab;
        api.workerParent = new GameObject("Workers").transform;
        api.maxWorker = 2;
        EngineHost.Frames(1);
        for (int i = 0; i < 3; i++) api.CreateWorker();
        Assert.Equal(2, api.workerParent.GetComponentsInChildren<ScreenshotWorker>().Length);
    }

    [Fact]
    public void LowQualityModeShowsTheSpinnerWhileTheFloorLoadsAndCopiesTheFloorIntoTheGalleryMaterial()
    {
        QualityMode.mode = QualityMode.Mode.lowQuality;
        try
        {
            var m = StartCatalog();
            Photos.SetCameraImage();
            var g = Photos.Gallery;
            var w = Photos.TakePhoto(g);
            var sign = Object.FindObjectOfType<SimpleLoadingRotation>().GetComponent<CanvasGroup>();
            Photos.Press(w).onClick.Invoke();
            Assert.True(Until(() => sign.alpha == 1, 200));
            Assert.True(Until(() => w.eargleCam.Activated && Catalog.WaitFloor(m)));
            Assert.Equal(0f, sign.alpha);
            var floor = g.galleryForground.material.GetTexture("_FloorTex");
            Assert.NotNull(floor);
            Assert.Equal(Screen.width, floor.width);
            Assert.True(Logged("Rendered ARSystem"));
        }
        finally { QualityMode.mode = QualityMode.Mode.AR_Enabled; }
    }
}
