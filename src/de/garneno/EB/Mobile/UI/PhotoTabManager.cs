/*
 * Keeps a gallery of photo tiles, each backed by a screenshot worker and its own AR camera system,
 * all keyed by one incrementing id. Awake creates the dictionaries and starts a never-ending
 * coroutine that starts idle workers while fewer than maxWorkerCount are busy. Start then restores
 * saved workers from .bin files under persistentDataPath/UserImages. CreateProductPreview always
 * builds the AR system before the tile, and callers add the worker afterwards, so arSystems,
 * previewTiles and workers share keys. Tapping a READY tile selects it and enters gallery mode,
 * which activates only that tile's AR system; photo mode turns Vuforia back on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.Universal.UI;

namespace de.garneno.EB.Mobile.UI{
    public class PhotoTabManager : TabManager
    {
        /// <summary>
        /// Worker pipeline states. StartWorkers treats IDLE as waiting to start and READY as
        /// finished, and counts every other state as running unless the worker is flagged
        /// StoppedByError.
        /// </summary>
        public enum Status
        {
            TAKING_SCREENSHOT, IDLE, RESIZING, UPLOADING, PROCESSING, DOWNLOADING, READY, ERROR
        }


        public Camera arCamera;

        public EARGLE.EARGLECam eargleCamController;
        public CamHeightSlider heightSlider;

        public Image galleryForground;
        public Image galleryBackground;

        public float imageWidth = 900;

        public GameObject arSystemPrefab;
        public Transform arSystemParent;

        public Sprite exampleMask;

        public CanvasGroup placeHolderCG;

        /// <summary>
        /// Backing counter for nextId. Reading nextId pre-increments it, so the first id is 1 and
        /// no id repeats within a session; SwitchToGalleryMode therefore reads SelectedId &gt; 0 as
        /// "a tile is selected".
        /// </summary>
        int _nextID;
        private int nextId { get { return ++_nextID; } }
        /// <summary>
        /// Read once, when Awake passes it to StartWorkers, so changing it later has no effect on
        /// the running coroutine.
        /// </summary>
        public int maxWorkerCount;
        public Canvas[] canvases;
        public CanvasGroup backButton;

        /// <summary>
        /// Raised with ready and unprocessed counts after a tile is added or deleted, after saved
        /// tiles are loaded, and on every worker status change.
        /// </summary>
        public event PhotoGalleryContentChangedEvent PhotoGalleryChangedContent;


        /// <summary>
        /// Keyed by tile id. An id enters arSystems inside CreateProductPreview before the caller
        /// adds its worker here, and the delete handler removes it from all three dictionaries.
        /// </summary>
        Dictionary<int, EARGLE.ScreenshotWorker> workers;
        Dictionary<int, EARGLE.EARGLECam> arSystems;

        public override int SelectedId
        {
            protected set
            {
                UnityEngine.Debug.Log("#Selected: " + selectedId + " -> " + value);
                selectedId = value;
            }
            get
            {
                return selectedId;
            }
        }
        /// <summary>
        /// Indexes workers directly, so it throws KeyNotFoundException when selectedId has no
        /// worker; SwitchToGalleryMode checks SelectedId first.
        /// </summary>
        public EARGLE.ScreenshotWorker SelectedWorker
        {
            get
            {
                return workers[selectedId];
            }
        }
        /// <summary>
        /// True as soon as any worker is READY, and the scan stops at the first match; with no
        /// workers it is false.
        /// </summary>
        public bool PhotoAvailable {
            get
            {
                bool av = false;
                foreach (KeyValuePair<int, EARGLE.ScreenshotWorker> p in workers)
                {
                    if (p.Value.Status == Status.READY)
                    {
                        av = true;
                        break;
                    }
                }
                return av;
            }        
        }
        /// <summary>
        /// Set to true by SwitchToGalleryMode on both of its branches and to false by
        /// SwitchToPhotoMode.
        /// </summary>
        public bool GalleryModeActivated;


        #region BASIC_FUNCTIONALITY
        /// <summary>
        /// The dictionaries must exist before StartCoroutine. That call runs StartWorkers
        /// synchronously up to its first yield, and the first pass already iterates workers.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            workers = new Dictionary<int, EARGLE.ScreenshotWorker>();
            arSystems = new Dictionary<int, EARGLE.EARGLECam>();
            StartCoroutine(StartWorkers(maxWorkerCount));
        }
        private void Start()
        {
            // Runs after Awake, so the dictionaries and the worker loop already exist when saved
            // tiles are recreated.
            StartCoroutine(LoadWorkerFromStorage());
        }
        #endregion

        #region INACTIVE
        /// <summary>
        /// Same steps as LoadWorker, but InitWorker gets true as its last argument and no file is
        /// read. StartWorkers picks the worker up once its status is IDLE.
        /// </summary>
        public void CreateWorker()
        {
            int id = nextId;
            CreateProductPreview(id, null);

            // The tile prefab carries the ScreenshotWorker. arSystems[id] exists here because
            // CreateProductPreview calls CreateArSystem first.
            EARGLE.ScreenshotWorker worker = previewTiles[id].GetComponent<EARGLE.ScreenshotWorker>();
            workers[id] = worker;

            Debug.Log("Image: "+galleryForground);
            worker.InitWorker(galleryForground, galleryBackground, canvases, arCamera.transform, heightSlider.Height, arSystems[id], true);
        }
        #endregion

        #region PHOTO_MODE
        /// <summary>
        /// Only deactivation does anything: it clears the selection. Passing true leaves everything
        /// unchanged.
        /// </summary>
        public void ActivateController(bool active)
        {
            if (!active)
            {
                ResetSelection();
            }
        }
        public void SwitchToPhotoMode()
        {
            Debug.Log("30.11.: SwitchToPhotoMode");
            backButton.alpha = 0;
            backButton.interactable = false;
            backButton.blocksRaycasts = false;
            placeHolderCG.alpha = 0;
            Vuforia.VuforiaBehaviour vuforia = FindObjectOfType<Vuforia.VuforiaBehaviour>();
            vuforia.enabled = true;
            // After a tile has been shown, EnableArSystem has pointed eargleCamController at that
            // tile's AR system. This branch therefore restarts or shuts down whichever system was
            // last used.
            if (eargleCamController != null)
            {
                if (eargleCamController.gameObject.activeInHierarchy)
                {
                    StartCoroutine(eargleCamController.ActivateEargleCam(false, null));
                }
                else
                {
                    eargleCamController.DeactivateEargleCam();
                }
            }
            else
            {
                galleryForground.enabled = false;
            }
            GalleryModeActivated = false;
            ResetSelection();
        }
        #endregion

        #region GALLERY_MODE
        /// <summary>
        /// Vuforia is disabled on both branches. With a selection, the tile's AR system is
        /// activated and the slider is restored to the worker's stored camera height. Without one,
        /// exampleMask and the placeholder are shown instead.
        /// </summary>
        public void SwitchToGalleryMode()
        {
            backButton.alpha = 1;
            backButton.interactable = true;
            backButton.blocksRaycasts = true;
            if (SelectedId > 0)
            {
                EnableArSystem(selectedId);
                heightSlider.SetSliderToHeight(SelectedWorker.camHeight);
                SelectedWorker.ViewResult();
                placeHolderCG.alpha = 0;
                Vuforia.VuforiaBehaviour vuforia = FindObjectOfType<Vuforia.VuforiaBehaviour>();
                vuforia.enabled = false;
                GalleryModeActivated = true;
            }
            else
            {
                Debug.Log("SwitchToGallery ImageObject: " + galleryForground);
                galleryForground.sprite=exampleMask;
                placeHolderCG.alpha = 1;
                galleryForground.enabled = true;
                Vuforia.VuforiaBehaviour vuforia = FindObjectOfType<Vuforia.VuforiaBehaviour>();
                vuforia.enabled = false;
                GalleryModeActivated = true;
            }
        }
        #endregion

        #region SELECTION
        /// <summary>
        /// Acts only when the selection id is negative. It collects tiles that are active in the
        /// hierarchy and whose worker is READY, and selects the highest id among them, which is the
        /// newest tile. For example, with tiles 1 and 3 READY and tile 2 still PROCESSING, tile 3
        /// is chosen.
        /// </summary>
        public void SelectPhotoIfNoSelected()
        {
            Debug.Log("30.11.: SelectPhotoIfNoSelected " + previewTiles.Count);
            if (SelectedId < 0)
            {
                List<int> activeIndices = new List<int>();
                foreach (KeyValuePair<int, GameObject> pair in previewTiles)
                {
                    Debug.Log("30.11: " + pair.Key);
                    if (pair.Value.activeInHierarchy && workers[pair.Key].Status== Status.READY)
                    {
                        activeIndices.Add(pair.Key);
                        Debug.Log("30.11.: possible  " + SelectedId);
                    }
                    if (activeIndices.Count > 0)
                    {
                        int newMax = activeIndices.Max();
                        if (SelectedId != newMax)
                        {
                            SelectPreviewTile(previewTiles[newMax]);
                            Debug.Log("30.11.: Select  " + previewTiles[newMax] + " " + SelectedId);
                        }
                    }
                }
            }
        }
        #endregion

        #region CONTROL_AR_EVENT
        public void ActivateGallery(bool activate)
        {

            galleryForground.enabled = activate;
            // Passing true includes images on inactive children, so every gallery image is
            // switched, not only the visible ones.
            Image[] childImages = galleryForground.GetComponentsInChildren<Image>(true);
            foreach (Image i in childImages)
            {
                i.enabled = activate;
            }
            galleryBackground.enabled = activate;
            // The AR camera is on exactly when the gallery images are off, so the two views never
            // render together.
            arCamera.enabled = !activate;
        }
        #endregion

        #region SCREENSHOT_WORKER
        /// <summary>
        /// Recreates a tile from a saved file. InitWorker gets false as its last argument, and
        /// FileToWorker then fills the already initialised worker from filePath.
        /// </summary>
        protected void LoadWorker(string filePath)
        {
            int id = nextId;
            CreateProductPreview(id, null);

            EARGLE.ScreenshotWorker worker = previewTiles[id].GetComponent<EARGLE.ScreenshotWorker>();
            workers[id] = worker;
            Debug.Log("EARGLECAM#: "+arSystems[id]);
            worker.InitWorker(galleryForground, galleryBackground, canvases, arCamera.transform, heightSlider.Height, arSystems[id], false);

            EARGLE.ScreenshotWorkerSerializer.FileToWorker(ref worker, filePath);
        }
        #endregion

        #region BASIC_MANIPULATION
        // Called when app starts 
        protected System.Collections.IEnumerator LoadWorkerFromStorage()
        {
            // Only *.bin files in UserImages are loaded. If the folder is missing it is created,
            // nothing is loaded, and no summary event is raised.
            string dir = System.IO.Path.Combine(Application.persistentDataPath, "UserImages");

            if (System.IO.Directory.Exists(dir))
            {
                System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(dir);

                System.IO.FileInfo[] files = d.GetFiles("*.bin");
                foreach (System.IO.FileInfo file in files)
                {
                    Debug.Log("Found UserImage: "+file.FullName);
                    LoadWorker(file.FullName);
                    // Yields one frame per file, so tiles are instantiated across frames rather
                    // than all at once.
                    yield return null;
                }
                // One summary event after all files, in addition to the PhotoAdded each new tile
                // already raised.
                PhotoStatusChanged();
            }
            else
            {
                System.IO.Directory.CreateDirectory(dir);
            }

        }


        /// <summary>
        /// Builds the tile for id in order: AR system, tile instance, preview sprite, id on
        /// PrevManager, then the tap, long-press and delete listeners. Callers read the worker from
        /// previewTiles[id] afterwards, so this must run before workers[id] is set.
        /// </summary>
        protected override void CreateProductPreview(int id, Sprite albedoPrev)
        {
            CreateArSystem(id);

            previewTiles[id] = Instantiate(tilePreviewPrefab);
            previewTiles[id].transform.SetParent(tilePreviewParent, false);
            

            // Index 0 places the newest tile first among its siblings.
            previewTiles[id].transform.SetSiblingIndex(0);
            
            Transform imageHolder = previewTiles[id].transform.Find("SquareMask/Image");
            Image img = imageHolder.GetComponent<Image>();
            img.GetComponent<Image>().sprite = albedoPrev;

            previewTiles[id].GetComponent<PrevManager>().id = id;
            Button deleteBtn = previewTiles[id].transform.Find("Delete").GetComponent<Button>();

            EARGLE.ScreenshotWorker worker = previewTiles[id].GetComponent<EARGLE.ScreenshotWorker>();
            // Every worker status change triggers a recount and a gallery content event.
            worker.OnChangedStatus.AddListener(delegate { PhotoStatusChanged(); });


            LongPressEventTrigger longPress = img.transform.Find("Button").GetComponent<LongPressEventTrigger>();
            // The captured worker variable is shared with the delete handler, which reassigns it,
            // so the component is re-read here. The tap only selects and opens gallery mode for a
            // READY tile that is not already selected.
            longPress.onClick.AddListener(delegate {
                worker= previewTiles[id].GetComponent<EARGLE.ScreenshotWorker>();
                if (worker.Status == Status.READY && id != selectedId)
                {
                    SelectPreviewTile(previewTiles[id]);
                    SwitchToGalleryMode();
                }
            });
            // A long press enables the DisableCGOnClick component on this tile's delete button.
            longPress.onLongPress.AddListener(delegate {
                Universal.UI.DisableCGOnClick disableOnClick = deleteBtn.GetComponent<Universal.UI.DisableCGOnClick>();
                disableOnClick.Enabled = true;
            });

            // When the selected tile is deleted, selection moves to the first other READY tile in
            // dictionary order and its AR system is enabled. If none is READY, the view falls back
            // to photo mode. Only then are the worker entry, saved file, tile and AR system
            // removed.
            deleteBtn.onClick.AddListener(delegate {
                if (selectedId == id)
                {
                    bool changedSelection = false;
                    foreach (KeyValuePair<int, GameObject> pair in previewTiles)
                    {
                        if (pair.Key != id)
                        {
                            worker= previewTiles[pair.Key].GetComponent<EARGLE.ScreenshotWorker>();
                            if (worker.Status == Status.READY)
                            {
                                SelectPreviewTile(previewTiles[pair.Key]);
                                EnableArSystem(pair.Key);
                                changedSelection = true;
                                break;
                            }
                        }
                    }
                    if (!changedSelection)
                    {
                        SwitchToPhotoMode();
                        FindObjectOfType<GalleryTabButton>().ActivatePhotoManipulation(false);
                    }
                }
                workers.Remove(id);
                previewTiles[id].GetComponent<EARGLE.ScreenshotWorker>().RemoveFile();
                RemovePreviewTile(id);
                EARGLE.EARGLECam arSys = arSystems[id];
                arSystems.Remove(id);
                Destroy(arSys.gameObject);
            });

            PhotoAdded();
        }

        /// <summary>
        /// After the base selection, if SelectedId now matches this tile's id, its
        /// GalleryPrevManager forces the screen orientation; the tile must carry that component.
        /// </summary>
        protected override void SelectPreviewTile(GameObject product, bool noEvents = false, bool automaticSelect = false)
        {
            base.SelectPreviewTile(product, noEvents, automaticSelect);
            GalleryPrevManager gpm = product.GetComponent<GalleryPrevManager>();
            if (SelectedId == gpm.id)
            {
                gpm.ForceScreenOrientation();
            }
        }
        /// <summary>
        /// Destroys the tile and raises PhotoDeleted. If it was selected, the shader manager is
        /// cleared, another READY tile is sought, and photo mode is entered when none is found.
        /// </summary>
        protected void RemovePreviewTile(int id)
        {
            GameObject go = previewTiles[id];
            if (SelectedId == id)
            {
                catalogManager.curShaderManager = null;
                SelectPhotoIfNoSelected();
                if (SelectedId < 0)
                {
                    Debug.Log("30.11.: SwitchToPhotoMode");
                    SwitchToPhotoMode();
                    FindObjectOfType<GalleryTabButton>().ActivatePhotoManipulation(false);
                }
            }
            previewTiles.Remove(id);
            Destroy(go);
            PhotoDeleted();

        }
        #endregion
   
        #region AR_SYSTEMS
        protected void CreateArSystem(int workerId)
        {
            // Each system is spawned at y = 1000 under arSystemParent and shares the main AR
            // camera and the gallery images.
            arSystems[workerId] = Instantiate(arSystemPrefab, new Vector3(0,1000,0), Quaternion.identity, arSystemParent).GetComponent<EARGLE.EARGLECam>();
            arSystems[workerId].name += " "+workerId;
            arSystems[workerId].arCamera = arCamera;
            arSystems[workerId].galleryForeground = galleryForground;
            arSystems[workerId].galleryBackground = galleryBackground;
        }

        /// <summary>
        /// Leaves only workerId's AR system active and makes it the controller used here and by
        /// catalogManager. It also passes SelectedWorker to ActivateEargleCam, so selectedId must
        /// already have a worker.
        /// </summary>
        protected void EnableArSystem(int workerId)
        {
            Debug.Log("EnableARWorker");
            foreach (KeyValuePair<int, EARGLE.EARGLECam> arSystem in arSystems)
            {
                if (arSystem.Key != workerId)
                {
                    arSystem.Value.gameObject.SetActive(false);
                }
                else
                {
                    Debug.Log("Enable ARSystem: " + arSystem.Key);
                    arSystem.Value.gameObject.SetActive(true);
                    eargleCamController = arSystems[workerId];
                    catalogManager.eargleController = arSystems[workerId];
                    catalogManager.curShaderManager = arSystem.Value.dummyGround;

                    heightSlider.eargleCam = arSystem.Value;
                    Slider s = heightSlider.GetComponent<Slider>();
                    CamHeightSlider camSlider = s.GetComponent<CamHeightSlider>();
                    // Clearing the slider's listeners first stops the previously selected AR
                    // system from reacting to height changes.
                    s.onValueChanged.RemoveAllListeners();
                    s.onValueChanged.AddListener(delegate { camSlider.SetCallbacks(); StartCoroutine(arSystem.Value.CopyRenderTextureToStaticFloor(true)); });

                    StartCoroutine(arSystem.Value.ActivateEargleCam(true, SelectedWorker));
                }
            }
        }
        #endregion

        #region Enumerators
        /// <summary>
        /// Runs every frame for the object's lifetime and starts at most one idle worker per frame,
        /// never while the downloader reports a lost connection. Example: with a limit of 2, one
        /// UPLOADING, one stopped by error and two IDLE, only one is running, so the first IDLE
        /// worker starts. On the next frame two are running, so the loop waits.
        /// </summary>
        private System.Collections.IEnumerator StartWorkers(int maxParallelWorker)
        {
            bool idleScreenshotLeft = false;

            while (true)
            {
                int runningWorkers = 0;
                idleScreenshotLeft = false;
                foreach (KeyValuePair<int, EARGLE.ScreenshotWorker> worker in workers)
                {
                    if (worker.Value.Status!=Status.IDLE && worker.Value.Status != Status.READY && !worker.Value.StoppedByError)
                    {
                        runningWorkers++;
                    }
                    if(worker.Value.Status == Status.IDLE)
                    {
                        idleScreenshotLeft = true;
                    }
                }
                if (runningWorkers < maxParallelWorker)
                {
                    if (idleScreenshotLeft&&!Network.Downloader.ConnectionLost)
                    {
                        
                        foreach (KeyValuePair<int, EARGLE.ScreenshotWorker> worker in workers)
                        {
                            if (worker.Value.Status == Status.IDLE)
                            {
                                Debug.Log("Start Worker ConnectionLost:" + Network.Downloader.ConnectionLost);
                                worker.Value.StartWorker();
                                break;
                            }
                        }
                    }
                }

                yield return null;
            }
        }
        #endregion

        #region STATUS_CHANGED
        protected virtual void OnPhotoGalleryContentChanged (PhotoGalleryContentChangedEventArgs e)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PhotoGalleryChangedContent != null)
            {
                PhotoGalleryChangedContent(this, e);
            }
        }

        /// <summary>
        /// READY workers and workers stopped by error count as available; all others count as
        /// unprocessed. Example: tiles READY, PROCESSING and ERROR-stopped give counts of 2 and 1.
        /// </summary>
        private PhotoGalleryContentChangedEventArgs GetContentChangedEventArgs()
        {
            int ready = 0;
            int working = 0;
            string statusLog = "GalleryChanged Photo status:\n";
            foreach (KeyValuePair<int, GameObject> pair in previewTiles)
            {
                EARGLE.ScreenshotWorker swk = pair.Value.GetComponent<EARGLE.ScreenshotWorker>();
                if (swk.Status == Status.READY || swk.StoppedByError)
                {
                    ready++;
                }
                else
                {
                    working++;
                }
                statusLog += pair.Key +" "+ pair.Value.GetComponent<EARGLE.ScreenshotWorker>().Status + (!swk.StoppedByError ? "No Error" : "StoppedByError") + "\n";
            }
            Debug.Log(statusLog + "available: " + ready + " unprocessed: " + working);
            return new PhotoGalleryContentChangedEventArgs(ready, working);
        }
        /// <summary>
        /// PhotoAdded, PhotoReady, PhotoDeleted and PhotoStatusChanged all raise the same recount
        /// and differ only in where they are called.
        /// </summary>
        private void PhotoAdded()
        {
            OnPhotoGalleryContentChanged(GetContentChangedEventArgs());
        }
        private void PhotoReady()
        {
            OnPhotoGalleryContentChanged(GetContentChangedEventArgs());
        }
        private void PhotoDeleted()
        {
            OnPhotoGalleryContentChanged(GetContentChangedEventArgs());
        }
        private void PhotoStatusChanged()
        {
            OnPhotoGalleryContentChanged(GetContentChangedEventArgs());
        }
        #endregion
    }


}
