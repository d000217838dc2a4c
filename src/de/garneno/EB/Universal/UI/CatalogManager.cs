/*
 * Runs a product and pattern catalog that fills tabs of material, pattern and joint previews from
 * database queries. Once enabled it loads product and pattern data for a set of product ids and
 * builds the previews from them. It then wires the filter, tab and compass events, and unloads the
 * start scene when setup is done. Filter and selection events start coroutines that re-query the
 * database and refresh the material tabs. Update polls ShaderControl each frame, which gathers the
 * current material, pattern, joint and rotation choices into a UserPatternSelection and applies it
 * through the current PatternShaderManager.
 */
namespace de.garneno.EB.Universal.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using de.garneno.ABL;
    using de.garneno.EB.DB;
    using de.garneno.EB.Universal.PSM;
    using de.garneno.EB.Enums;
    using de.garneno.EB.Mobile.TranformManipulation;
    using de.garneno.EB.DataStructures;
    using de.garneno.EB.Mobile.EARGLE;
    using de.garneno.EB.Mobile.UI;
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Vuforia;
    [RequireComponent(typeof(DBCalls))]
    public class CatalogManager : MonoBehaviour
    {
        /// <summary>
        /// Frame rate applied in Awake through Application.targetFrameRate.
        /// </summary>
        public int targetFPS = 30;

        public EARGLECam eargleController;
        public PhotoTabManager gallery;
        /// <summary>
        /// When set, the initial product ids are downloaded to the device before any catalog data
        /// loads, and a progress circle shows the download.
        /// </summary>
        public bool predownloadProducts;
        /// <summary>
        /// The default list holds one id; a null or empty list makes initialisation load every
        /// product id from the database.
        /// </summary>
        public List<int> initProducts = new List<int> { 100001 };
        public AssetBundleLoader assetLoader;
        public LoadAssetBundlesToDevice assetDownloader;

        public InfoBox infoBox;

        /// <summary>
        /// The shader manager that ShaderControl and LoadUserSelectionForShader write to; setting
        /// it can push that manager's stored selection back onto the UI.
        /// </summary>
        private PatternShaderManager _curShaderManager;
        public PatternShaderManager curShaderManager
        {
            get
            {
                return _curShaderManager;
            }
            set
            {
                Debug.Log("CurrentShaderManager is Set to: " + (value != null ? value.transform.parent : null));
                // Switching to a different manager replays its saved selection onto the tabs. This
                // runs before the field is assigned, so code reached from SelectUserSelectionOnUI
                // still sees the previous manager.
                if (value != _curShaderManager && value != null && value.curSelection != null)
                    SelectUserSelectionOnUI(value.curSelection);
                _curShaderManager = value;

            }
        }
        /// <summary>
        /// Cleared by compass and joint changes; ShaderControl rebuilds the shader only while this
        /// is false and sets it back to true when it starts.
        /// </summary>
        private bool _shaderUpToDate = true;
        [HideInInspector]
        public bool shaderUpToDate
        {
            get
            {
                return _shaderUpToDate;
            }
            set
            {
                Debug.Log("Set ShaderUpToDate: " + value);
                _shaderUpToDate = value;
            }
        }
        public ProgressCircle previewCircle;
        /// <summary>
        /// Set at the end of InitCatalogWithProductIds; OnEnable starts that initialisation only
        /// while this is false.
        /// </summary>
        private bool catalogInitialized = false;
        private bool initRunning;
        private bool productInfosLoaded;
        private bool productPrevsCreated;
        private int productTableCallId;
        private bool patternDatasLoaded;
        private bool patternPrevsCreated;
        private int patternTableCallId;
        private DBCalls tableCall;



        [Header("Filter")]
        public List<DropDownFilter> dropDownFilter;
        private MultiSelectionFilterManager<ColorFilter> colorFilterManager;
        private MultiSelectionFilterManager<TypeButton> typeFilterManager;
        private JointSlider jointSlider;

        /// <summary>
        /// Keyed by product id from column 0 of the productinfo rows; GetProductInfos fills it and
        /// the material tabs build their previews from it.
        /// </summary>
        private Dictionary<int, ProductInfo> productInfos;
        /// <summary>
        /// Keyed by pattern id; LoadUserSelectionForShader reads the selected pattern's shader name
        /// and name from it.
        /// </summary>
        private Dictionary<int, PatternData> patternDatas;
        private Dictionary<int, GameObject> patternPrevs;
        private float selectedRotation;
        /// <summary>
        /// Guard that lets only one ShaderControl pass run at a time, even though Update starts a
        /// new coroutine each frame.
        /// </summary>
        private bool shaderControlRunning;
        /// <summary>
        /// True while LoadUserSelectionForShader runs; ShaderControl does not start a new pass
        /// during it.
        /// </summary>
        private bool loadingUserSelection;
        /// <summary>
        /// Completion signal from LoadUserSelectionForShader to the waiting ShaderControl, which
        /// resets it after use.
        /// </summary>
        private bool userSelectionChanged;
        private UserPatternSelection userSelection;
        /// <summary>
        /// Stored lambda for the first material tab, so UnsubscribeEvents can remove the same
        /// delegate.
        /// </summary>
        private SelectionChangedEvent material1Changed;
        private GameObject jointDataObj;
        private AngleInput compass;
        private RotateTransform light;
        [Header("Sections")]
        public List<MaterialTabManager> materialTabs;
        public PatternTabManager patternTab;
        public JointTabManager jointTab;
        /// <summary>
        /// One JointData per AR system, keyed by the name of the shader manager's parent transform;
        /// "MobileJoints" is created during initialisation.
        /// </summary>
        private Dictionary<string, JointData> jointDataHolder;

        /// <summary>
        /// TileData components from the last loaded selection, each on its own GameObject; they are
        /// destroyed before the next load.
        /// </summary>
        private List<TileData> tileDataHolder;

        /// <summary>
        /// A positive Screen.sleepTimeout is a number of seconds before the screen dims.
        /// </summary>
        private void Awake()
        {
            Application.targetFrameRate = targetFPS;
            Screen.sleepTimeout = 40;
        }

        /// <summary>
        /// Each removal is guarded because initialisation may have stopped before every
        /// subscription was made, and OnDisable can call this before that point.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (colorFilterManager != null)
            {
                colorFilterManager.StateChanged -= ColorFilterManager_StateChanged;
            }
            if (typeFilterManager != null)
            {
                typeFilterManager.StateChanged -= TypeFilterManager_StateChanged;
            }
            if (compass != null)
            {
                compass.StateChanged -= Compass_StateChanged;
            }
            if (jointTab != null)
            {
                jointTab.SelectionChanged -= JointTab_SelectionChanged;
            }
            if (patternTab != null)
            {
                patternTab.SelectionChanged -= PatternTab_SelectionChanged;
            }
            if (material1Changed != null)
            {
                materialTabs[0].SelectionChanged -= material1Changed;
            }

            // Drop-down filters are matched by their concrete type, so one filter of several types
            // gets every matching handler.
            foreach (DropDownFilter filter in dropDownFilter)
            {
                if (filter is CollectionDDFilter)
                    filter.ValueChanged -= CollectionFilter_ValueChanged;
                if (filter is PatternDDFilter)
                    filter.ValueChanged -= PatternFilter_ValueChanged;
                if (filter is TypeDDFilter)
                    filter.ValueChanged -= TypeFilter_ValueChanged;
            }
        }

        /// <summary>
        /// Initialisation coroutine. It resolves the product ids, can pre-download them, and starts
        /// the data and preview loaders. It then hooks up events and waits until previews,
        /// preselection and server data are ready before it marks the catalog initialised.
        /// </summary>
        private IEnumerator<YieldInstruction> InitCatalogWithProductIds(List<int> productIds, bool preDownloadProducts = false)
        {


            // Started first, so the screenshot worker's server data can load while the catalog is
            // built; the final wait depends on it.
            StartCoroutine(ScreenshotWorker.GetWorkerAdressFromServer());
            Debug.Log("InitCatalogWithProductsIds Predownload Products: " + preDownloadProducts);
            // DBCalls is guaranteed by RequireComponent. The coroutine then waits until at least
            // one frame has been counted before it issues database calls.
            tableCall = GetComponent<DBCalls>();





            while (Time.frameCount < 1) yield return null;
            List<int> initIds;
            if (productIds == null || productIds.Count == 0)
            {
                int callId;
                // A returned id of -1 is treated as a call that was not issued, so the request is
                // retried each frame until an id comes back.
                do yield return null;
                while ((callId = tableCall.GetAllProductIds()) == -1);
                while (!tableCall.DbCallCompleted(callId))
                {
                    Debug.Log("wait for product ids");
                    yield return null;
                }
                initIds = new List<int>(tableCall.DbCallResult(callId).ColumnToIntArray(0));
                Debug.Log("loaded ids: " + initIds.Count);
            }
            else
            {
                // Given ids skip the id query, but the later loaders still need a live connection,
                // so the coroutine waits for one here.
                initIds = productIds;
                while (!tableCall.Connected) yield return null;
            }


            if (assetDownloader == null)
                assetDownloader = FindObjectOfType<LoadAssetBundlesToDevice>();

            if (preDownloadProducts)
            {
                Debug.Log("Predownload products");
                previewCircle.heading.text = "Downloading Products...\nDon't use VR until download has finished";
                DownloadProducts(initIds);
                var progressId = assetDownloader.NextProgressId;
                StartCoroutine(assetDownloader.GetProgressOfProductDownload(initIds, progressId));
                // The loop ends only when the reported progress equals exactly 1. Each frame the
                // value feeds the progress circle, and the query slot is removed afterwards.
                while (assetDownloader.progressQuerys[progressId] != 1)
                {
                    Debug.Log("Predownload Products: " + assetDownloader.progressQuerys[progressId]);
                    previewCircle.progress = assetDownloader.progressQuerys[progressId];
                    yield return null;
                }
                previewCircle.progress = 1;
                previewCircle.heading.text = "";
                Debug.Log("Downloaded Products: " + assetDownloader.progressQuerys[progressId]);
                assetDownloader.RemoveProgressQuerry(progressId);
            }
            // Marks that setup is running; the predownload above happens before this is set.
            initRunning = true;


            if (assetLoader == null)
                assetLoader = FindObjectOfType<AssetBundleLoader>();

            if (infoBox == null)
                infoBox = FindObjectOfType<InfoBox>();



            // The dictionaries are created before the loaders start, so the preview builders never
            // see null while they wait.
            productInfos = new Dictionary<int, ProductInfo>();
            patternDatas = new Dictionary<int, PatternData>();
            patternPrevs = new Dictionary<int, GameObject>();

            // Four loaders run at once. The two preview builders poll the flags that
            // GetProductInfos and GetPatternData set, so they cannot build before their data
            // exists.
            StartCoroutine(GetProductInfos(initIds));
            StartCoroutine(CreateAllProductPrevs());
            StartCoroutine(GetPatternData(initIds));

            StartCoroutine(CreateAllPatternPrevs());


            Debug.Log("material tab: "+materialTabs[0]);
            // Only the first material tab drives pattern and joint updates. The lambda ignores the
            // event arguments and re-reads SelectedId from the tab; it is kept for
            // UnsubscribeEvents.
            materialTabs[0].SelectionChanged += material1Changed = (a, b) => { Material1_SelectionChanged(this, new SelectionChangedEventArgs(materialTabs[0].SelectedId));};
         
            // Joint and pattern selection handlers are attached only once the data loaders are
            // already running.
            jointTab.SelectionChanged += JointTab_SelectionChanged;
            patternTab.SelectionChanged += PatternTab_SelectionChanged;

            // Filter managers are built from every ColorFilter and TypeButton component found in
            // the loaded scenes.
            var colorFilters = new List<ColorFilter>(FindObjectsOfType<ColorFilter>());
            var typeFilters = new List<TypeButton>(FindObjectsOfType<TypeButton>());

            colorFilterManager = new MultiSelectionFilterManager<ColorFilter>(colorFilters);
            typeFilterManager = new MultiSelectionFilterManager<TypeButton>(typeFilters);

            jointSlider = FindObjectOfType<JointSlider>();

            colorFilterManager.StateChanged += ColorFilterManager_StateChanged;
            typeFilterManager.StateChanged += TypeFilterManager_StateChanged;

            // The compass is found by its GameObject name; if several match, the last one found
            // wins, and if none match the subscription below throws.
            foreach (AngleInput item in FindObjectsOfType<AngleInput>())
            {
                if (item.name == "LayingDirectionJoystick") // rotation
                    compass = item;
            }

            compass.StateChanged += Compass_StateChanged;

            foreach (DropDownFilter filter in dropDownFilter)
            {
                if (filter is CollectionDDFilter)
                    filter.ValueChanged += CollectionFilter_ValueChanged;
                if (filter is PatternDDFilter)
                    filter.ValueChanged += PatternFilter_ValueChanged;
                if (filter is TypeDDFilter)
                    filter.ValueChanged += TypeFilter_ValueChanged;
            }


            // Holder for the JointData components, parented to this object so it is destroyed with
            // it.
            jointDataObj = new GameObject("JointDataHolder");
            jointDataObj.transform.parent = transform;


            jointDataHolder = new Dictionary<string, JointData>();
            jointDataHolder["MobileJoints"] = jointDataObj.AddComponent<JointData>();
            tileDataHolder = new List<TileData>();

            // Preselection and the Vuforia default selection below both need the previews, so the
            // coroutine waits for both preview sets.
            while (!productPrevsCreated || !patternPrevsCreated)
                yield return null;
            Debug.Log("Find prefiltered Products");
            // An optional PreselectedProductIds object narrows every material tab once each tab
            // reports all its products created. The object is destroyed afterwards so it applies
            // only once.
            var preselectedFilteredIds = FindObjectOfType<PreselectedProductIds>();
            if (preselectedFilteredIds != null)
            {
                foreach (var tab in materialTabs)
                {
                    while (!tab.allProductsCreated) yield return null;
                }

                Debug.Log("Found prefiltered Products");
                foreach (var tab in materialTabs)
                {
                    tab.UpdatePreselectionFilter(preselectedFilteredIds.preselectedProductIds);
                    StartCoroutine(tab.UpdateProductsByFilter());
                }

                Destroy(preselectedFilteredIds.gameObject);
            }

            // With Vuforia in the scene, the first active material is selected repeatedly, once
            // per frame, until the first tab holds an id above zero.
            var vuforia = FindObjectOfType<VuforiaBehaviour>();
            if (vuforia != null)
                while (materialTabs[0].SelectedId <= 0)
                {
                    materialTabs[0].SelectFirstActiveMaterial(false, false);
                    yield return null;
                }


            while (!ScreenshotWorker.SERVER_DATA_UPTODATE) yield return null;
            // Reached only once the screenshot worker reports its server data current, after which
            // OnEnable no longer restarts initialisation.
            catalogInitialized = true;
            initRunning = false;
            // Unloads the scene at build index 0, which this initialisation has outlived.
            SceneManager.UnloadSceneAsync(0);
            Debug.Log("/InitCatalogWithProductIds");
        }



        /// <summary>
        /// Resolves every product id in the database after the connection is up and hands the list
        /// to the asset downloader.
        /// </summary>
        private IEnumerator<YieldInstruction> DownloadAllDBProducts()
        {
            while (!tableCall.Connected) yield return null;
            var callId = tableCall.GetAllProductIds();
            while (!tableCall.DbCallCompleted(callId))
                yield return null;

            var productIdsInDb = tableCall.DbCallResult(callId).ColumnToIntArray(0).ToList();

            DownloadProducts(productIdsInDb);
        }

        /// <summary>
        /// The asset downloader checks the bundles for the given products and prepares any that are
        /// needed.
        /// </summary>
        private void DownloadProducts(List<int> products)
        {
            assetDownloader.CheckAndPrepareAssetBundlesForProducts(products);
        }

      

        /// <summary>
        /// Both coroutines start in the same frame. The pattern-filter coroutine clears each tab's
        /// patternFilterUpToDate before its first yield, so the flag is already false when the
        /// product refreshes begin.
        /// </summary>
        private void PatternFilter_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Debug.Log("PatternFilter Changed: " + e.Value);
            StartCoroutine(UpdateMaterialTabsFromPatternFilter(e.Value));


            foreach (var materialTab in materialTabs)
                if (materialTab.gameObject.activeSelf)
                    StartCoroutine(materialTab.UpdateProductsByFilter());

        }

        private void OnDisable()
        {
            // Once initialised, the subscriptions stay while disabled, as nothing adds them again
            // on enable; OnDestroy releases them.
            if (!catalogInitialized)
                UnsubscribeEvents();
            // Deactivating the object stops its coroutines, ShaderControl and
            // LoadUserSelectionForShader among them: their flags are cleared, and an update they
            // had begun runs again once enabled.
            if (!gameObject.activeInHierarchy)
            {
                if (shaderControlRunning)
                    shaderUpToDate = false;
                shaderControlRunning = loadingUserSelection = userSelectionChanged = false;
            }
        }

        /// <summary>
        /// Releases subscriptions that OnDisable keeps after initialisation.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeEvents();
        }

        /// <summary>
        /// Each enable before initialisation has finished starts a new initialisation run; after it
        /// completes, enabling does nothing here.
        /// </summary>
        private void OnEnable()
        {

            if (!catalogInitialized)
                StartCoroutine(InitCatalogWithProductIds(initProducts, predownloadProducts));
        }


        /// <summary>
        /// A new ShaderControl coroutine each frame; the flags checked at its start make most of
        /// them end at once.
        /// </summary>
        private void Update()
        {
            StartCoroutine(ShaderControl());
        }

        /// <summary>
        /// A joint colour change only marks the shader stale; the next ShaderControl pass rebuilds
        /// it.
        /// </summary>
        private void JointTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            shaderUpToDate = false;
        }

        /// <summary>
        /// The active type categories go to every visible material tab, each of which then
        /// refreshes its products.
        /// </summary>
        private void TypeFilterManager_StateChanged(object sender, StateChangedEventArgs e)
        {
            var activeTypeFilterCategories = typeFilterManager.GetActiveFilters();

            foreach (var materialTab in materialTabs)
                if (materialTab.gameObject.activeSelf)
                {
                    StartCoroutine(materialTab.UpdateTypeFilter(activeTypeFilterCategories));
                    StartCoroutine(materialTab.UpdateProductsByFilter());
                }
        }
        /// <summary>
        /// The rotation is stored, and the shader is marked for rebuild; LoadUserSelectionForShader
        /// reads the rotation from the compass again.
        /// </summary>
        private void Compass_StateChanged(object sender, StateChangedEventArgs e)
        {
            selectedRotation = compass.CurRotation;
            shaderUpToDate = false;
        }



        /// <summary>
        /// Only material tabs whose own GameObject is active get the collection value and a product
        /// refresh; hidden tabs keep their old filter.
        /// </summary>
        private void CollectionFilter_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (var materialTab in materialTabs)
                if (materialTab.gameObject.activeSelf)
                {
                    StartCoroutine(materialTab.UpdateCollectionFilter(e.Value));
                    StartCoroutine(materialTab.UpdateProductsByFilter());
                }
        }

        private void TypeFilter_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (var materialTab in materialTabs)
                if (materialTab.gameObject.activeSelf)
                {
                    StartCoroutine(materialTab.UpdateTypeFilter(e.Value));
                    StartCoroutine(materialTab.UpdateProductsByFilter());
                }

        }

        /// <summary>
        /// Active colour names are parsed into TileBrightness values, which must match the enum
        /// member names.
        /// </summary>
        private void ColorFilterManager_StateChanged(object sender, StateChangedEventArgs e)
        {
            var activeColorValues = colorFilterManager.GetActiveFilters();
            List<TileBrightness> tileBrightness;
            try
            {
                // A null active-filter list, or a null entry in it, raises ArgumentNullException;
                // the whole colour filter then becomes null.
                tileBrightness = activeColorValues.Select(s => (TileBrightness)Enum.Parse(typeof(TileBrightness), s))
                    .ToList();
            }
            catch (ArgumentNullException)
            {
                tileBrightness = null;
            }


            foreach (var materialTab in materialTabs)
                if (materialTab.gameObject.activeSelf)
                {
                    StartCoroutine(materialTab.UpdateColorFilter(tileBrightness));
                    StartCoroutine(materialTab.UpdateProductsByFilter());
                }
        }

        /// <summary>
        /// A pattern choice sets how many material tabs are shown and refreshes their products.
        /// </summary>
        private void PatternTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Debug.Log("Update Triggered by: " + sender);
            StartCoroutine(UpdateMaterialTabsFromPatternSelection(e.SelectedId));
        }

        /// <summary>
        /// For a pattern above zero, the database's material count decides whether the second tab
        /// is shown. Otherwise every tab except the first is hidden; then every active tab
        /// refreshes.
        /// </summary>
        private IEnumerator<YieldInstruction> UpdateMaterialTabsFromPatternSelection(int patternId)
        {
            if (patternId > 0)
            {
                int callId = tableCall.GetMaterialCountOfPattern(patternId);
                while (!tableCall.DbCallCompleted(callId))
                    yield return null;
                var materialCount = tableCall.DbCallResult(callId).GetCell(0, 0);
                // Material count 2 with two tabs shows the second tab and filters it to products
                // matching the pattern as material 2. A count of 1 hides it.
                if (materialTabs.Count > 1)
                {
                    if (materialCount > 1)
                    {
                        Debug.Log("Activate Second Material");
                        materialTabs[1].SetTabActive(true);
                        StartCoroutine(UpdatePatternFilter(patternId, 2));
                    }
                    else
                    {
                        Debug.Log("Deactivate Second Material");
                        materialTabs[1].SetTabActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < materialTabs.Count; i++)
                {
                    if (i != 0)
                        materialTabs[i].SetTabActive(false);
                }
            }
            // The refresh starts only after the material-count query has finished, so the tabs
            // already reflect the new visibility.
            foreach (var materialTab in materialTabs)
                if (materialTab.gameObject.activeSelf)
                    StartCoroutine(materialTab.UpdateProductsByFilter());

        }

        /// <summary>
        /// Turns a pattern-name filter into per-tab pattern filters. All tabs are marked stale at
        /// once, and each tab's flag is set true again by UpdatePatternFilter.
        /// </summary>
        private IEnumerator<YieldInstruction> UpdateMaterialTabsFromPatternFilter(string patternName)
        {
            foreach (MaterialTabManager materialTab in materialTabs)
                materialTab.patternFilterUpToDate = false;
            int patternId;
            // A null name means the pattern filter was cleared; -1 makes UpdatePatternFilter set
            // each tab's product list to null.
            if (patternName == null)
            {
                patternId = -1;
            }
            else
            {
                Debug.Log(patternName + " was selected");
                // The name is resolved to an id through the database; the first cell of the result
                // is taken as the id.
                var callId = tableCall.GetIdFromPatternName(patternName);
                while (!tableCall.DbCallCompleted(callId))
                    yield return null;
                patternId = tableCall.DbCallResult(callId).GetCell(0, 0);
                Debug.Log(patternName + " id: " + patternId);
            }

            if (patternId > 0)
            {
                int callId = tableCall.GetMaterialCountOfPattern(patternId);
                while (!tableCall.DbCallCompleted(callId))
                    yield return null;
                var materialCount = tableCall.DbCallResult(callId).GetCell(0, 0);
                // The first tab is always filtered for a found pattern; the second tab only when
                // the pattern uses more than one material.
                StartCoroutine(UpdatePatternFilter(patternId, 1));

                if (materialCount > 1 && materialTabs.Count > 1)
                {
                    Debug.Log("Activate Second Material");
                    materialTabs[1].SetTabActive(true);
                    StartCoroutine(UpdatePatternFilter(patternId, 2));
                }
                else if (materialTabs.Count > 1)
                {
                    // No UpdatePatternFilter runs for the hidden second tab, so its flag is set
                    // true here, or it would stay stale from the start of this method.
                    materialTabs[1].SetTabActive(false);
                    materialTabs[1].patternFilterUpToDate = true;
                }

            }
            else
            {
                // Each tab i gets material number i + 1, and every tab after the first is hidden.
                for (int i = 0; i < materialTabs.Count; i++)
                {
                    StartCoroutine(UpdatePatternFilter(patternId, i + 1));
                    if (i != 0)
                        materialTabs[i].SetTabActive(false);
                }
            }
        }

        /// <summary>
        /// Material one drives the pattern list and the joint controls. noEvents is passed through
        /// so a UI replay from a stored selection does not raise new events.
        /// </summary>
        private void Material1_SelectionChanged(object sender, SelectionChangedEventArgs e, bool noEvents = false)
        {
            // StartCoroutine fails on an inactive GameObject, so the update is skipped while the
            // catalog is hidden.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(patternTab.ShowPatternsForProduct(e.SelectedId, noEvents));
                StartCoroutine(UpdateJointSelection(e.SelectedId, noEvents));
            }
        }

        /// <summary>
        /// Shows or hides the joint tab and slider for a product. Negative ids hide them, and a
        /// non-negative id asks the database for the product's joint size.
        /// </summary>
        private IEnumerator<YieldInstruction> UpdateJointSelection(int productId, bool noEvents = false)
        {
            if (productId >= 0)
            {
                int callId = tableCall.GetJointSizeByProductId(productId);
                while (!tableCall.DbCallCompleted(callId))
                    yield return null;
                var jointSpecs = new JointSpecs(tableCall.DbCallResult(callId));
                // When JointSpecs says a menu is needed, the slider takes its parameters from it
                // and the joint tab is filled with the product's colour palette, which is loaded
                // by a second query.
                if (jointSpecs.MenuRequired)
                {
                    jointTab.SetTabActive(true);
                    jointSlider.Active = true;
                    jointSlider.UpdateSliderParameter(jointSpecs, noEvents);

                    callId = tableCall.GetColorPaletteByProductId(productId);
                    while (!tableCall.DbCallCompleted(callId))
                        yield return null;
                    var colorPallete = new ColorPallete(tableCall.DbCallResult(callId));
                    jointTab.CreateAllProductPreviews(colorPallete);
                }
                else
                {
                    jointTab.SetTabActive(false);
                    jointSlider.Active = false;
                }
            }
            else
            {
                jointTab.SetTabActive(false);
                jointSlider.Active = false;
            }
        }

        /// <summary>
        /// Loads every productinfo row rather than a given id list. It then waits, as the id-list
        /// variant does, until each info has a preview albedo.
        /// </summary>
        private IEnumerator<YieldInstruction> GetProductInfos()
        {
            while (!tableCall.Connected) yield return null;
            int callId = tableCall.LoadTableContent("productinfo");

            while (!tableCall.DbCallCompleted(callId))
                yield return null;
            TableContainer cont = tableCall.DbCallResult(callId);

            var productInfoHolder = new GameObject("productInfoHolder");
            productInfoHolder.transform.parent = transform;

            // Every row's ProductInfo sits on the same holder GameObject. A repeated id overwrites
            // the dictionary entry, but the earlier component stays on the holder.
            for (int i = 0; i < cont.rowCount; i++)
            {
                productInfos[int.Parse(cont[i][0])] = productInfoHolder.AddComponent<ProductInfo>();
                productInfos[int.Parse(cont[i][0])].SetProductInfo(cont[i][0], cont[i][1], cont[i][2],
                    cont[i][3],
                    cont[i][4], cont[i][5], cont[i][6], cont[i][7], cont[i][8], assetLoader);
            }
            Debug.Log(cont.rowCount + " ProductInfos found in DB");
            Debug.Log("wait for previews loaded");
            // Polled once per frame. The first info with no preview albedo ends the check for that
            // frame; an empty table passes after one frame.
            bool previewsLoaded = false;
            while (!previewsLoaded)
            {
                bool allLoaded = true;
                foreach (var pinfo in productInfos)
                {
                    if (pinfo.Value.previewAlbedo == null)
                    {
                        allLoaded = false;
                        Debug.Log(pinfo.Value.id + " was not yet loaded");
                        break;
                    }
                }
                previewsLoaded = allLoaded;
                yield return null;
            }
            Debug.Log("All Previews loaded");
            Debug.Log("productInfosLoaded Count: " + productInfos.Count);
            productInfosLoaded = true;
        }


        /// <summary>
        /// Loads product infos for the given ids. It waits until their preview assets report full
        /// progress, then builds one ProductInfo per row and waits until each has a preview albedo.
        /// It ends by setting productInfosLoaded for CreateAllProductPrevs.
        /// </summary>
        private IEnumerator<YieldInstruction> GetProductInfos(List<int> productIds)
        {
            while (!tableCall.Connected) yield return null;

            var callId = tableCall.GetProductInfosOf(productIds);
            while (!tableCall.DbCallCompleted(callId))
                yield return null;
            TableContainer cont = tableCall.DbCallResult(callId);
            // Preview assets are checked before progress is tracked, and the coroutine waits until
            // the tracked progress reaches 1 before it uses them.
            assetDownloader.CheckPreviewAssets(productIds);
            var progressId = assetDownloader.NextProgressId;
            StartCoroutine(assetDownloader.GetProgressOfPreviewDownload(productIds, progressId));
            while (assetDownloader.progressQuerys[progressId] < 1) yield return null;

            assetDownloader.RemoveProgressQuerry(progressId);

            var productInfoHolder = new GameObject("productInfoHolder");
            productInfoHolder.transform.parent = transform;
            // Replaces the dictionary created in InitCatalogWithProductIds, so only rows from this
            // query remain.
            productInfos = new Dictionary<int, ProductInfo>();
            // Columns 0 to 8 of each row go to SetProductInfo, and column 0 is also parsed as the
            // integer key.
            for (int i = 0; i < cont.rowCount; i++)
            {
                productInfos[int.Parse(cont[i][0])] = productInfoHolder.AddComponent<ProductInfo>();
                productInfos[int.Parse(cont[i][0])].SetProductInfo(cont[i][0], cont[i][1], cont[i][2],
                    cont[i][3],
                    cont[i][4], cont[i][5], cont[i][6], cont[i][7], cont[i][8], assetLoader);
            }
            Debug.Log(cont.rowCount + " ProductInfos found in DB");


            bool previewsLoaded = false;

            while (!previewsLoaded)
            {
                bool allLoaded = true;
                foreach (var pinfo in productInfos)
                {
                    if (pinfo.Value.previewAlbedo == null)
                    {
                        allLoaded = false;
                        Debug.Log(pinfo.Value.id + " was not yet loaded");
                        break;
                    }
                }
                previewsLoaded = allLoaded;
                yield return null;
            }
            Debug.Log("All Previews loaded");

            productInfosLoaded = true;
        }

        /// <summary>
        /// Waits for the product data, then clears and rebuilds the previews in every material tab
        /// from the same dictionary.
        /// </summary>
        private IEnumerator<YieldInstruction> CreateAllProductPrevs()
        {
            while (!productInfosLoaded)
                yield return null;
            foreach (var materialTab in materialTabs)
            {
                materialTab.DeleteAllPreviews();
                materialTab.CreateAllProductPreviews(productInfos);
            }
            productPrevsCreated = true;
        }

        /// <summary>
        /// Loads the patterns used by the given products. It waits on preview download progress for
        /// those product ids, then builds one PatternData per row from columns 0 to 4. It sets
        /// patternDatasLoaded once each pattern has a preview albedo.
        /// </summary>
        private IEnumerator<YieldInstruction> GetPatternData(List<int> productIds)
        {
            while (!tableCall.Connected) yield return null;
            int callId = tableCall.GetAllPatternForProductIds(productIds);

            while (!tableCall.DbCallCompleted(callId))
                yield return null;
            TableContainer cont = tableCall.DbCallResult(callId);
            // A second progress query for the same products, so the pattern loader does not rely
            // on the product loader's query.
            var progressId = assetDownloader.NextProgressId;
            StartCoroutine(assetDownloader.GetProgressOfPreviewDownload(productIds, progressId));
            while (assetDownloader.progressQuerys[progressId] < 1) yield return null;
            assetDownloader.RemoveProgressQuerry(progressId);
            var patternDataHolder = new GameObject("PatternDataHolder");
            patternDataHolder.transform.parent = transform;
            patternDatas = new Dictionary<int, PatternData>();
            for (int i = 0; i < cont.rowCount; i++)
            {
                patternDatas[int.Parse(cont[i][0])] = patternDataHolder.AddComponent<PatternData>();
                patternDatas[int.Parse(cont[i][0])].SetPatternData(cont[i][0], cont[i][1], cont[i][2],
                    cont[i][3],
                    cont[i][4], assetLoader);
            }

            bool previewsLoaded = false;

            while (!previewsLoaded)
            {
                bool allLoaded = true;
                foreach (var pdata in patternDatas)
                {
                    if (pdata.Value.previewAlbedo == null)
                    {
                        allLoaded = false;
                        break;
                    }
                }
                previewsLoaded = allLoaded;
                yield return null;
            }
            patternDatasLoaded = true;
        }

        /// <summary>
        /// Waits for the pattern data, then rebuilds the pattern tab's previews and reports
        /// completion to the init coroutine.
        /// </summary>
        private IEnumerator<YieldInstruction> CreateAllPatternPrevs()
        {
            while (!patternDatasLoaded)
                yield return null;
            patternTab.DeleteAllPreviews();
            patternTab.CreateAllProductPreviews(patternDatas);
            patternPrevsCreated = true;
        }

        /// <summary>
        /// Asks for the patterns that fit a product as a given material, then shows only those
        /// previews.
        /// </summary>
        private IEnumerator<YieldInstruction> FilterPatternByProductSelection(int productId, int materialId)
        {
            int callId = tableCall.GetMatchingPatterns(productId, materialId);
            while (!tableCall.DbCallCompleted(callId))
                yield return null;
            ShowPattern(tableCall.DbCallResult(callId).ColumnToIntArray(0));
        }

        /// <summary>
        /// Null ids show every pattern preview. Otherwise all are hidden first and only the listed
        /// ids are shown, so each id must be a key of patternPrevs.
        /// </summary>
        private void ShowPattern(int[] ids)
        {
            if (ids != null)
            {
                foreach (var item in patternPrevs) item.Value.SetActive(false);
                foreach (var id in ids) patternPrevs[id].SetActive(true);
            }
            else
            {
                foreach (var item in patternPrevs) item.Value.SetActive(true);
            }
        }

        /// <summary>
        /// One pass of the shader update. It runs only when no other pass or selection load is
        /// active and a shader manager is set. If the pattern's materials are all chosen, it loads
        /// the full selection and applies it; if not, it leaves the shader stale for the next
        /// frame.
        /// </summary>
        private IEnumerator<YieldInstruction> ShaderControl()
        {

            // Started every frame from Update, so this guard is what keeps the passes from
            // overlapping.
            if (!shaderControlRunning && !loadingUserSelection && curShaderManager != null)
            {
                shaderControlRunning = true;

                if (!shaderUpToDate && patternTab.SelectedId >= 0)
                {
                    // Marked at the start, so a change made while this update loads runs again.
                    shaderUpToDate = true;
                    Debug.Log("Pattern was selected: " + patternTab.SelectedId);
                    // The number of materials the pattern uses decides how many material tabs must
                    // hold a selection.
                    var callId = tableCall.GetMaterialCountOfPattern(patternTab.SelectedId);

                    while (!tableCall.DbCallCompleted(callId))
                        yield return null;

                    // With a count of 2, tabs 0 and 1 must both have an id of 0 or above; an
                    // unselected tab stops the check and the pass retries next frame.
                    var materialCount = int.Parse(tableCall.DbCallResult(callId)[0][0]);

                    var materialsSelected = true;
                    Debug.Log("material Count: " + materialCount);
                    for (int i = 0; i < materialCount; i++)
                    {
                        if (materialTabs[i].SelectedId < 0)
                        {
                            Debug.Log(i + " not selected");
                            materialsSelected = false;
                            break;
                        }
                    }

                    if (materialsSelected)
                    {
                        Debug.Log("Materials selected");
                        // The load runs as its own coroutine, and this pass waits on
                        // userSelectionChanged, which the load sets on success and on failure.
                        StartCoroutine(LoadUserSelectionForShader(materialCount));
                        while (!userSelectionChanged)
                            yield return null;

                        // Checked again because the shader manager can change while the selection
                        // is loading; a selection that failed to load is null.
                        if (curShaderManager != null && userSelection != null)
                        {
                            Debug.Log("Update Shader on '" + curShaderManager + "' to:\n" + userSelection);
                            StartCoroutine(curShaderManager.SetShader(userSelection));


                            infoBox.StartInfoBoxUpdate(userSelection.tileData[0].id, userSelection.patternName.ToString());
                            StartCoroutine(UpdateStaticMobileFloor());
                        }
                        // Consumed here so the next load can signal again.
                        userSelectionChanged = false;
                    }
                    else
                        shaderUpToDate = false;

                }
                // Cleared on every path, including when the shader was already up to date, so the
                // next frame can start a new pass.
                shaderControlRunning = false;
            }
        }

        /// <summary>
        /// Waits for the current manager to report its floor loaded, then has the EARGLE camera
        /// copy the render texture to the static floor.
        /// </summary>
        private IEnumerator<YieldInstruction> UpdateStaticMobileFloor()
        {
            while (!curShaderManager.floorReadyLoaded)
                yield return null;
			StartCoroutine(eargleController.CopyRenderTextureToStaticFloor(true));

        }
        /// <summary>
        /// Builds a UserPatternSelection for the current choices. It loads the joint row for the
        /// first material, one TileData per material, and the selected pattern's data. It always
        /// finishes by setting userSelectionChanged and clearing loadingUserSelection, so
        /// ShaderControl stops waiting.
        /// </summary>
        private IEnumerator<YieldInstruction> LoadUserSelectionForShader(int materialCount)
        {
            Debug.Log("LoadUserSelectionForShader1");
            loadingUserSelection = true;

            // The JointData used is chosen by the name of the shader manager's parent transform
            // and is created on the shared holder the first time that name appears.
            string arSystemName = curShaderManager.transform.parent.name;
            if (!jointDataHolder.ContainsKey(arSystemName))
                jointDataHolder[arSystemName] = jointDataObj.AddComponent<JointData>();

            // The joint row is looked up by the first material tab's product only.
            int callId = tableCall.GetJointByProductId(materialTabs[0].SelectedId);
            while (!tableCall.DbCallCompleted(callId))
                yield return null;
            var table = tableCall.DbCallResult(callId);

            Debug.Log("LoadUserSelectionForShader2");
            // White is used when the joint tab is hidden. When it is shown without a choice, its
            // first active colour is selected so a colour can be read.
            Color jointColor = Color.white;
            if (jointTab.Active)
            {
                if (jointTab.SelectedId < 0)
                    jointTab.SelectFirstActiveMaterial(false, false);
                jointColor = jointTab.GetSelectedColor();


            }
            Debug.Log("LoadUserSelectionForShader3 '" + jointSlider + "'");
            // Columns 1 and 2 are passed as text, and columns 3 to 6 are parsed as floats. A parse
            // or index failure, as for a product without a joint row, is logged and ends the load
            // without a selection.
            try
            {
                // The only difference between the two calls is the width: the slider's width while
                // it is active, otherwise 0.
                if (jointSlider.Active)
                    jointDataHolder[arSystemName].SetJointData(
                        table[0][1], //json
                        table[0][2], //joint  
                        jointSlider.jointSpecs,
                        jointSlider.JointWidth,
                        jointTab.SelectedId,
                        jointColor,
                        float.Parse(table[0][3]),
                        float.Parse(table[0][4]),
                        float.Parse(table[0][5]),
                        float.Parse(table[0][6]), assetLoader);
                else
                    jointDataHolder[arSystemName].SetJointData(
                        table[0][1],
                        table[0][2],
                        jointSlider.jointSpecs,
                        0,
                        jointTab.SelectedId,
                        jointColor,
                        float.Parse(table[0][3]),
                        float.Parse(table[0][4]),
                        float.Parse(table[0][5]),
                        float.Parse(table[0][6]), assetLoader);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                userSelection = null;
                userSelectionChanged = true;
                loadingUserSelection = false;
                yield break;
            }



            Debug.Log("LoadUserSelectionForShader4");
            // Each TileData lives on its own GameObject, so destroying the object removes the
            // component as well.
            foreach (var item in tileDataHolder)
                Destroy(item.gameObject);

            tileDataHolder = new List<TileData>();
            var productInfoList = new List<ProductInfo>();

            Debug.Log("LoadUserSelectionForShader5");
            // Material i's shader parameters come from tab i's selected product. The matching
            // ProductInfo is collected in the same order, so both lists line up by index.
            for (int i = 0; i < materialCount; i++)
            {
                var tileDataGO = new GameObject("TileDataHolder_" + i);
                tileDataGO.transform.parent = transform;
                TileData td = tileDataGO.AddComponent<TileData>();
                int parameterCallId = tableCall.GetAllShaderparameter(materialTabs[i].SelectedId);
                while (!tableCall.DbCallCompleted(parameterCallId))
                    yield return null;

                td.SetTileData(tableCall.DbCallResult(parameterCallId));
                tileDataHolder.Add(td);
                productInfoList.Add(productInfos[materialTabs[i].SelectedId]);
            }

            Debug.Log("LoadUserSelectionForShader6");
            // SetJointData may finish loading later; the selection is built only once the joint
            // data reports loaded.
            while (!jointDataHolder[arSystemName].loaded)
                yield return null;
            Debug.Log("LoadUserSelectionForShader7");

            // The rotation is read from the compass here, not from selectedRotation.
            userSelection = new UserPatternSelection(
                patternDatas[patternTab.SelectedId].shaderName,
                patternDatas[patternTab.SelectedId].name,
                patternTab.SelectedId,
                compass.CurRotation,
                tileDataHolder,
                productInfoList,
                jointDataHolder[arSystemName]);

            // The success flags are set last, after userSelection holds the complete new object.
            userSelectionChanged = true;
            loadingUserSelection = false;
            Debug.Log("LoadingUserSelectionDone");
        }

        /// <summary>
        /// Replays a stored selection onto the tabs, compass, joint controls and info box without
        /// starting a shader rebuild. A null selection clears all of them instead.
        /// </summary>
        private void SelectUserSelectionOnUI(UserPatternSelection selection)
        {
            Debug.Log("SelectUserSelectionOnUI: " + selection);
            if (selection != null)
            {
                Debug.Log("SelectUserSelectionOnUI: " + selection.tileData.Count);
                // The pattern choice is cleared first, and the stored pattern is selected only
                // after the material tabs are set.
                patternTab.SelectById(-1);
                if (selection.tileData.Count > 0)
                {

                    materialTabs[0].SelectById(selection.tileData[0].id);
                    // Called directly with noEvents true, so the pattern list and joint controls
                    // follow the stored first material without firing their own events.
                    Material1_SelectionChanged(this, new SelectionChangedEventArgs(selection.tileData[0].id), true);
                }
                if (selection.tileData.Count > 1)
                {
                    materialTabs[1].SetTabActive(true);
                    materialTabs[1].SelectById(selection.tileData[1].id);
                }
                // One stored tile means a single-material pattern, so the second tab is hidden and
                // the first tab's button and view are enabled.
                if (materialTabs.Count > 1)
                    if (selection.tileData.Count < 2)
                    {
                        materialTabs[1].SetTabActive(false);
                        materialTabs[0].tabButton.EnableTabAndView(true);
                    }
                patternTab.SelectById(selection.patternId);

                compass.HardSetNeedle(selection.rotation);

                if (selection.jointData.jointspecs != null)
                {
                    // The slider is told to ignore its next value change, so restoring the stored
                    // width does not count as a user edit.
                    jointSlider.noUpdateOnNextValueChanged = true;
                    jointSlider.UpdateSliderParameter(selection.jointData.jointspecs, selection.jointData.width);
                    jointTab.SelectById(selection.jointData.colorId);
                }


                infoBox.StartInfoBoxUpdate(selection.tileData[0].id, selection.patternName);

            }
            else
            {
                // The null branch clears both material tabs and the pattern tab, hides the joint
                // controls through UpdateJointSelection(-1), resets the compass to 0 and empties
                // the info box.
                patternTab.SelectById(-1);
                materialTabs[0].SelectById(-1);
                materialTabs[1].SelectById(-1);
                Material1_SelectionChanged(this, new SelectionChangedEventArgs(-1));

                materialTabs[1].SetTabActive(false);
                materialTabs[0].tabButton.EnableTabAndView(true);
                jointTab.SelectById(-1);
                StartCoroutine(UpdateJointSelection(-1));
                compass.HardSetNeedle(0);
                infoBox.Clear();

            }
        }




        /// <summary>
        /// Sets the product filter of one material tab from a pattern. materialId counts from 1, so
        /// material 2 is materialTabs[1], and -1 removes the filter.
        /// </summary>
        public IEnumerator UpdatePatternFilter(int selectedPatternId, int materialId)
        {

            // The tab is marked stale for the length of the query, and the flag is set true again
            // at the end on both paths.
            materialTabs[materialId - 1].patternFilterUpToDate = false;
            if (selectedPatternId != -1)
            {
                var callId = tableCall.GetMatchingProductsByPattern(selectedPatternId, materialId);
                while (!tableCall.DbCallCompleted(callId))
                    yield return null;
                // The first result column gives the product ids that can serve as this material in
                // the pattern.
                materialTabs[materialId - 1].PatternFilteredProductIds = tableCall.DbCallResult(callId).ColumnToIntArray(0);

                Debug.Log("loaded to filter");
                // The id list is joined only for the log line.
                string desc = string.Empty;
                foreach (var item in materialTabs[materialId - 1].PatternFilteredProductIds)
                    desc += item + ", ";
                Debug.Log("MaterialID: " + materialId + " List: " + desc);
            }
            else
            {
                materialTabs[materialId - 1].PatternFilteredProductIds = null;
            }
            materialTabs[materialId - 1].patternFilterUpToDate = true;


        }

        /// <summary>
        /// Resets the colour and type filter managers and every drop-down filter.
        /// </summary>
        public void ResetFilter()
        {
            colorFilterManager.ResetSelection();
            typeFilterManager.ResetSelection();
            foreach (var filter in dropDownFilter)
                filter.ResetSelection();
        }

        /// <summary>
        /// Clears the selection of each material tab and of the pattern tab; the joint tab is left
        /// as it is.
        /// </summary>
        public void ResetTabSelections()
        {
            foreach (var tab in materialTabs)
                tab.ResetSelection();
            patternTab.ResetSelection();
        }
    }

}
