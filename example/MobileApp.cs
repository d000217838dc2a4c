/*
 * Builds the disclaimer scene and the catalog scene in code, wiring each component's fields as a
 * scene file would, and plays the whole user path. Prepare must run first: it stores the
 * forced-connection flag, resets the engine on the device folder, copies the database from
 * LocalServer's running server and registers the three scene builders. The builders run when a
 * scene loads, so BuildCatalog reads forcedConnection and LocalServer.Url at that time. Run loads
 * scene 0, accepts the disclaimer, then calls Catalog.Run, Photos.Run and Devices.Run in order,
 * each continuing on the state the previous one left. The other files find many objects by the
 * names given here.
 */
using System;
using System.Collections.Generic;
using de.garneno.ABL;
using de.garneno.EB.Android.UI;
using de.garneno.EB.ASD;
using de.garneno.EB.Crypt;
using de.garneno.EB.DB;
using de.garneno.EB.Enums;
using de.garneno.EB.Mobile.EARGLE;
using de.garneno.EB.Mobile.TranformManipulation;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Universal.PSM;
using de.garneno.EB.Universal.UI;
using de.garneno.Network;
using de.garneno.VuforiaExt;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The mobile app's two scenes as Unity holds them: scene 0 the disclaimer, scene 1 the catalog,
    /// the photos and the gallery; scene 2 is the example's own device and AR scene (Devices). Run plays
    /// the user through them.
    /// </summary>
    public static class MobileApp
    {
        /// <summary>
        /// The same file name is copied into the device folder by Prepare and handed to LoadDB, so
        /// both refer to one file.
        /// </summary>
        public const string DbName = "catalog.sqlite";
        public const string Company = "demo";

        /// <summary>
        /// Set by Prepare and read only when BuildCatalog runs, so its value when scene 1 loads is
        /// the one that counts.
        /// </summary>
        static bool forcedConnection;

        /// <summary>Resets the engine on the device folder, places the catalog database there and registers the scenes.</summary>
        public static void Prepare(string device, bool forcedInternetConnection = false)
        {
            // The flag is stored before any scene builder can run, since BuildCatalog reads it.
            forcedConnection = forcedInternetConnection;
            EngineHost.Reset(device);
            LocalServer.PlaceDatabase(device, DbName);
            // Builders are registered by build index: 0 for the disclaimer, 1 for the catalog and
            // 2 for Devices.Build.
            EngineHost.RegisterScene(0, "Disclaimer", BuildDisclaimer);
            EngineHost.RegisterScene(1, "Catalog", BuildCatalog);
            EngineHost.RegisterScene(2, "Devices", Devices.Build);
        }

        /// <summary>
        /// Run finds the Accept button by name and invokes it, which calls
        /// LoadSceneAsynchron.OnAccept on the canvas.
        /// </summary>
        static void BuildDisclaimer()
        {
            var canvas = Add<Canvas>("DisclaimerCanvas", null);
            var cg = Add<CanvasGroup>("Disclaimer", canvas.transform);
            var loader = canvas.gameObject.AddComponent<LoadSceneAsynchron>();
            loader.disclaimerCG = cg;
            Button("Accept", cg.transform, loader.OnAccept);
            Button("Decline", cg.transform, loader.OnDecline);
        }

        public static void BuildCatalog()
        {
            // BuildParts later finds this object by the name "EventSystem" to add
            // DragThresholdUtil, so it must be created first and keep that name.
            Obj("EventSystem").AddComponent<EventSystem>();

            // The app's managers share one object, as CatalogManager finds DBCalls beside it.
            var app = Obj("AppManager");
            var canvas = Add<Canvas>("MainCanvas", null);
            canvas.gameObject.AddComponent<CanvasScaler>();
            var ui = canvas.transform;

            // LoadDB, DBCalls, Downloader and the other loaders sit on the one AppManager object,
            // referenced from each other's fields.
            var loadDb = app.AddComponent<LoadDB>();
            loadDb.dbName = DbName;
            loadDb.company = Company;
            loadDb.forcedInternetConnection = forcedConnection;
            loadDb.workerAdressFile = "workeraddress.txt";
            loadDb.warning = Label("Warning", ui);
            var dbCalls = app.AddComponent<DBCalls>();
            dbCalls.dbLoader = loadDb;
            var downloader = app.AddComponent<Downloader>();
            // Both the connection test and the Cryption key URL point at publicKey.pem on the
            // local server.
            downloader.connectionTestUrl = LocalServer.Url + "publicKey.pem";
            var assetLoader = app.AddComponent<AssetBundleLoader>();
            var assets = app.AddComponent<LoadAssetBundlesToDevice>();
            assets.assetBundleSource = LocalServer.Url;
            assets.downloader = downloader;
            assets.dBCalls = dbCalls;
            assets.progress = Label("DownloadProgress", ui);
            app.AddComponent<Cryption>().publicKeyUrl = LocalServer.Url + "publicKey.pem";
            var catalog = app.AddComponent<CatalogManager>();
            catalog.initProducts = new List<int>();
            catalog.assetLoader = assetLoader;
            catalog.assetDownloader = assets;

            // The network warning starts hidden at alpha 0; Catalog.Run prints that alpha.
            var networkWarning = Add<CanvasGroup>("NetworkWarning", ui);
            networkWarning.alpha = 0;
            networkWarning.gameObject.AddComponent<NetworkConnectionWarning>();
            catalog.previewCircle = Circle("PreviewCircle", ui);
            var info = Add<InfoBox>("InfoBox", ui);
            info.infoText = Label("Text", info.transform);
            catalog.infoBox = info;
            Add<CanvasGroup>("FloorChanging", ui).gameObject.AddComponent<SimpleLoadingRotation>();

            // The material view: two material tabs, the patterns and the joints, each with its tab button.
            var view = Add<CanvasGroup>("MaterialView", ui);
            var viewAnimator = view.gameObject.AddComponent<Animator>();
            // A single tile prefab serves both material tabs.
            var materialTile = Tile("MaterialTile");
            catalog.materialTabs = new List<MaterialTabManager>();
            // This loop yields Material1 and Material2. materialTabs[0] holds the products Catalog
            // taps; materialTabs[1] is the second material tab that a two-material pattern
            // activates.
            for (int i = 1; i <= 2; i++)
                catalog.materialTabs.Add(Tab<MaterialTabManager>("Material" + i, view.transform, materialTile));
            catalog.patternTab = Tab<PatternTabManager>("Patterns", view.transform, Tile("PatternTile"));
            catalog.jointTab = Tab<JointTabManager>("Joints", view.transform, Tile("JointTile"));
            // The filter tab button shows FilterView and is given the material view's animator and
            // the first material tab's button.
            var filterButton = TabButtonOf<FilterTabButton>("FilterTabButton", ui, Add<CanvasGroup>("FilterView", ui).transform);
            filterButton.materialViewAnimator = viewAnimator;
            filterButton.materialTabButton = catalog.materialTabs[0].tabButton;

            // Filters: the dropdowns, one button per product type and one per brightness.
            var filters = Ui("Filters", ui).transform;
            // These names are the ones Catalog.Filters looks up with Find.
            catalog.dropDownFilter = new List<DropDownFilter>
            {
                Dropdown<CollectionDDFilter>("CollectionFilter", filters, "Collection"),
                Dropdown<PatternDDFilter>("PatternFilter", filters, "Pattern"),
                Dropdown<TypeDDFilter>("TypeFilter", filters, "Type"),
            };
            // One button per ProductType, named after the enum value; for example, the value Tile
            // gives "TileButton", which Catalog.Filters clicks.
            foreach (PS.ProductType type in Enum.GetValues(typeof(PS.ProductType)))
                Selection<TypeButton>(type + "Button", filters).productType = type;
            // Likewise one colour filter per TileBrightness value; for example, DARK gives
            // "DARKFilter".
            foreach (TileBrightness brightness in Enum.GetValues(typeof(TileBrightness)))
                Selection<ColorFilter>(brightness + "Filter", filters).brightness = brightness;

            // Catalog looks the joystick up by this name for the compass rotation.
            var joystick = Add<AngleInput>("LayingDirectionJoystick", ui);
            joystick.needle = Ui("Needle", joystick.transform).GetComponent<RectTransform>();
            // CanvasGroup, Slider and JointSlider share one object, and the slider's label is a
            // child named Width.
            var jointSlider = Ui("JointSlider", ui);
            jointSlider.AddComponent<CanvasGroup>();
            jointSlider.AddComponent<Slider>();
            jointSlider.AddComponent<JointSlider>().widthLabel = Label("Width", jointSlider.transform);

            // BuildPhotos must come first: BuildParts looks up the UIToggle it creates under the
            // canvas.
            BuildPhotos(catalog, ui);
            BuildParts(catalog, ui);
        }

        static void BuildPhotos(CatalogManager catalog, Transform ui)
        {
            var arCamera = Obj("ARCamera");
            // With this tag, Camera.main resolves to this camera.
            arCamera.tag = "MainCamera";
            arCamera.AddComponent<Camera>();
            arCamera.AddComponent<Vuforia.VuforiaBehaviour>();
            arCamera.AddComponent<CamImageManager>();
            arCamera.AddComponent<Horizon>();

            var foreground = Add<Image>("GalleryForeground", ui);
            foreground.gameObject.AddComponent<AspectRatioFitter>();
            Add<Image>("Mask", foreground.transform);
            var background = Add<Image>("GalleryBackground", ui);

            var gallery = Ui("Gallery", ui).AddComponent<PhotoTabManager>();
            catalog.gallery = gallery;
            gallery.arCamera = arCamera.GetComponent<Camera>();
            gallery.galleryForground = foreground;
            gallery.galleryBackground = background;
            // The gallery is limited to two workers.
            gallery.maxWorkerCount = 2;
            gallery.tilePreviewParent = Ui("Content", gallery.transform).transform;
            gallery.tilePreviewPrefab = PhotoTile();
            // Every AR system copied from this prefab shares the gallery foreground, the gallery
            // background and the AR camera.
            gallery.arSystemPrefab = ArSystem(foreground, background, arCamera.GetComponent<Camera>());
            gallery.arSystemParent = Obj("ARSystems").transform;
            gallery.exampleMask = Blank();
            gallery.placeHolderCG = Add<CanvasGroup>("PlaceHolder", ui);
            gallery.backButton = Add<CanvasGroup>("BackButton", ui);
            gallery.canvases = new[] { ui.GetComponent<Canvas>() };
            gallery.tabButton = TabButtonOf<TabButton>("PhotoTabButton", ui, gallery.transform);

            // The camera height slider spans 0.5 to 2.5 and starts at 1.5.
            var height = Ui("CamHeightSlider", ui);
            var heightRange = height.AddComponent<Slider>();
            heightRange.minValue = 0.5f;
            heightRange.maxValue = 2.5f;
            heightRange.value = 1.5f;
            var heightSlider = height.AddComponent<CamHeightSlider>();
            heightSlider.heightIndicator = Label("Height", height.transform);
            heightSlider.photoTabManager = gallery;
            gallery.heightSlider = heightSlider;

            var galleryButton = TabButtonOf<GalleryTabButton>("GalleryTabButton", ui, gallery.transform);
            galleryButton.photoManipulationCanvas = Add<CanvasGroup>("PhotoManipulation", ui);
            galleryButton.blendOutCanvas = Add<CanvasGroup>("BlendOut", ui);
            galleryButton.photoTakingCanvas = Add<CanvasGroup>("PhotoTaking", ui);
            galleryButton.gameObject.AddComponent<Animator>();
            galleryButton.tabAnimator = Ui("GalleryTabs", ui).AddComponent<Animator>();

            var toggle = Ui("UIToggle", ui).AddComponent<ToggleCanvas>();
            // The order matters: Devices.Run prints cgs[0] as photo taking and cgs[1] as the back
            // button.
            toggle.cgs = new[] { galleryButton.photoTakingCanvas, gallery.backButton };
            toggle.photoTabManager = gallery;
        }

        /// <summary>The catalog scene's smaller parts: the settings a five-finger hold shows (with the debug console and
        /// a toggle that colours its background), the side menu, the info, photo and imprint buttons, the UI toggle's button.</summary>
        static void BuildParts(CatalogManager catalog, Transform ui)
        {
            // Finds the EventSystem by name, which works only because BuildCatalog created it
            // first and it is active.
            GameObject.Find("EventSystem").AddComponent<DragThresholdUtil>();
            var settings = Add<CanvasGroup>("DBSettings", ui);
            var settingsButton = Add<DBSettingsButton>("DBSettingsButton", ui);
            settingsButton.settingsCg = settings;
            // Devices.Run taps this button by name after the five-finger hold has shown it.
            settingsButton.gameObject.AddComponent<Button>().onClick.AddListener(settingsButton.ToggleSettings);
            // The console label sits inside a ScrollRect under the settings group; Devices.Run
            // checks that ScrollRect's scroll position.
            Label("Console", Add<ScrollRect>("DebugConsole", settings.transform).transform).gameObject.AddComponent<AndroidDebugger>();
            var back = Add<ToggleButtonBackColor>("Toggle", settings.transform);
            back.background = Add<Image>("Background", back.transform);
            back.selectedColor = Color.green;
            back.unselectedColor = Color.gray;
            // The new value is ignored; UpdateBackColor works out the colour itself.
            back.gameObject.AddComponent<Toggle>().onValueChanged.AddListener(on => back.UpdateBackColor());

            // The side menu: its area anchored at the bottom, the menu sliding out of its right edge.
            var area = Add<SetAnchor>("SideMenuArea", ui);
            // The area is anchored at the bottom centre, 1080 by 300, and SetAnchor is given y
            // 150.
            area.anchorMin = area.anchorMax = new Vector2(0.5f, 0);
            area.rectPosY = 150;
            ((RectTransform)area.transform).sizeDelta = new Vector2(1080, 300);
            var menu = (RectTransform)Ui("SideMenu", area.transform).transform;
            menu.anchorMin = Vector2.zero;
            menu.anchorMax = Vector2.one;
            // The menu stretches over the area with its left edge at 680, so it starts 400 wide
            // (1080 minus 680) along the right edge.
            menu.offsetMin = new Vector2(680, 0);
            menu.offsetMax = Vector2.zero;
            var hide = (RectTransform)Button("HideExpand", menu).transform;
            hide.sizeDelta = new Vector2(80, 80);
            menu.gameObject.AddComponent<HideExpandUI>().btnRect = hide;

            var info = Add<ProductInfoButton>("ProductInfoButton", ui);
            // The info box's CanvasGroup is created here, hidden and not interactive, and the info
            // button toggles it.
            info.infoCG = catalog.infoBox.gameObject.AddComponent<CanvasGroup>();
            info.infoCG.alpha = 0;
            info.infoCG.interactable = info.infoCG.blocksRaycasts = false;
            info.gameObject.AddComponent<Button>().onClick.AddListener(info.BtnClick);
            var photo = Add<PhotoController>("PhotoView", ui);
            // The photo button calls ActivatePhotoMode with false.
            photo.photoBtn = Button("PhotoButton", ui, () => photo.ActivatePhotoMode(false));
            var link = Add<OpenURL>("Imprint", ui);
            link.gameObject.AddComponent<Button>().onClick.AddListener(() => link.OpenURLFromString("https://example.org/imprint"));
            // Transform.Find with a plain name searches only direct children, so UIToggle must sit
            // directly under the canvas, as BuildPhotos places it.
            var toggle = ui.Find("UIToggle").GetComponent<ToggleCanvas>();
            toggle.gameObject.AddComponent<Button>().onClick.AddListener(toggle.ToggleCGs);
        }

        /// <summary>A tile of the material, pattern and joint lists: ProductMask/Image with a Button child.</summary>
        static GameObject Tile(string name)
        {
            var tile = EngineHost.CreatePrefab(name);
            tile.AddComponent<RectTransform>();
            var prev = tile.AddComponent<PrevManager>();
            // This makes the path ProductMask/Image/Button, which Catalog.Tap and Catalog.Run
            // resolve by string.
            var image = Add<Image>("Image", Ui("ProductMask", tile.transform).transform);
            Button("Button", image.transform);
            prev.highlightGraphic = image;
            prev.selectionFrame = Ui("SelectionFrame", tile.transform);
            prev.lockedIndicator = Ui("Locked", tile.transform);
            prev.progressCircle = Circle("Progress", tile.transform);
            return tile;
        }

        static GameObject PhotoTile()
        {
            var tile = EngineHost.CreatePrefab("PhotoTile");
            tile.AddComponent<RectTransform>();
            var prev = tile.AddComponent<GalleryPrevManager>();
            var worker = tile.AddComponent<ScreenshotWorker>();
            // The event is created here so that listeners can be added to it.
            worker.OnChangedStatus = new UnityEngine.Events.UnityEvent();
            var image = Add<Image>("Image", Ui("SquareMask", tile.transform).transform);
            image.gameObject.AddComponent<AspectRatioFitter>();
            Add<LongPressEventTrigger>("Button", image.transform).longPressProgressSlider = Ui("LongPressProgress", tile.transform).AddComponent<Slider>();
            var delete = Button("Delete", tile.transform);
            var deleteGroup = delete.gameObject.AddComponent<CanvasGroup>();
            // The delete button starts invisible and ignores clicks.
            deleteGroup.alpha = 0;
            deleteGroup.interactable = deleteGroup.blocksRaycasts = false;
            delete.gameObject.AddComponent<DisableCGOnClick>();
            Label("HeightIndicator", tile.transform);
            // Reload calls the worker's RetryDownload.
            prev.reloadButton = Button("Reload", tile.transform, worker.RetryDownload);
            prev.highlightGraphic = image;
            var progress = Add<ProgressSquare>("Progress", tile.transform);
            progress.square = Add<Image>("Square", progress.transform);
            worker.previewImg = image;
            worker.progressSquare = progress;
            worker.showBtn = Button("Show", tile.transform);
            worker.prevManager = prev;
            return tile;
        }

        /// <summary>One AR system per photo: its cameras and the ground the floor is laid on.</summary>
        static GameObject ArSystem(Image foreground, Image background, Camera arCamera)
        {
            var system = EngineHost.CreatePrefab("ARSystem");
            var cam = system.AddComponent<EARGLECam>();
            cam.arCamera = arCamera;
            cam.simpleARCamera = Obj("SimpleARCamera", system.transform).AddComponent<Camera>();
            cam.floorCam = Obj("FloorCamera", system.transform).AddComponent<Camera>();
            var ground = Obj("Ground", system.transform);
            ground.AddComponent<MeshFilter>();
            ground.AddComponent<MeshRenderer>().material = Mat();
            ground.AddComponent<fadePosition>();
            // The Ground object carries the mesh, the material and the PatternShaderManager that
            // the camera uses as its dummy ground.
            cam.dummyGround = ground.AddComponent<PatternShaderManager>();
            cam.selectedGround = ground.transform;
            cam.galleryForeground = foreground;
            cam.galleryBackground = background;
            return system;
        }

        /// <summary>
        /// Each tab gets a CanvasGroup and a Content child as tilePreviewParent, where Catalog
        /// counts its tiles.
        /// </summary>
        static T Tab<T>(string name, Transform parent, GameObject tile) where T : TabManager
        {
            var tab = Ui(name, parent);
            tab.AddComponent<CanvasGroup>();
            var manager = tab.AddComponent<T>();
            manager.tilePreviewPrefab = tile;
            manager.tilePreviewParent = Ui("Content", tab.transform).transform;
            // The tab button goes on the parent's parent; for tabs under MaterialView that is the
            // main canvas, beside the view.
            manager.tabButton = TabButtonOf<TabButton>(name + "TabButton", parent.parent, tab.transform);
            return manager;
        }

        /// <summary>
        /// Each tab button has an image, a text label, an icon and a Button, and lists the given
        /// view as its only tab object.
        /// </summary>
        static T TabButtonOf<T>(string name, Transform parent, Transform view) where T : TabButton
        {
            var go = Ui(name, parent);
            Add<Image>("Image", go.transform);
            Label("Text", go.transform);
            Add<Image>("Icon", go.transform);
            go.AddComponent<Button>();
            var button = go.AddComponent<T>();
            button.tabObjs = new List<Transform> { view };
            return button;
        }

        static T Dropdown<T>(string name, Transform parent, string filterName) where T : DropDownFilter
        {
            var go = Ui(name, parent);
            // The Label child serves as the caption that Catalog.Caption reads.
            go.AddComponent<Dropdown>().captionText = Label("Label", go.transform);
            var filter = go.AddComponent<T>();
            filter.filterName = filterName;
            return filter;
        }

        static T Selection<T>(string name, Transform parent) where T : SelectionButton
        {
            var go = Ui(name, parent);
            var button = go.AddComponent<T>();
            // Clicking the Button calls the SelectionButton's Click, which is the path
            // Catalog.Click invokes.
            go.AddComponent<Button>().onClick.AddListener(button.Click);
            button.btnImg = Add<Image>("Image", go.transform);
            button.lable = Label("Text", go.transform);
            return button;
        }

        static ProgressCircle Circle(string name, Transform parent)
        {
            // A progress circle is a heading label, a circle image and a percentage label.
            var circle = Add<ProgressCircle>(name, parent);
            circle.heading = Label("Heading", circle.transform);
            circle.circle = Add<Image>("Circle", circle.transform);
            circle.percentage = Label("Percentage", circle.transform);
            return circle;
        }

        /// <summary>The start: disclaimer, catalog, filters and choosing, then the photos and the floor laid on one in the gallery.</summary>
        public static void Run(string device)
        {
            Prepare(device);
            // The disclaimer scene is loaded, and three frames let it build before Accept is found
            // by name.
            SceneManager.LoadSceneAsync(0);
            EngineHost.Frames(3);
            Step("Disclaimer: accept");
            GameObject.Find("Accept").GetComponent<Button>().onClick.Invoke();
            // The three runs share the app state, so their order matters.
            Catalog.Run();
            Photos.Run();
            Devices.Run();
        }

        /// <summary>
        /// A leading blank line and === markers set each section apart in the log.
        /// </summary>
        public static void Step(string what) => Console.WriteLine("\n=== " + what + " ===");
    }
}
