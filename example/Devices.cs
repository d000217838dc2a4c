/*
 * Builds scene 2, the camera, sensor, AR plane, floor outline and colour picker objects, and plays
 * both scene 1's smaller controls and scene 2's devices through simulated input. MobileApp
 * registers Build as scene 2's builder. Run first works scene 1's settings hold, side menu, info,
 * photo, imprint and toggle buttons. It then sets webcam devices, a frame, acceleration and
 * touches, loads scene 2 additively, adds two AR planes and presses Return. Input, WebCamTexture
 * and Application here offer setters such as SetTouches, SetDevices and SetKey. Run sets them
 * before advancing frames, so the components read them on their next update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.garneno.arFoundationExt;
using de.garneno.CAM;
using de.garneno.delauny;
using de.garneno.EB.ASD;
using de.garneno.EB.Mobile.UI;
using de.garneno.sensor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using static Example.Build;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>The smaller parts of scene 1, then scene 2, the example's own: the phone camera, the accelerometer, the AR
    /// session with its planes, the floor outline and the colour picker.</summary>
    public static class Devices
    {
        /// <summary>
        /// One canvas holds the camera view, the accelerometer label and the colour picker; the
        /// other objects sit at the scene root.
        /// </summary>
        public static void Build()
        {
            var ui = Add<Canvas>("DeviceCanvas", null).transform;
            var cam = Add<PhoneCam>("PhoneCam", ui);
            // Run later reads the camera feed, the aspect ratio and the rotation from this
            // RawImage and its AspectRatioFitter.
            cam.background = Add<RawImage>("Background", cam.transform);
            cam.fit = cam.background.gameObject.AddComponent<AspectRatioFitter>();
            var acc = Obj("Sensors").AddComponent<Acc>();
            acc.Info = Label("AccInfo", ui);
            acc.deviceObject = Obj("Device");
            acc.worldFixedObject = Obj("WorldFixed");

            Obj("AR Session").AddComponent<ARSession>();
            var origin = Obj("AR Session Origin").AddComponent<ARSessionOrigin>();
            var planes = origin.gameObject.AddComponent<ARPlaneManager>();
            origin.gameObject.AddComponent<ArPlaneManagerExt>();
            origin.gameObject.AddComponent<ArPlaneSelector>();
            // The AR camera sits 1.5 units above the origin and is pitched 90 degrees to look
            // straight down. A tap at the screen centre therefore aims at the origin, where Run
            // places the floor plane.
            origin.camera = Obj("AR Camera", origin.transform).AddComponent<Camera>();
            origin.camera.transform.localPosition = new Vector3(0, 1.5f, 0);
            origin.camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
            // Each detected plane is copied from this prefab; Run prints its renderer's enabled
            // state to show which planes are displayed.
            planes.planePrefab = EngineHost.CreatePrefab("AR Plane");
            planes.planePrefab.AddComponent<MeshRenderer>().material = Mat();
            planes.planePrefab.AddComponent<MeshCollider>();
            planes.planePrefab.AddComponent<ArPlaneSmoothMeshVisualizer>();

            // An L-shaped floor outline, the inspector's test contour.
            var outline = Obj("FloorOutline");
            outline.AddComponent<MeshCollider>();
            // Six corners of a 2-by-2 square missing its 1-by-1 corner at (1..2, 1..2), for an
            // area of 3.
            outline.AddComponent<DelaunyMesh>().outterContourTest = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
            var picker = Add<ColorPicker>("ColorPicker", ui);
            ((RectTransform)picker.transform).sizeDelta = new Vector2(200, 200);
            // The picker creates its tiles from this prefab for the four colours below; Run prints
            // the child count as slices.
            picker.colorTilePrefab = EngineHost.CreatePrefab("ColorTile");
            picker.colorTilePrefab.AddComponent<RectTransform>();
            picker.colorTilePrefab.AddComponent<Image>();
            picker.colors = new List<Color> { Color.red, Color.green, Color.blue, Color.yellow };
        }

        /// <summary>
        /// Only a fully opaque, interactable group counts as shown, so a group partway through a
        /// fade prints as hidden.
        /// </summary>
        static string Shown(CanvasGroup cg) => cg.alpha == 1 && cg.interactable ? "shown" : "hidden";

        /// <summary>
        /// Goes through Catalog.Find, so the button must be active and uniquely named.
        /// </summary>
        static void Tap(string name) => Catalog.Find<Button>(name).onClick.Invoke();

        public static void Run()
        {
            MobileApp.Step("Scene 1's smaller parts, after a normal start");
            Photos.ConnectionBack();
            Photos.Restart(Application.persistentDataPath);
            var settings = Object.FindObjectOfType<DBSettingsButton>();
            // Five touches with fingerIds 0 to 4. On the first frame only finger 4 is Began; on
            // the next frame all five are Stationary, so the hand reads as five fingers held down.
            var fingers = Enumerable.Range(0, 5).Select(i => new Touch { fingerId = i, phase = i == 4 ? TouchPhase.Began : TouchPhase.Stationary }).ToArray();
            Input.SetTouches(fingers);
            EngineHost.Frames(1);
            fingers[4].phase = TouchPhase.Stationary;
            Input.SetTouches(fingers);
            // Waits up to 1000 frames for the settings button to become fully opaque, then clears
            // the touches before tapping it.
            bool held = EngineHost.FramesUntil(() => settings.settingsBtnCg.alpha == 1, 1000);
            Input.SetTouches();
            Tap("DBSettingsButton");
            Console.WriteLine("five-finger hold for " + settings.activationTime + " s: settings button shown " + held + ", tapped: settings panel " + Shown(settings.settingsCg));
            Console.WriteLine("drag threshold at " + Screen.dpi + " dpi: " + EventSystem.current.pixelDragThreshold + " px");

            var menu = (RectTransform)GameObject.Find("SideMenu").transform;
            // MobileApp builds the menu with its left edge at 680 inside a 1080-wide area.
            float hidden = menu.offsetMin.x;
            Tap("HideExpand");
            Console.WriteLine("side menu: hidden at start (left edge " + hidden + " of 1080), tapped: left edge " + menu.offsetMin.x + ", width " + menu.rect.width);
            var area = (RectTransform)menu.parent;
            // The anchors and position are moved away from the built values, (0.5, 0) and y 150.
            // After one frame the print shows what SetAnchor left them at.
            area.anchorMax = Vector2.one;
            area.anchoredPosition = new Vector2(0, 900);
            EngineHost.Frames(1);
            Console.WriteLine("side menu area moved to y 900: anchors back at " + area.anchorMin + "-" + area.anchorMax + ", y " + area.anchoredPosition.y);
            var console = AndroidDebugger.console;
            // Checks the debug console for the app's log line and whether its ScrollRect sits at
            // the bottom (vertical position 0).
            Console.WriteLine("debug console: " + console.text.Length + " characters, holds the app's 'Anchor has changed': " + console.text.Contains("Log: Anchor has changed") +
                              ", scrolled to the bottom: " + (console.GetComponentInParent<ScrollRect>().verticalNormalizedPosition == 0));

            Tap("ProductInfoButton");
            Console.WriteLine("info button tapped: info box " + Shown(Catalog.Manager.infoBox.GetComponent<CanvasGroup>()));
            Tap("PhotoButton");
            Console.WriteLine("photo button tapped: photo view shown " + Object.FindObjectOfType<PhotoController>().gameObject.activeSelf + ", photo button shown " + Object.FindObjectOfType<PhotoController>().photoBtn.gameObject.activeSelf);
            Tap("Imprint");
            Console.WriteLine("imprint tapped: opened " + Application.StandInOpenedUrls.Last());
            var toggleCanvas = Object.FindObjectOfType<ToggleCanvas>();
            Tap("UIToggle");
            // cgs[0] is the photo-taking group and cgs[1] is the back button, in the order
            // BuildPhotos assigns them.
            Console.WriteLine("UI toggle tapped: photo taking " + Shown(toggleCanvas.cgs[0]) + ", back button " + Shown(toggleCanvas.cgs[1]));
            var back = Object.FindObjectOfType<ToggleButtonBackColor>();
            // Setting isOn fires onValueChanged when the value changes. MobileApp wires that event
            // to UpdateBackColor, so the background colour updates here.
            back.GetComponent<Toggle>().isOn = true;
            Console.WriteLine("toggle on: background " + back.background.color);

            MobileApp.Step("Devices and AR (scene 2)");
            // Two cameras, front first, each with a 640x480 frame and a video rotation of 90
            // degrees; Run prints the turn PhoneCam gives its background.
            WebCamTexture.SetDevices(new WebCamDevice("front", true), new WebCamDevice("back", false));
            WebCamTexture.SetFrame(new Color32[640 * 480], 640, 480);
            WebCamTexture.SetVideoOrientation(90, false);
            // A unit vector: 0.7071 squared twice sums to about 1, with equal parts along -y and
            // -z, a tilt of 45 degrees.
            Input.StandInAcceleration = new Vector3(0, -0.7071f, -0.7071f);
            // Loaded additively so scene 1 stays; 12 frames let scene 2's components start and
            // pick up the feed.
            SceneManager.LoadSceneAsync(2, LoadSceneMode.Additive);
            EngineHost.Frames(12);
            var cam = Object.FindObjectOfType<PhoneCam>();
            // The cast throws if PhoneCam has not put a WebCamTexture on its background.
            var feed = (WebCamTexture)cam.background.texture;
            Console.WriteLine("scene 2 loaded: " + Catalog.SceneLoaded(2) + ", phone camera: '" + feed.deviceName + "' playing " + feed.isPlaying + ", " + feed.width + "x" + feed.height +
                              ", aspect " + cam.fit.aspectRatio.ToString("F2") + ", turned " + cam.background.rectTransform.localEulerAngles.z + "°");
            Console.WriteLine("accelerometer " + Input.acceleration + ": " + Object.FindObjectOfType<Acc>().Info.text.Replace("\n", ", ").Replace("\t", " "));

            var planes = Object.FindObjectOfType<ARPlaneManager>();
            // A 2-by-2 square boundary. The second plane lies 20 units along x, away from the
            // point the screen-centre tap aims at.
            var square = new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
            var floor = planes.AddPlane(Vector3.zero, Quaternion.identity, square);
            var far = planes.AddPlane(new Vector3(20, 0, 0), Quaternion.identity, square);
            Console.WriteLine("planes found: " + Object.FindObjectOfType<ArPlaneManagerExt>().TrackedARPlanesCount() + ", floor mesh from its 4 corners: " +
                              floor.GetComponent<MeshFilter>().mesh.vertices.Length + " vertices");
            // A single-frame tap at the screen centre, cleared on the next frame.
            Input.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(Screen.width / 2f, Screen.height / 2f) });
            EngineHost.Frames(1);
            Input.SetTouches();
            Console.WriteLine("tap on the floor: floor shown " + floor.GetComponent<Renderer>().enabled + ", far plane shown " + far.GetComponent<Renderer>().enabled +
                              ", plane detection running " + ARSubsystemManager.planeSubsystem.running);

            // Return is held for one frame and released on the next; the outline mesh is read
            // after that.
            Input.SetKey(KeyCode.Return, true);
            EngineHost.Frames(1);
            Input.SetKey(KeyCode.Return, false);
            EngineHost.Frames(1);
            var outline = Catalog.Find<MeshFilter>("FloorOutline").sharedMesh;
            // Each triangle takes 3 indices and both faces are stored, so dividing by 6 counts the
            // outline's triangles; 24 indices print as 4.
            Console.WriteLine("Return: floor outline in " + outline.triangles.Length / 6 + " triangles (both sides), colour picker " +
                              Object.FindObjectOfType<ColorPicker>().transform.childCount + " slices");
        }
    }
}
