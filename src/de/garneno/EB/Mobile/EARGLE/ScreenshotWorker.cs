/*
 * Captures one photo, either from the camera image manager or by reading back the rendered screen
 * without UI, then scales, flips and rotates it and saves it to disk. StartWorker then uploads the
 * image, encrypted, with an encrypted AES key. The reply is used as a path for a segmentation
 * request that returns an encrypted vanishing point and mask. From these the worker derives a
 * floor rotation, builds the mask and picture sprites, marks itself READY and saves again. Every
 * Status change fires OnChangedStatus. A per-frame coroutine turns recorded phase durations,
 * shared by all workers and kept in PlayerPrefs, into progress on the progress square.
 * GetWorkerAdressFromServer must fill the static server addresses before any upload, and
 * InitWorker or FillWorkerFromFile must run before StartWorker.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine.Events;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Universal.UI;
using de.garneno.external;
using de.garneno.EB.Crypt;
using de.garneno.EB.DB;
using UnityEngine.EventSystems;
using de.garneno.Network;
using de.garneno.VuforiaExt;

namespace de.garneno.EB.Mobile.EARGLE
{
    /// <summary>
    /// Each instance handles one photo. showBtn, previewImg, progressSquare and prevManager must be
    /// assigned in the scene, and Awake needs a child named HeightIndicator that carries a Text
    /// component.
    /// </summary>
    public class ScreenshotWorker : MonoBehaviour
    {
        /// <summary>
        /// Fired by every Status assignment, and also directly when an error stops the worker, so
        /// listeners should read both Status and StoppedByError.
        /// </summary>
        public UnityEvent OnChangedStatus;
        
        /// <summary>
        /// The AR camera rotation captured when the screenshot is taken; the public getter adds
        /// floorRotation to its yaw.
        /// </summary>
        private Quaternion _camRotation;
        private float _camHeight;
        public Image previewImg;
        public ProgressSquare progressSquare;
        public Button showBtn;

        /// <summary>
        /// Shared by all workers and set again by every Awake to a UserImages folder under
        /// persistentDataPath; SaveToFile writes here.
        /// </summary>
        public static string userImagesDir;

        /// <summary>
        /// Shared by all workers: one list of durations in seconds per phase, ERROR excluded.
        /// InitLoadingTimes seeds two values per phase, SimulateSmoothLoading appends one per
        /// finished phase, and every average uses only the last two entries.
        /// </summary>
        public static Dictionary<PhotoTabManager.Status, List<float>> loadingTimes;

        private PhotoTabManager.Status _status;
        private Sprite _mask;
        /// <summary>
        /// Maximum width in pixels; wider captures are scaled to it with their aspect ratio kept,
        /// narrower ones stay as they are.
        /// </summary>
        private float _imageWidth = 900f;
        public GalleryPrevManager prevManager;

        public Sprite picture;
        private EARGLECam _eargleCam;

        /// <summary>
        /// Fixed fraction per status, rewritten each frame by SetProgressIndicator.
        /// </summary>
        private float progress = 0;

        /// <summary>
        /// Real seconds since the current SimulateSmoothLoading coroutine started;
        /// GetOverallProgress divides it by the expected total time.
        /// </summary>
        private float overallProcessingTime;
        private Canvas[] uiCanvases;
        private CamImageManager vuforiaCamManager;
        private Image galleryForeground, galleryBackground;
        private Text heightIndicator;
        /// <summary>
        /// The four static address and port strings are shared by every worker and set only by
        /// GetWorkerAdressFromServer; upload and segmentation URLs are built as address + ":" +
        /// port.
        /// </summary>
        private static string UPLOAD_SERVER_ADDRESS;
        private static string SEGMENTATION_SERVER_ADDRESS;
        private static string SEGMENTATION_SERVER_PORT;
        private static string UPLOAD_SERVER_PORT;
        /// <summary>
        /// Set when the upload or the segmentation request fails; it makes SimulateSmoothLoading
        /// show -1 and end, and RetryDownload clears it.
        /// </summary>
        private bool workerInterrupted;

        /// <summary>
        /// Found in Awake; supplies the public key state, the encrypted AES key, image encryption
        /// and response decryption.
        /// </summary>
        private Cryption crypt;

        /// <summary>
        /// The setter fires OnChangedStatus on every assignment, even when the value does not
        /// change.
        /// </summary>
        public PhotoTabManager.Status Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                OnChangedStatus.Invoke();
            }
        }

        /// <summary>
        /// Adds floorRotation to the captured yaw only; for example, captured angles (10, 30, 0)
        /// with a floorRotation of 15 give (10, 45, 0).
        /// </summary>
        public Quaternion camRotation
        {
            get
            {
                Vector3 tmpRotation = _camRotation.eulerAngles;
                return Quaternion.Euler(tmpRotation.x, tmpRotation.y + floorRotation, tmpRotation.z);
            }
            private set { _camRotation = value; }
        }

        /// <summary>
        /// The setter updates the height text before storing the value, so heightIndicator must
        /// already be found by Awake.
        /// </summary>
        public float camHeight
        {
            get { return _camHeight; }
            set
            {
                SetHeightIndicator(value);
                _camHeight = value;
            }
        }

        /// <summary>
        /// Timestamp set at capture time; SaveToFile uses it as the file name.
        /// </summary>
        public string dateTimeStr { get; private set; }

        public float imageWidth
        {
            get { return _imageWidth; }
            private set { _imageWidth = value; }
        }

        public Texture2D screenshot { get; private set; }

        /// <summary>
        /// Texture used to build picture once the mask arrives. On the default capture path it is
        /// the same texture object as screenshot; on the camera manager path it is the capture
        /// turned by 180 degrees with its size unchanged.
        /// </summary>
        public Texture2D screenFixedScreenshot { get; private set; }

        public Sprite pictureMask
        {
            get { return _mask; }
            set
            {
                Debug.Log("###: Mask was set to: " + value);
                _mask = value;
            }
        }

        public ScreenOrientation orientation { get; private set; }

        public bool Interactable
        {
            get { return showBtn.interactable; }
            private set { showBtn.interactable = value; }
        }

        public string savePath { get; private set; }

        /// <summary>
        /// Derived from the vanishing point returned with the mask; camRotation adds it to the
        /// captured yaw.
        /// </summary>
        public float floorRotation { get; private set; }

        /// <summary>
        /// Viewport data of the AR camera, taken at capture time.
        /// </summary>
        public CamViewport camParas { get; private set; }

        public EARGLECam eargleCam
        {
            get { return _eargleCam; }
            set
            {
                Debug.Log("EARGLECam# was set");
                _eargleCam = value;
            }
        }

        /// <summary>
        /// Set true on both branches of GetWorkerAdressFromServer once the addresses have been
        /// assigned, even if some keys were missing from the reply.
        /// </summary>
        public static bool SERVER_DATA_UPTODATE { get; private set; }

        /// <summary>
        /// Set when encryption or a network step fails; StartWorker resets it.
        /// </summary>
        public bool StoppedByError { get; private set; }

        /// <summary>
        /// InitLoadingTimes must run before the coroutine starts, because StartCoroutine runs the
        /// first iteration at once and GetOverallProgress already reads loadingTimes.
        /// </summary>
        private void Awake()
        {
            InitLoadingTimes();
            StartCoroutine(SimulateSmoothLoading());
            heightIndicator = transform.Find("HeightIndicator").GetComponent<Text>();
            userImagesDir = Path.Combine(Application.persistentDataPath, "UserImages");
            crypt = FindObjectOfType<Cryption>();
        }

        private void Update()
        {
            SetProgressIndicator();
        }


        /// <summary>
        /// Does nothing but flag the connection problem while the connection is lost. Otherwise it
        /// resets to IDLE, which a later StartWorker needs, clears the interruption, hides the
        /// reload button and restarts the progress coroutine with a new start time; the previous
        /// coroutine has already ended because workerInterrupted was set.
        /// </summary>
        public void RetryDownload()
        {
            if (!Downloader.ConnectionLost)
            {
                Status = PhotoTabManager.Status.IDLE;
                workerInterrupted = false;
                StartCoroutine(prevManager.EnableReloadButton(false, 0f));
                StartCoroutine(SimulateSmoothLoading());
            }
            else
            {
                StartCoroutine(prevManager.HighlightConnectionProblem(1f, 2f));
            }
        }

        /// <summary>
        /// Static coroutine that needs a LoadDB in the scene. The reply is a list of entries
        /// separated by '#'; each entry's value is the part after its first '%'. For example,
        /// "UPLOADPORT%8080" sets UPLOAD_SERVER_PORT to "8080". A matching entry without '%'
        /// throws, and keys that are absent keep their earlier value.
        /// </summary>
        public static IEnumerator GetWorkerAdressFromServer()
        {
            LoadDB dbLoader= FindObjectOfType<LoadDB>();
            if (dbLoader.forcedInternetConnection)
            {

                string bundleSource = FindObjectOfType<LoadAssetBundlesToDevice>().assetBundleSource;
                string url = Path.Combine(Path.Combine(bundleSource, LoadDB.staticCompany), LoadDB.staticWorkerAdressFile);
                Debug.Log("WebService url: " + url);
                WWW www = new WWW(url);
                yield return www;
                // A failed download is asked again after the download timeout, once the connection
                // is not lost, so the addresses are never taken from an error.
                while (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("WorkerAdress: " + www.error);
                    yield return new WaitForSeconds(DownloadParameter.timeout);
                    while (Downloader.ConnectionLost) yield return null;
                    www = new WWW(url);
                    yield return www;
                }
                Debug.Log("WorkerAdress: " + www.text);
                string[] entries = www.text.Split('#');

                // The checks run in a fixed order, so an entry is assigned to the first key it
                // contains.
                foreach (string entry in entries)
                {
                    if (entry.Contains("SEGMENTATIONADDRESS"))
                    {
                        SEGMENTATION_SERVER_ADDRESS = entry.Split('%')[1];
                    }
                    else if (entry.Contains("UPLOADADDRESS"))
                    {
                        UPLOAD_SERVER_ADDRESS = entry.Split('%')[1];
                    }
                    else if (entry.Contains("SEGMENTATIONPORT"))
                    {
                        SEGMENTATION_SERVER_PORT = entry.Split('%')[1];
                    }
                    else if (entry.Contains("UPLOADPORT"))
                    {
                        UPLOAD_SERVER_PORT = entry.Split('%')[1];
                    }
                }

                SERVER_DATA_UPTODATE = true;
                Debug.Log("Loaded Upload Adress: " + UPLOAD_SERVER_ADDRESS + ":" + UPLOAD_SERVER_PORT);
                Debug.Log("Loaded Segmentation Adress: " + SEGMENTATION_SERVER_ADDRESS + ":" + SEGMENTATION_SERVER_PORT);
            }
            else
            {
                // use the default online worker
                SEGMENTATION_SERVER_ADDRESS = "http://segmentation.example";
                UPLOAD_SERVER_ADDRESS = "http://upload.example";
                SEGMENTATION_SERVER_PORT = "80";
                UPLOAD_SERVER_PORT = "80";
                SERVER_DATA_UPTODATE = true;
                Debug.Log("Set to default Upload Adress: " + UPLOAD_SERVER_ADDRESS + ":" + UPLOAD_SERVER_PORT);
                Debug.Log("Set to default Segmentation Adress: " + SEGMENTATION_SERVER_ADDRESS + ":" + SEGMENTATION_SERVER_PORT);
            }
        }

        /// <summary>
        /// Stores the gallery images and UI canvases for later display and capture, and disables
        /// the show button until a result is ready. With fromScreenshot false, no rotation is
        /// captured and no capture starts.
        /// </summary>
        public void InitWorker(Image galleryForeground, Image galleryBackground, Canvas[] uiCanvases, Transform arCam, float camHeight, EARGLECam eargleCam,
            bool fromScreenshot = true)
        {
            Debug.Log("Init worker");
            // A null result makes TakeScreenshot use the default screen readback path.
            vuforiaCamManager = FindObjectOfType<CamImageManager>();
            this.galleryForeground = galleryForeground;
            this.galleryBackground = galleryBackground;
            this.uiCanvases = uiCanvases;
            this.eargleCam = eargleCam;
            showBtn.interactable = false;
            this.camHeight = camHeight;
            SetHeightIndicator(camHeight);
            if (fromScreenshot)
            {
                camRotation = arCam.rotation;
                StartCoroutine(TakeScreenshot());
            }
        }

        /// <summary>
        /// Restores a worker from saved values without starting any coroutine. The Status
        /// assignment fires OnChangedStatus, and the preview is set up with the same aspect rules
        /// as in TakeScreenshot.
        /// </summary>
        public void FillWorkerFromFile(string dateTimeStr, PhotoTabManager.Status status, Quaternion camRotation,
            float camHeight, float imageWidth, Texture2D screenshot, Texture2D screenFixedScreenshot,
            Sprite mask, Sprite maskBackground, ScreenOrientation orientation, bool interactable, string savePath, float floorRotation, CamViewport camParas)
        {
            this.dateTimeStr = dateTimeStr;
            Status = status;
            this.camRotation = camRotation;
            this.camHeight = camHeight;
            this.imageWidth = imageWidth;
            this.screenshot = screenshot;
            this.screenFixedScreenshot = screenFixedScreenshot;
            this.pictureMask = mask;
            this.picture = maskBackground;
            this.orientation = orientation;
            this.Interactable = interactable;
            this.savePath = savePath;
            this.floorRotation = 0f;
            this.camParas = camParas;
            
            AspectRatioFitter arf = previewImg.GetComponent<AspectRatioFitter>();
            // A landscape image lets its width drive its height; for example, 900x506 gives a
            // ratio of about 1.78 with WidthControlsHeight.
            if (this.screenshot.width > this.screenshot.height)
            {
                arf.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            }
            else
            {
                arf.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            }

            arf.aspectRatio = (float) this.screenshot.width / this.screenshot.height;
            
            previewImg.sprite = Sprite.Create(
                                                this.screenshot,
                                                new Rect(0, 0, this.screenshot.width, this.screenshot.height),
                                                new Vector2(0.5f, 0.5f),
                                                100
            );
        }

        /// <summary>
        /// Runs only in IDLE, so calls made during an upload or after READY are ignored.
        /// </summary>
        public void StartWorker()
        {
            Debug.Log("process Screenshot");
            if (Status == PhotoTabManager.Status.IDLE)
            {
                StoppedByError = false;
                StartCoroutine(ProcessScreenshot());
            }
        }

        /// <summary>
        /// "F2" gives two decimals in the current culture; for example, 1.5 shows as "1.50 m".
        /// </summary>
        public void SetHeightIndicator(float height)
        {
            heightIndicator.text = height.ToString("F2") + " m";
        }

        /// <summary>
        /// Acts only in READY. The aspect ratio is the mask's pixel width over its pixel height,
        /// since pixelsPerUnit cancels out; a 900x506 mask gives about 1.78. The true argument also
        /// enables the images of inactive children.
        /// </summary>
        public void ViewResult()
        {
            if (Status == PhotoTabManager.Status.READY)
            {
                AspectRatioFitter arf = galleryForeground.GetComponent<AspectRatioFitter>();
                arf.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                arf.aspectRatio =
                    (pictureMask.bounds.size.x * pictureMask.pixelsPerUnit) /
                    (pictureMask.bounds.size.y * pictureMask.pixelsPerUnit);

                Debug.Log("View Result");
                foreach (Image img in galleryForeground.GetComponentsInChildren<Image>(true))
                {
                   img.enabled = true; 
                }

                galleryBackground.sprite = picture;

                // Set new texture
                Material maskMat = galleryForeground.material;
                maskMat.SetTexture("_MainTex", pictureMask.texture);
                galleryForeground.material = null;
                galleryForeground.material = maskMat;
            }
        }

        #region Screenshot

        /// <summary>
        /// Local time with seven fractional second digits; the string becomes the save file name,
        /// so two captures in the same tick would share a file.
        /// </summary>
        private void SetTime()
        {
            DateTime now = DateTime.Now;
            dateTimeStr = now.ToString("yyyy-MM-dd_HHmmssfffffff");
        }

        /// <summary>
        /// Captures the photo, scales it, orients it on the camera manager path, sets the preview,
        /// ends in IDLE and saves. It needs a VuforiaBehaviour object with a Camera in the scene
        /// for camParas.
        /// </summary>
        private IEnumerator TakeScreenshot()
        {
            Debug.Log("Screenshot: Taking screenshto");
            SetTime();
            
            int width = 0, height = 0;


            // Get Screen orientation and infos about the camera viewport
            orientation = Screen.orientation;
            camParas = new CamViewport(FindObjectOfType<Vuforia.VuforiaBehaviour>().GetComponent<Camera>());

            if (vuforiaCamManager != null) //Vuforia
            {
                // The manager's coroutine is started and its latestImageAvailable flag is polled
                // once per frame until the image is ready.
                StartCoroutine(vuforiaCamManager.GetCamTexture2D());
                while (!vuforiaCamManager.latestImageAvailable)
                {
                    yield return null;
                }
                
                screenshot = vuforiaCamManager.latestImage;
                Debug.Log("Screenshot: on " + name + ": " + screenshot);
                screenFixedScreenshot = screenshot;
                width = screenshot.width;
                height = screenshot.height;
            }
            else // Default Screenshot method
            {
                yield return null;
                // The default path hides all UI and renderers and waits for the end of the frame,
                // so ReadPixels captures the camera image without overlays, then turns them back on.
                foreach (Canvas canv in uiCanvases)
                {
                    canv.enabled = false;
                }

                // Only renderers that are enabled at this moment are collected, so those already
                // hidden stay hidden when the others are turned back on.
                Renderer[] hidden = Array.FindAll(FindObjectsOfType<Renderer>(), r => r.enabled);
                foreach (Renderer renderer in hidden)
                {
                    renderer.enabled = false;
                }

                yield return new WaitForEndOfFrame();

                width = Screen.width;
                height = Screen.height;

                // RGB24 without mipmaps; ReadPixels copies the full screen from the current render
                // target, and Apply uploads the result.
                screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
                screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                screenshot.Apply();
                screenFixedScreenshot = screenshot;
                foreach (Canvas canv in uiCanvases) canv.enabled = true;
                foreach (Renderer renderer in hidden) renderer.enabled = true;
            }

            // The ratio uses the size before any rotation; for example, 1280x720 gives 1.78 and is
            // scaled to 900x505 (900 / 1.78 truncated).
            float ratio = (float) width / height;
            if (width > imageWidth)
            {
                Status = PhotoTabManager.Status.RESIZING;
                // Each resize gets its own progress slot, which is polled once per frame until it
                // reports done.
                int progressId = TextureScale.NextResizeIndex;
                TextureScale.Bilinear(screenshot, (int) imageWidth, (int) (imageWidth / ratio), progressId);
                while (!TextureScale.progress[progressId])
                {
                    yield return null;
                }
            }

            if (vuforiaCamManager == null)
            {
                Debug.Log
                    ("No Vuforia!");
            }
            else
            {
                Debug.Log
                    ("Vuforia!");

                // Every listed orientation flips the image horizontally, and screenFixedScreenshot
                // is that result flipped vertically, which is the capture turned by 180 degrees.
                // Portrait cases then turn screenshot 90 degrees counterclockwise, which swaps its
                // width and height. LandscapeLeft turns it clockwise twice, which keeps the size
                // and amounts to a vertical flip of the capture. LandscapeRight keeps only the
                // horizontal flip.
                switch (orientation)
                {
                    case ScreenOrientation.Unknown:
                    case ScreenOrientation.Portrait:
                    case ScreenOrientation.PortraitUpsideDown:
                    case ScreenOrientation.AutoRotation:
                        screenshot = MirrorHor(screenshot);
                        screenFixedScreenshot = MirrorVer(screenshot);
                        screenshot = RotateTexture(screenshot, false);
                        break;
                    case ScreenOrientation.LandscapeLeft:
                        screenshot = MirrorHor(screenshot);
                        screenFixedScreenshot = MirrorVer(screenshot);
                        screenshot = RotateTexture(screenshot, true);
                        screenshot = RotateTexture(screenshot, true);
                        break;
                    case ScreenOrientation.LandscapeRight:
                        screenshot = MirrorHor(screenshot);
                        screenFixedScreenshot = MirrorVer(screenshot);
                        break;
                }
            }

            AspectRatioFitter arf = previewImg.GetComponent<AspectRatioFitter>();
            if (screenshot.width > screenshot.height)
            {
                arf.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            }
            else
            {
                arf.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            }
            arf.aspectRatio = (float) screenshot.width / screenshot.height;
            previewImg.sprite = Sprite.Create(screenshot, new Rect(0, 0, screenshot.width, screenshot.height),
                new Vector2(0.5f, 0.5f), 100);
            // IDLE is the state StartWorker requires before it uploads.
            Status = PhotoTabManager.Status.IDLE;
            Debug.Log(name + "1 Texture:  " + screenFixedScreenshot);

            // This first save happens without a mask; after the mask arrives, GetMaskFromAPI saves
            // again to the same path because dateTimeStr does not change.
            SaveToFile();
        }
        #endregion

        private IEnumerator ProcessScreenshot() // Sending Picture
        {
            // Uploading needs the public key to encrypt the AES key, so this waits as long as it
            // takes; the photo counts as uploading meanwhile, so StartWorkers does not start it
            // again.
            Status = PhotoTabManager.Status.UPLOADING;
            while (!crypt.publicKeyLoaded)
            {
                Debug.Log("Wait for public Key");
                yield return null;
            }

            string uploadUrl = UPLOAD_SERVER_ADDRESS + ":" + UPLOAD_SERVER_PORT + "?aes=aes";
            Debug.Log("WebService UploadAdress: " + uploadUrl);

            // The encrypted key goes into the form field aes_key next to the encrypted image.
            byte[] aesKeyEncrypted = crypt.CreateEncryptedAES();

            byte[] bytes;

            // If encryption throws, the worker is marked as stopped by error and the exception is
            // thrown again, which ends this coroutine while Status stays UPLOADING.
            try
            {
                bytes = crypt.EncryptTexture2D(screenshot);
            }
            catch (Exception e)
            {
                Debug.LogError("Screenshot: Error on " + name + "\nCaught Exception:\n'" + e.Message + "'");
                StoppedByError = true;
                OnChangedStatus.Invoke();
                throw e;
            }

            // The form sends the current frame count, the encrypted image and the encrypted AES
            // key, the last two as binary parts.
            WWWForm form = new WWWForm();
            form.AddField("frameCount", Time.frameCount.ToString());
            form.AddBinaryData("image", bytes, "image.bin", "application/octet-stream");
            form.AddBinaryData("aes_key", aesKeyEncrypted, "aes_key.bin", "application/octet-stream");

            bool errorOnUpload = false;
            using (UnityWebRequest w = UnityWebRequest.Post(uploadUrl, form))
            {
                Status = PhotoTabManager.Status.UPLOADING;
                yield return w.SendWebRequest();
                try
                {
                    if (w.isNetworkError || w.isHttpError)
                    {
                        throw new NetworkException("NetworkException on Uploading Picture. Serveradress: '" +
                                                   uploadUrl + "' Picturesize: " + bytes.Length +
                                                   "b\nUnitymessage:\n'" +
                                                   w.error + "'");
                    }
                    else
                    {
                        // Upload successfully
                        print("Finished Uploading Screenshot");
                        // The response body is treated as the server-side path of the upload. The
                        // mask request runs as its own coroutine, so this coroutine ends
                        // independently of it.
                        string path = w.downloadHandler.text;
                        Debug.Log("Answer: " + path);
                        StartCoroutine(GetMaskFromAPI(path));
                    }
                }
                catch (NetworkException e)
                {
                    Debug.LogError(e.Message);
                    errorOnUpload = true;
                }
            }

            // On failure Status stays UPLOADING, so StartWorker will not upload again until
            // RetryDownload sets IDLE. The reload button appears after two seconds, and the
            // progress square shows -1.
            if (errorOnUpload)
            {
                FindObjectOfType<Downloader>().TestInternetConnection();
                // wait for inet test
                yield return null;
                StartCoroutine(prevManager.HighlightConnectionProblem(1f, 2f));
                
                workerInterrupted = true;
                StartCoroutine(prevManager.EnableReloadButton(true, 2f));
                StoppedByError = true;
                OnChangedStatus.Invoke();
            }
        }


        /// <summary>
        /// Maps each status to a fixed fraction. In READY the value is reset to 0 only while the
        /// square still shows progress, and any status without a case, such as ERROR, leaves the
        /// value unchanged.
        /// </summary>
        private void SetProgressIndicator()
        {
            switch (Status)
            {
                case PhotoTabManager.Status.TAKING_SCREENSHOT:
                    progress = 0.05f;
                    break;
                case PhotoTabManager.Status.IDLE:
                    progress = 0.1f;
                    break;
                case PhotoTabManager.Status.RESIZING:
                    progress = 0.15f;
                    break;
                case PhotoTabManager.Status.UPLOADING:
                    progress = 0.25f;
                    break;
                case PhotoTabManager.Status.PROCESSING:
                    progress = 0.55f;
                    break;
                case PhotoTabManager.Status.DOWNLOADING:
                    progress = 0.8f;
                    break;
                case PhotoTabManager.Status.READY:
                    if (progressSquare.Progress != 0)
                    {
                        progress = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each frame this measures how long the current phase has run. When Status changes to
        /// anything other than ERROR, it appends that duration to the finished phase and saves the
        /// average of that phase's last two samples in PlayerPrefs under the phase name. For
        /// example, UPLOADING with samples [1, 1] that ran for 3 s becomes [1, 1, 3] and saves 2,
        /// so a later launch seeds [2, 2]. It ends after updating the square in READY or when
        /// interrupted.
        /// </summary>
        private IEnumerator SimulateSmoothLoading()
        {
            float startTime = Time.realtimeSinceStartup;
            float startTimeOfPhase = Time.realtimeSinceStartup;
            PhotoTabManager.Status lastPhase = Status;
            float phaseRunningTime = 0;
            while (true)
            {
                overallProcessingTime = Time.realtimeSinceStartup - startTime;
                // A switch to ERROR is not recorded as a phase change, so its time keeps counting
                // toward the phase that was active before it.
                if (Status != lastPhase && Status != PhotoTabManager.Status.ERROR)
                {
                    Debug.Log("SmoothLoading: PhaseChanged from " + lastPhase + " -> " + Status + " Time: " +
                              phaseRunningTime);
                    loadingTimes[lastPhase].Add(phaseRunningTime);
                    PlayerPrefs.SetFloat(lastPhase.ToString(), GetLoadingTime(lastPhase));
                    startTimeOfPhase = Time.realtimeSinceStartup;
                    phaseRunningTime = 0;
                    lastPhase = Status;
                }
                else
                {
                    phaseRunningTime = Time.realtimeSinceStartup - startTimeOfPhase;
                }

                if (!workerInterrupted)
                {
                    progressSquare.Progress = GetOverallProgress();
                }
                else
                {
                    progressSquare.Progress = -1;
                }

                if (Status == PhotoTabManager.Status.READY || workerInterrupted)
                {
                    break;
                }

                yield return null;
            }

            Debug.Log("SmoothLoading: End " + Status);
        }

        /// <summary>
        /// Horizon points are sent as fractions of the screen size; for example, a point at (540,
        /// 960) on a 1080x1920 screen becomes 0.5, 0.5. Status is PROCESSING until the response
        /// starts arriving, then DOWNLOADING.
        /// </summary>
        private IEnumerator GetMaskFromAPI(string path)
        {
            float leftX = Horizon.leftHorizonPoints.x / Screen.width;
            float leftY = Horizon.leftHorizonPoints.y / Screen.height;
            float rightX = Horizon.rightHorizonPoints.x / Screen.width;
            float rightY = Horizon.rightHorizonPoints.y / Screen.height;
            // The path is escaped and the numbers are written with a decimal point, whatever the
            // device's locale.
            string url = SEGMENTATION_SERVER_ADDRESS + ":" + SEGMENTATION_SERVER_PORT + "?path=" + Uri.EscapeDataString(path) + "&leftx=" + leftX.ToString(CultureInfo.InvariantCulture) + "&lefty=" + leftY.ToString(CultureInfo.InvariantCulture) + "&rightx=" + rightX.ToString(CultureInfo.InvariantCulture) + "&righty=" + rightY.ToString(CultureInfo.InvariantCulture);
            Debug.Log(url);
            using (WWW www = new WWW(url))
            {
                Status = PhotoTabManager.Status.PROCESSING;
                float lastDownloadProgressTime = Time.realtimeSinceStartup;
                float lastProgress = 0;
                bool errorOnProcessing = false;
                while (!www.isDone && string.IsNullOrEmpty(www.error))
                {
                    if (lastProgress != www.progress)
                    {
                        lastDownloadProgressTime = Time.realtimeSinceStartup;
                        lastProgress = www.progress;
                    }

                    try
                    {
                        if (Time.realtimeSinceStartup - lastDownloadProgressTime >=
                            DownloadParameter.serverProcessingTimeout)
                        {
                            throw new NetworkTimeoutException("Server Processing on url '" + url + "' timed out.");
                        }
                    }
                    catch (NetworkException e)
                    {
                        errorOnProcessing = true;
                        Debug.LogError("Timedout on server processing. URL: '" + url + "'\nUnitymessage: '" + e.Message +
                                  "'");
                        break;
                    }
                    
                    if (www.progress > 0)
                    {
                        if (Status == PhotoTabManager.Status.PROCESSING)
                        {
                            Debug.Log("SmootLoading: Changed to Downloading");
                            Status = PhotoTabManager.Status.DOWNLOADING;
                        }
                    }

                    yield return null;
                }

                // Errors are sorted by their exact message text; every error, the timeout
                // included, ends in the same failure handling below.
                try
                {
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        if (www.error == "404 Not Found")
                        {
                            throw new URLNotFoundException(www.error + "\nurl: '" + url + "' was not found!");
                        }
                        else if (www.error == "Cannot resolve destination host")
                        {
                            throw new NoNetworkException(
                                "There seems to be no network connection.\nurl:'" + url +
                                "' could not be downloaded.");
                        }
                        else
                        {
                            throw new UnknownNetworkException("Unknown Network error '" + www.error + "' on url '" +
                                                              url + "'");
                        }
                    }
                }
                catch (NetworkException e)
                {
                    Debug.LogError(
                        "NetworkError on Serverprocessing. URL: '" + url + "'\nUnitymessage: '" + e.Message + "'");
                    errorOnProcessing = true;
                }

                if (!errorOnProcessing)
                {
                    ////DECRYPT MASK
                    byte[] data = crypt.DecryptWWW(www);

                    // The first 20 bytes hold the vanishing point, the rest is the mask.
                    Debug.Log("receivedBytes: " + data.Length);
                    byte[] vpXBytes = new byte[10];
                    byte[] vpYBytes = new byte[10];
                    // Data shorter than 20 bytes gives a negative array size and throws.
                    byte[] maskBytes = new byte[data.Length - 20];
                    Buffer.BlockCopy(data, 0, vpXBytes, 0, 10);
                    Buffer.BlockCopy(data, 10, vpYBytes, 0, 10);
                    Buffer.BlockCopy(data, 20, maskBytes, 0, data.Length - 20);
                    
                    // BitConverter reads only the first four bytes of each 10-byte field, in the
                    // machine's byte order. For example, 50000 becomes 0.5, which on a
                    // 1080-pixel-wide screen is 540 pixels.
                    int vpXInt = BitConverter.ToInt32(vpXBytes, 0);
                    float vpXFloat = (float)vpXInt / 100000; //vpx is float from 0 - 1
                    int vpYInt = BitConverter.ToInt32(vpYBytes, 0);
                    float vpYFloat = (float)vpYInt / 100000; //vpy is float from 0 - 1
                    vpXFloat *= Screen.width;
                    vpYFloat *= Screen.height;
                    
                    // LoadImage replaces the 1x1 placeholder with the decoded image and its size.
                    Texture2D tex = new Texture2D(1, 1);
                    tex.LoadImage(maskBytes);
                    Debug.Log("Vanishing Point: [" + vpXFloat + ", " + vpYFloat + "]");
                    floorRotation = Horizon.GetRotationFromVanishingPoint(new Vector2(vpXFloat, vpYFloat));
                    Debug.Log("FloorRotation: " + floorRotation);
                    
                    if (vuforiaCamManager != null)
                    {
                        Debug.Log("Rotating Back");
                    }

                    pictureMask = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                        new Vector2(0.5f, 0.5f), 100);
                    Debug.Log("Mask added to object " + name);

                    // The picture is built from screenFixedScreenshot, not from the rotated
                    // preview texture.
                    picture = Sprite.Create(screenFixedScreenshot,
                        new Rect(0, 0, screenFixedScreenshot.width, screenFixedScreenshot.height), new Vector2(0.5f, 0.5f),
                        100);
                    Status = PhotoTabManager.Status.READY;
                    showBtn.interactable = true;
                    
                    SaveToFile();
                }
                else
                {
                    // Same failure handling as a failed upload; Status stays PROCESSING or
                    // DOWNLOADING until RetryDownload sets IDLE.
                    FindObjectOfType<Downloader>().TestInternetConnection();
                    // wait for inet test
                    yield return null;
                    StartCoroutine(prevManager.HighlightConnectionProblem(1f, 2f));
                    workerInterrupted = true;
                    
                    StartCoroutine(prevManager.EnableReloadButton(true, 2f));
                    StoppedByError = true;
                    OnChangedStatus.Invoke();
                }
            }
        }


        #region Utils

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists. savePath is stored so that
        /// RemoveFile deletes this same file.
        /// </summary>
        private void SaveToFile()
        {
            Directory.CreateDirectory(userImagesDir);
            savePath = Path.Combine(userImagesDir, dateTimeStr + ".bin");
            ScreenshotWorkerSerializer.ToFile(this, savePath);
        }

        /// <summary>
        /// If nothing was ever saved, savePath is null and File.Delete throws; a set path whose
        /// file is missing is not an error.
        /// </summary>
        public void RemoveFile()
        {
            File.Delete(savePath);
        }

        /// <summary>
        /// Only the two top-level gallery images are cleared and hidden; child images enabled by
        /// ViewResult stay enabled.
        /// </summary>
        public void ClearMask()
        {
            galleryForeground.sprite = null;
            galleryForeground.enabled = false;
            galleryBackground.sprite = null;
            galleryBackground.enabled = false;
        }

        /// <summary>
        /// Pixel (i, j) goes to row i, column h-1-j of a texture that is h wide and w tall. With
        /// rows running bottom-up, as GetPixels32 returns them, this is a 90-degree
        /// counterclockwise turn. With clockwise set, the source is read in reverse first (a
        /// 180-degree turn), which gives 90 degrees clockwise. For example, with w=3 and h=2, pixel
        /// (0, 0) lands at index 1. The input texture is only read.
        /// </summary>
        static Texture2D RotateTexture(Texture2D originalTexture, bool clockwise)
        {
            Color32[] original = originalTexture.GetPixels32();
            Color32[] rotated = new Color32[original.Length];
            int w = originalTexture.width;
            int h = originalTexture.height;

            int iRotated, iOriginal;

            for (int j = 0; j < h; ++j)
            {
                for (int i = 0; i < w; ++i)
                {
                    iRotated = (i + 1) * h - j - 1;
                    iOriginal = clockwise ? original.Length - 1 - (j * w + i) : j * w + i;
                    rotated[iRotated] = original[iOriginal];
                }
            }

            Texture2D rotatedTexture = new Texture2D(h, w);
            rotatedTexture.SetPixels32(rotated);
            rotatedTexture.Apply();
            return rotatedTexture;
        }

        /// <summary>
        /// Reverses each row; for example, with w=4, column 0 goes to column 3. It returns a new
        /// texture and only reads the input.
        /// </summary>
        static Texture2D MirrorHor(Texture2D originalTexture)
        {
            Color32[] original = originalTexture.GetPixels32();
            Color32[] mirrored = new Color32[original.Length];
            int w = originalTexture.width;
            int h = originalTexture.height;

            for (int j = 0; j < h; ++j)
            {
                for (int i = 0; i < w; ++i)
                {
                    mirrored[j * w + (w - 1 - i)] = original[j * w + i];
                }
            }

            Texture2D mirroredTexture = new Texture2D(w, h);
            mirroredTexture.SetPixels32(mirrored);
            mirroredTexture.Apply();
            return mirroredTexture;
        }

        /// <summary>
        /// Row j goes to row h-1-j, so the image is flipped top to bottom into a new texture.
        /// </summary>
        static Texture2D MirrorVer(Texture2D originalTexture)
        {
            Color32[] original = originalTexture.GetPixels32();
            Color32[] mirrored = new Color32[original.Length];
            int w = originalTexture.width;
            int h = originalTexture.height;
            int iRow;

            for (int j = 0; j < h; ++j)
            {
                iRow = h - j - 1;
                for (int i = 0; i < w; ++i)
                {
                    mirrored[iRow * w + i] = original[j * w + i];
                }
            }

            Texture2D mirroredTexture = new Texture2D(w, h);
            mirroredTexture.SetPixels32(mirrored);
            mirroredTexture.Apply();
            return mirroredTexture;
        }

        /// <summary>
        /// Runs once per process, because the dictionary is static and only built while it is null.
        /// Each phase is seeded twice with the same stored average, or with a default in seconds,
        /// so the average of its last two samples starts equal to that value.
        /// </summary>
        private void InitLoadingTimes()
        {
            if (loadingTimes == null)
            {
                loadingTimes = new Dictionary<PhotoTabManager.Status, List<float>>();

                foreach (PhotoTabManager.Status phase in Enum.GetValues(typeof(PhotoTabManager.Status)))
                {
                    if (phase != PhotoTabManager.Status.ERROR)
                    {
                        loadingTimes[phase] = new List<float>();
                    }
                }
                
                foreach (PhotoTabManager.Status phase in Enum.GetValues(typeof(PhotoTabManager.Status)))
                {
                    switch (phase)
                    {
                        case PhotoTabManager.Status.TAKING_SCREENSHOT:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            break;
                        case PhotoTabManager.Status.IDLE:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            break;
                        case PhotoTabManager.Status.RESIZING:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            break;
                        case PhotoTabManager.Status.UPLOADING:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 1f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 1f));
                            break;
                        case PhotoTabManager.Status.PROCESSING:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 25f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 25f));
                            break;
                        case PhotoTabManager.Status.DOWNLOADING:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 2f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 2f));
                            break;
                        case PhotoTabManager.Status.READY:
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            loadingTimes[phase].Add(PlayerPrefs.GetFloat(phase.ToString(), 0.1f));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Average of the last two samples; for example, [1, 1, 3] gives 2.
        /// </summary>
        private float GetLoadingTime(PhotoTabManager.Status status)
        {
            int statusCount = loadingTimes[status].Count;
            return (loadingTimes[status][statusCount - 1] + loadingTimes[status][statusCount - 2]) / 2;
        }

        /// <summary>
        /// Expected total duration: the sum of every phase's last-two-sample average. With only the
        /// seeded defaults it is 0.1 * 4 + 1 + 25 + 2 = 28.4 s.
        /// </summary>
        private float GetOverallAvgTime()
        {
            float overallAvgTime = 0;
            foreach (KeyValuePair<PhotoTabManager.Status, List<float>> loadTime in loadingTimes)
            {
                int count = loadTime.Value.Count;
                overallAvgTime += (loadTime.Value[count - 2] + loadTime.Value[count - 1]) / 2;
            }

            return overallAvgTime;
        }

        /// <summary>
        /// Sums the averages of the phases enumerated before the given status, in the dictionary's
        /// enumeration order; a status that is not a key, such as ERROR, sums them all.
        /// </summary>
        private float GetOverallAvgTime(PhotoTabManager.Status status)
        {
            float overallAvgTime = 0;
            foreach (KeyValuePair<PhotoTabManager.Status, List<float>> loadTime in loadingTimes)
            {
                if (loadTime.Key == status)
                {
                    break;
                }
                int count = loadTime.Value.Count;
                overallAvgTime += (loadTime.Value[count - 2] + loadTime.Value[count - 1]) / 2;
            }

            return overallAvgTime;
        }

        /// <summary>
        /// Progress is elapsed time over the expected total, capped at the share of time expected
        /// before the next enum status begins, so the bar waits there until Status moves on. For
        /// example, if 1.3 s of a 28.4 s total come before the next phase, progress stops at about
        /// 0.046. READY always returns 1.
        /// </summary>
        private float GetOverallProgress()
        {
            float overallAvgTime = GetOverallAvgTime();
            float progressAtNextPhase = GetOverallAvgTime(Status + 1) / GetOverallAvgTime();
            if (Status != PhotoTabManager.Status.READY)
            {
                float currentProgress = overallProcessingTime / overallAvgTime;
                if (currentProgress > progressAtNextPhase)
                {
                    return progressAtNextPhase;
                }
                else
                {
                    return currentProgress;
                }
            }
            else
            {
                return 1;
            }
        }

        #endregion
    }
}
