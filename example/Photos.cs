/*
 * Plays the app's photo feature end to end through its own UI objects. Run takes photos of a
 * synthetic camera frame, opens them in the gallery, moves the height slider and deletes photos.
 * It then loads the processing queue, stops and restarts the local servers, restarts the app in
 * low-quality mode, and tries the RestAPI worker cap and a forced-connection start. Each step
 * invokes the button events a user would trigger, advances the engine with EngineHost.Frames or
 * FramesUntil, and prints what the app state shows. Later steps reuse photos, the PhotoTabManager
 * and the catalogue manager from earlier steps, and look them up again only after a scene reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using de.garneno.EB.DB;
using de.garneno.EB.Mobile.EARGLE;
using de.garneno.EB.Mobile.Quality;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Universal.UI;
using de.garneno.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>The photo jobs of scene 1, played as a user would: take, process, view, delete, restart.</summary>
    public static class Photos
    {
        /// <summary>
        /// Looked up anew on every read, so after a scene load it returns the new scene's manager,
        /// or null while none exists yet; the wait for the forced-connection start relies on that.
        /// </summary>
        public static PhotoTabManager Gallery => Object.FindObjectOfType<PhotoTabManager>();

        /// <summary>
        /// Inactive tiles are included. New workers are found by comparing two calls of this, taken
        /// before and after a press.
        /// </summary>
        public static ScreenshotWorker[] Workers(PhotoTabManager g) =>
            g.tilePreviewParent.GetComponentsInChildren<ScreenshotWorker>(true);

        /// <summary>The photos uploading, being processed or downloading their mask.</summary>
        public static int Processing(PhotoTabManager g) =>
            Workers(g).Count(w => w.Status >= PhotoTabManager.Status.UPLOADING && w.Status <= PhotoTabManager.Status.DOWNLOADING && !w.StoppedByError);

        /// <summary>
        /// A camera frame of a room, held upright: a grey floor whose sides run to a vanishing point left of
        /// centre, up to the back wall a little below the horizon, light walls around it. The sensor lies on
        /// its side: the room's bottom is the frame's right edge, its right side the frame's top row.
        /// </summary>
        public static void SetCameraImage(int w = 640, int h = 480)
        {
            // One Color32 per pixel in row-major order: index i is column i % w of row i / w.
            var rows = new Color32[w * h];
            for (int i = 0; i < rows.Length; i++)
            {
                // down runs along the frame's columns and right runs against its rows, each
                // sampled at the pixel centre. For 640x480, the last pixel, i 307199 (column 639,
                // row 479), gives down 0.9992, right 0.0010 and near 0.0008.
                float down = (i % w + 0.5f) / w, right = 1 - (i / w + 0.5f) / h, near = 1 - down;
                // Below the wall line (down > 0.65) the floor lies between two edges that converge
                // as near grows; they would meet at near 0.5, right 0.2, above the cut-off. The
                // last pixel passes, since -0.0496 < 0.0010 < 1.0986; at down 0.7 the floor spans
                // right 0.1 to 0.56.
                bool floor = down > 0.65f && right > 0.5f * near - 0.05f && right < 1.1f - 1.8f * near;
                rows[i] = floor ? new Color32(110, 100, 90, 255) : new Color32(200, 190, 170, 255);
            }
            Vuforia.CameraDevice.Instance.SetCameraImage(w, h, rows);
        }

        /// <summary>Presses the app's photo button and waits until the new photo is READY or stopped.</summary>
        public static ScreenshotWorker TakePhoto(PhotoTabManager g)
        {
            // The tile set from before the press lets the one new tile be told apart; First throws
            // if CreateWorker added none.
            var before = Workers(g);
            g.CreateWorker();
            var worker = Workers(g).First(w => !before.Contains(w));
            // The worker is returned whichever way this wait ends, even at the 3000-frame limit,
            // so callers print its state with Describe rather than assume READY.
            EngineHost.FramesUntil(() => worker.Status == PhotoTabManager.Status.READY || worker.StoppedByError, 3000);
            EngineHost.Frames(3);
            return worker;
        }

        /// <summary>
        /// A missing screenshot or mask prints none. saved is true only when a save path is set and
        /// that file exists.
        /// </summary>
        public static string Describe(ScreenshotWorker w) =>
            w.name + ": " + w.Status + (w.StoppedByError ? " (stopped by error)" : "") + ", image " + Size(w.screenshot) +
            ", mask " + (w.pictureMask == null ? "none" : Size(w.pictureMask.texture)) + ", floor rotation " + w.floorRotation +
            ", progress " + w.progressSquare.Progress + ", height " + w.camHeight + ", saved " + (w.savePath != null && File.Exists(w.savePath));

        static string Size(Texture2D t) => t == null ? "none" : t.width + "x" + t.height;

        /// <summary>
        /// The tile's tap and long-press target sits at this fixed child path. Transform.Find
        /// returns null when the path is absent, and GetComponent then throws.
        /// </summary>
        public static LongPressEventTrigger Press(ScreenshotWorker w) =>
            w.transform.Find("SquareMask/Image/Button").GetComponent<LongPressEventTrigger>();

        /// <summary>Taps a READY tile: the gallery opens on its photo.</summary>
        public static EARGLECam OpenGallery(PhotoTabManager g, ScreenshotWorker w)
        {
            // The tap is an onClick invoke, not a pointer event. The gallery shows the photo
            // through the tile's own EARGLECam, which is awaited for up to 2000 frames.
            Press(w).onClick.Invoke();
            var cam = w.eargleCam;
            EngineHost.FramesUntil(() => cam.Activated, 2000);
            EngineHost.Frames(5);
            return cam;
        }

        public static void Run()
        {
            // g and m are valid only until the restart below; after it both are looked up again.
            var g = Gallery;
            var m = Catalog.Manager;
            MobileApp.Step("Photos: take a photo");
            SetCameraImage();
            var w = TakePhoto(g);
            Console.WriteLine(Describe(w));
            Console.WriteLine("tiles: " + g.TileCount + ", photo available: " + g.PhotoAvailable);

            MobileApp.Step("Gallery");
            var cam = OpenGallery(g, w);
            Console.WriteLine("selected: " + g.SelectedId + ", gallery mode: " + g.GalleryModeActivated + ", AR system active: " + cam.Activated +
                              ", ground is current: " + (m.curShaderManager == cam.dummyGround) + ", AR camera on: " + g.arCamera.enabled);
            Console.WriteLine("mask shown: " + g.galleryForground.enabled + " " + (g.galleryForground.material?.GetTexture("_MainTex") == w.pictureMask?.texture) +
                              ", photo behind: " + (g.galleryBackground.sprite == w.picture && g.galleryBackground.enabled));
            Console.WriteLine("floor laid: " + Catalog.WaitFloor(m) + ", " + Catalog.Describe(m.curShaderManager));

            MobileApp.Step("Floor on the photo");
            Catalog.Floor(m);

            MobileApp.Step("Camera height");
            var slider = g.heightSlider.GetComponent<Slider>();
            // A drag: the first change only wires the slider's callbacks, the next ones move the cameras.
            float h0 = w.camHeight;
            // The values run from h0 + 0.2 to h0 + 1.0, one per frame. The printout compares the
            // final h0 + 1.0 with the worker height, the label and the floor camera.
            for (int i = 1; i <= 5; i++) { slider.value = h0 + 0.2f * i; EngineHost.Frames(1); }
            EngineHost.Frames(3);
            Console.WriteLine("slider " + slider.value + ": worker height " + w.camHeight + ", label " + g.heightSlider.heightIndicator.text +
                              ", floor camera y " + cam.floorCam.transform.localPosition.y.ToString("F2"));

            MobileApp.Step("Back to photo mode");
            // Photo mode is restored through the gallery tab button, so the AR camera and Vuforia
            // states can be checked afterwards.
            Object.FindObjectOfType<GalleryTabButton>().ActivatePhotoManipulation(false);
            EngineHost.Frames(5);
            Console.WriteLine("gallery mode: " + g.GalleryModeActivated + ", selected: " + g.SelectedId + ", gallery image shown: " + g.galleryForground.enabled +
                              ", AR camera on: " + g.arCamera.enabled + ", vuforia on: " + Object.FindObjectOfType<Vuforia.VuforiaBehaviour>().enabled);

            MobileApp.Step("Second photo, long press and delete in the gallery");
            var kept = TakePhoto(g);
            Console.WriteLine(Describe(kept));
            // The gallery is opened on the first photo w, not on kept, so the deletion below
            // removes the photo being shown.
            OpenGallery(g, w);
            Console.WriteLine("gallery on " + g.SelectedId + ": " + g.GalleryModeActivated);
            // The path is read before deleting, because the check afterwards needs it to see
            // whether the file went with the tile.
            string file = w.savePath;
            Console.WriteLine("delete button shown: " + Delete(w));
            // Once w is gone, waiting for kept's AR system to activate observes the gallery moving
            // to the remaining photo.
            EngineHost.FramesUntil(() => kept.eargleCam.Activated, 2000);
            EngineHost.Frames(5);
            Console.WriteLine("tiles: " + g.TileCount + ", file left: " + File.Exists(file) + ", AR systems: " + g.arSystemParent.childCount +
                              ", selected: " + g.SelectedId + " (" + (g.SelectedId > 0 && g.SelectedWorker == kept) + "), gallery mode: " + g.GalleryModeActivated +
                              ", ground is current: " + (m.curShaderManager == kept.eargleCam.dummyGround));
            Object.FindObjectOfType<GalleryTabButton>().ActivatePhotoManipulation(false);
            EngineHost.Frames(5);

            MobileApp.Step("Three photos at once");
            var states = new List<int>();
            // Three presses in one frame; the peak number processed at once is printed beside
            // maxWorkerCount.
            int most = TakeAtOnce(g, 3, states);
            Console.WriteLine("at most " + most + " processed at once (maxWorkerCount " + g.maxWorkerCount + "), gallery tab states: " + string.Join(" ", states));

            MobileApp.Step("Failing upload: the servers can't be reached, then are back");
            // With the local servers down, the next photo's upload cannot reach them. TakePhoto
            // returns once the worker is stopped by error or the wait runs out.
            LocalServer.Stop();
            var failed = TakePhoto(g);
            Console.WriteLine(Describe(failed));
            var reload = failed.prevManager.reloadButton;
            var warning = Object.FindObjectOfType<NetworkConnectionWarning>().GetComponent<CanvasGroup>();
            // Waits up to 500 frames for the tile's reload button to appear after the failure.
            EngineHost.FramesUntil(() => reload.gameObject.activeSelf, 500);
            Console.WriteLine("reload shown: " + reload.gameObject.activeSelf + ", connection lost: " + Downloader.ConnectionLost + ", network warning: " + warning.alpha);
            // A reload pressed while the connection is still lost shows what the app does with a
            // retry it cannot carry out.
            reload.onClick.Invoke();
            Console.WriteLine("reload while the connection is lost: " + failed.Status + ", stopped: " + failed.StoppedByError);
            bool regained = false;
            // The handler is subscribed before the servers restart, so a reconnection found in the
            // next frames is not missed; the flag ends the wait below.
            Object.FindObjectOfType<Downloader>().ReestablishedConnection += sender => regained = true;
            LocalServer.Start();
            EngineHost.FramesUntil(() => regained, 500);
            Console.WriteLine("servers back: the probe regained the connection " + regained + ", connection lost: " + Downloader.ConnectionLost + ", network warning: " + warning.alpha);
            // The second reload comes with the connection back. The wait that follows needs the
            // worker to leave IDLE and then reach READY or an error.
            reload.onClick.Invoke();
            Console.WriteLine("reload with the connection back: " + failed.Status + ", reload shown: " + reload.gameObject.activeSelf);
            EngineHost.FramesUntil(() => failed.Status != PhotoTabManager.Status.IDLE && (failed.Status == PhotoTabManager.Status.READY || failed.StoppedByError), 3000);
            EngineHost.Frames(3);
            Console.WriteLine(Describe(failed));

            MobileApp.Step("Restart in low-quality mode");
            Console.WriteLine("before restart: " + Describe(kept));
            // Set before Restart so the new scene starts in low-quality mode; it stays set until
            // the forced-connection step.
            QualityMode.mode = QualityMode.Mode.lowQuality;
            // The same persistentDataPath is used, so the photos saved so far are reloaded from
            // the device.
            Restart(Application.persistentDataPath);
            // The old PhotoTabManager went with the unloaded scene.
            g = Gallery;
            // Length > 0 is needed because All is true on an empty set, which would end the wait
            // before any tile is reloaded.
            EngineHost.FramesUntil(() => Workers(g).Length > 0 && Workers(g).All(x => x.Status == PhotoTabManager.Status.READY), 3000);
            foreach (var x in Workers(g)) Console.WriteLine("reloaded " + Describe(x));

            MobileApp.Step("Gallery in low-quality mode, then delete every photo");
            var spinner = Object.FindObjectOfType<SimpleLoadingRotation>().GetComponent<CanvasGroup>();
            Press(Workers(g)[0]).onClick.Invoke();
            // Waits up to 200 frames for the spinner to become fully visible, and prints whether
            // it did.
            Console.WriteLine("spinner while the floor loads: " + EngineHost.FramesUntil(() => spinner.alpha == 1, 200));
            cam = Workers(g)[0].eargleCam;
            EngineHost.FramesUntil(() => cam.Activated, 2000);
            // Read after the AR system is active, from the gallery material's _FloorTex slot; none
            // means no texture is set there.
            var floorTex = g.galleryForground.material.GetTexture("_FloorTex");
            // m belonged to the scene before the restart.
            m = Catalog.Manager;
            Console.WriteLine("floor laid: " + Catalog.WaitFloor(m) + ", spinner: " + spinner.alpha + ", floor copied into the gallery material: " +
                              (floorTex == null ? "none" : floorTex.width + "x" + floorTex.height));
            // Workers(g) is evaluated once into an array, so deleting tiles inside the loop does
            // not disturb the iteration.
            foreach (var x in Workers(g)) Delete(x);
            Console.WriteLine("tiles: " + g.TileCount + ", photo files: " + Directory.GetFiles(ScreenshotWorker.userImagesDir).Length + ", gallery mode: " + g.GalleryModeActivated +
                              ", selected: " + g.SelectedId + ", photo taking shown: " + Object.FindObjectOfType<GalleryTabButton>().photoTakingCanvas.alpha +
                              ", gallery tab state: " + Object.FindObjectOfType<GalleryTabButton>().GetComponent<Animator>().GetInteger("state"));

            MobileApp.Step("RestAPI");
            // The RestAPI gets its own parent object, so its workers are counted apart from the
            // gallery's tiles.
            var api = new GameObject("RestAPI").AddComponent<RestAPI>();
            api.workerPrefab = g.tilePreviewPrefab;
            api.workerParent = new GameObject("RestWorkers").transform;
            // One frame lets Unity run the new component's Start before any call.
            EngineHost.Frames(1);
            // i runs from 0 to maxWorker, one call more than maxWorker. With maxWorker 3 there are
            // four calls, and a child count of 3 would show the cap held.
            for (int i = 0; i <= api.maxWorker; i++) api.CreateWorker();
            Console.WriteLine((api.maxWorker + 1) + " calls made " + api.workerParent.childCount + " workers (maxWorker " + api.maxWorker + ")");

            MobileApp.Step("Forced connection: the worker address from the CDN");
            MobileApp.Prepare(Application.persistentDataPath, true);
            SceneManager.LoadSceneAsync(0);
            // Waits up to 2000 frames for the new gallery and for the Downloader to report the
            // connection lost.
            EngineHost.FramesUntil(() => Gallery != null && Downloader.ConnectionLost, 2000);
            int regains = 0;
            // Counts each regained connection during the 100 frames below.
            Object.FindObjectOfType<Downloader>().ReestablishedConnection += sender => regains++;
            g = Gallery;
            g.CreateWorker();
            EngineHost.Frames(100);
            // Undoes the low-quality setting from the restart step.
            QualityMode.mode = QualityMode.Mode.AR_Enabled;
            Console.WriteLine("licence refused: the probe regained the connection " + regains + " times and LoadDB downloaded the database again each time, database on the device: " +
                              Object.FindObjectOfType<LoadDB>().DbExists + ", photo taken meanwhile: " + Workers(g)[0].Status);
        }

        /// <summary>Presses the photo button n times in one frame and runs until all are done; gives the most processed at once and the gallery tab's animator states.</summary>
        public static int TakeAtOnce(PhotoTabManager g, int n, List<int> tabStates)
        {
            // The gallery tab's animator state is sampled in every evaluation of the wait below.
            var tab = Object.FindObjectOfType<GalleryTabButton>().GetComponent<Animator>();
            var before = Workers(g);
            for (int i = 0; i < n; i++) g.CreateWorker();
            // Except leaves exactly the tiles these n presses created. With n 0 it is empty, and
            // All is true at the first check.
            var fresh = Workers(g).Except(before).ToArray();
            int most = 0;
            EngineHost.FramesUntil(() =>
            {
                // most keeps the peak count of photos in the uploading-to-downloading range over
                // all evaluations.
                most = Math.Max(most, Processing(g));
                int state = tab.GetInteger("state");
                // Only changes are recorded: states 0, 0, 2, 2, 0 are stored as 0 2 0.
                if (tabStates.Count == 0 || tabStates[tabStates.Count - 1] != state) tabStates.Add(state);
                return fresh.All(w => w.Status == PhotoTabManager.Status.READY || w.StoppedByError);
            }, 3000);
            EngineHost.Frames(3);
            return most;
        }

        /// <summary>Long-presses a tile and presses the delete button it shows; gives that button's alpha.</summary>
        public static float Delete(ScreenshotWorker w)
        {
            // The long press comes before the Delete child is looked up, so its alpha is read
            // after the long press.
            Press(w).onLongPress.Invoke();
            var delete = w.transform.Find("Delete");
            // The alpha is read before the click, which deletes the tile that owns the button.
            float shown = delete.GetComponent<CanvasGroup>().alpha;
            delete.GetComponent<Button>().onClick.Invoke();
            EngineHost.Frames(5);
            return shown;
        }

        /// <summary>A new process starts with the connection not lost: this stands for that when the app starts again in the same process.</summary>
        public static void ConnectionBack() =>
            typeof(Downloader).GetProperty("ConnectionLost").GetSetMethod(true).Invoke(null, new object[] { false });

        /// <summary>Starts the app again on the same device; the disclaimer is stored, so scene 1 loads by itself.</summary>
        public static void Restart(string device)
        {
            // The same device path is passed, so the files saved so far are present for the
            // reload.
            MobileApp.Prepare(device);
            SceneManager.LoadSceneAsync(0);
            // Blocks until the catalogue reports started, then runs ten more frames.
            Catalog.WaitStarted();
            EngineHost.Frames(10);
        }
    }
}
