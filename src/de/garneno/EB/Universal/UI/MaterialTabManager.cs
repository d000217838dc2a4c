/*
 * Manages material preview tiles: it builds one tile per product, narrows the visible tiles with
 * several id filters, and selects a tile once its product has loaded. Each Update* coroutine
 * clears its up-to-date flag, awaits a database call through tableCall, stores the ids and sets
 * the flag again. UpdateProductsByFilter waits for all flags before merging and showing. Selecting
 * sets SelectedId at once and starts downloading. SelectOnReadyLoaded marks the tile selected when
 * loading ends, unless the connection drops or another tile was chosen meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.DataStructures;
using de.garneno.EB.Enums;
using de.garneno.EB.DB;
using System;
using System.Linq;
using de.garneno.Network;

namespace de.garneno.EB.Universal.UI
{
    public class MaterialTabManager : TabManager
    {
        /// <summary>
        /// Each array holds the product ids one filter allows; null means that filter is off and
        /// MergeAllFilters skips it.
        /// </summary>
        private int[] typeFilteredProductIds;
        private int[] colorFilteredProductsIds;
        private int[] designFilteredProductIds;
        private int[] collectionFilteredProductIds;
        private int[] preselectionFilteredProductIds;
        private int[] patternFilteredProductIds;

        /// <summary>
        /// True once the current selection has finished loading and been selected; reset on every
        /// new selection.
        /// </summary>
        private bool _selectedPrevReadyLoaded = false;

        /// <summary>
        /// Each flag is false only while its Update* coroutine waits for the database;
        /// UpdateProductsByFilter waits until all six are true.
        /// </summary>
        public bool typeFilterUpToDate = true;
        public bool colorFilterUpToDate = true;
        public bool designFilterUpToDate = true;
        public bool collectionFilterUpToDate = true;
        public bool preselectionFilterUpToDate = true;
        public bool patternFilterUpToDate = true;

        /// <summary>
        /// Set once CreateAllProductPreviews has built every tile.
        /// </summary>
        public bool allProductsCreated = false;

        private Downloader downloader;

        public int[] TypeFilteredProductIds { get => typeFilteredProductIds; set => typeFilteredProductIds = value; }
        public int[] ColorFilteredProductsIds { get => colorFilteredProductsIds; set => colorFilteredProductsIds = value; }
        public int[] DesignFilteredProductIds { get => designFilteredProductIds; set => designFilteredProductIds = value; }
        public int[] CollectionFilteredProductIds { get => collectionFilteredProductIds; set => collectionFilteredProductIds = value; }
        public int[] PreselectionFilteredProductIds { get => preselectionFilteredProductIds; set => preselectionFilteredProductIds = value; }
        public int[] PatternFilteredProductIds { get => patternFilteredProductIds; set => patternFilteredProductIds = value; }
        /// <summary>
        /// True when nothing is selected (id -1 or below) or the selected tile has loaded, so a
        /// wait on it ends when there is no selection.
        /// </summary>
        public bool ReadyLoaded { 
            get
            {
                if(selectedId <= -1 || _selectedPrevReadyLoaded)
                {
                    return true;
                }
                return false;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            downloader = FindObjectOfType<Downloader>();
        }

        /// <summary>
        /// Builds one tile per product, using its albedo preview as the sprite, then marks the set
        /// complete.
        /// </summary>
        public virtual void CreateAllProductPreviews(Dictionary<int, ProductInfo> productInfos)
        {
            foreach (KeyValuePair<int, ProductInfo> kv in productInfos)
            {
                CreateProductPreview(kv.Key, kv.Value.previewAlbedo);
            }
            allProductsCreated = true;
        }

        protected override void CreateProductPreview(int id, Sprite albedoPrev)
        {
            Debug.Log("Create product prev: " + id);
            // Parenting with false keeps no world position, so the tile takes the layout of
            // tilePreviewParent.
            previewTiles[id] = Instantiate(tilePreviewPrefab) as GameObject;
            previewTiles[id].transform.SetParent(tilePreviewParent, false);

            Image prevImage = previewTiles[id].transform.Find("ProductMask/Image").GetComponent<Image>();
            prevImage.sprite = albedoPrev;

            PrevManager mgr = previewTiles[id].GetComponent<PrevManager>();
            mgr.id = id;

            // The button is looked up under the image, so the prefab must contain the path
            // ProductMask/Image/Button.
            Button prevButton = prevImage.transform.Find("Button").GetComponent<Button>();

            // The lambda captures id and reads previewTiles at click time, so it selects whatever
            // tile is stored under that id then.
            prevButton.onClick.AddListener(() => SelectPreviewTile(previewTiles[id]));
        }

        public IEnumerator SelectOnReadyLoaded(PrevManager manager, bool noEvents = false)
        {
            // If the tile has not loaded and the connection is already lost, the tile shows its
            // connection problem highlight, and the loop below exits on its first pass.
            if(manager.ReadyLoaded == false && Downloader.ConnectionLost)
            {
                StartCoroutine(manager.HighlightConnectionProblem());
            }

            bool connectionLostWhileLoading = false;
            // Polls once per frame until the tile reports its product loaded, and stops as soon as
            // the connection is lost.
            while(manager.ReadyLoaded == false)
            {
                Debug.Log("Wait for mat: " + manager.id);
                if(Downloader.ConnectionLost)
                {
                    Debug.Log("Downloader lost Connection");
                    connectionLostWhileLoading = true;
                    break;
                }
                yield return null;
            }
            // A tile chosen since then keeps the selection, and a tile selected already stays so.
            if(connectionLostWhileLoading == false && manager.id == SelectedId && !manager.Selected)
            {
                // Both steps run only on this path. After a lost connection the tile stays
                // unselected and ReadyLoaded stays false until another selection.
                _selectedPrevReadyLoaded = true;
                Debug.Log("Select Tile: " + manager.id + " noEvents: " + noEvents);
                // The base method is called directly because this class's override returns early
                // when manager.id equals SelectedId, which is true here.
                base.SelectPreviewTile(previewTiles[manager.id], noEvents);
            }
        }

        public bool SelectedProductReadyLoaded()
        {
            // Ids of 0 or below count as no selection here and give false.
            if(selectedId > 0)
            {
                PrevManager mgr = previewTiles[selectedId].GetComponent<PrevManager>();
                return mgr.ReadyLoaded;
            }
            else
            {
                return false;
            }
        }

        public IEnumerator UpdateColorFilter(List<TileBrightness> colors)
        {
            // The flag is cleared before the first yield, so a merge started meanwhile waits for
            // this result.
            colorFilterUpToDate = false;
            if (colors != null)
            {
                List<int[]> productIdsList = new List<int[]>();
                foreach (TileBrightness color in colors)
                {
                    // One database call per brightness, run one after another; each is awaited
                    // before the next starts.
                    int callId = tableCall.GetProductsOfBrightness(color.ToString());
                    while (!tableCall.DbCallCompleted(callId))
                    {
                        yield return null;
                    }

                    productIdsList.Add(tableCall.DbCallResult(callId).ColumnToIntArray(0));
                }
                // The id lists of all brightnesses are joined with duplicates kept; for example
                // {1,2} and {2,5} give {1,2,2,5}.
                List<int> result = new List<int>();
                foreach (int[] a in productIdsList)
                {
                    result.AddRange(a);
                }
                ColorFilteredProductsIds = result.ToArray();
            }
            else
            {
                // Null turns the colour filter off rather than filtering to nothing.
                ColorFilteredProductsIds = null;
            }
            colorFilterUpToDate = true;
        }

        /// <summary>
        /// Same await-and-store steps as the colour filter, for a single type; null turns the
        /// filter off.
        /// </summary>
        public IEnumerator UpdateTypeFilter(string type)
        {
            typeFilterUpToDate = false;
            if (type != null)
            {
                int callId = tableCall.GetProductsOfType(type);
                while (!tableCall.DbCallCompleted(callId))
                {
                    yield return null;
                }

                typeFilteredProductIds = tableCall.DbCallResult(callId).ColumnToIntArray(0);
            }
            else
            {
                typeFilteredProductIds = null;
            }
            typeFilterUpToDate = true;
        }

        /// <summary>
        /// Overload sending several types in one database call; null turns the filter off, an empty
        /// list is passed on.
        /// </summary>
        public IEnumerator UpdateTypeFilter(List<string> types)
        {
            typeFilterUpToDate = false;
            if (types != null)
            {
                int callId = tableCall.GetProductsOfTypes(types);
                while (!tableCall.DbCallCompleted(callId))
                {
                    yield return null;
                }

                typeFilteredProductIds = tableCall.DbCallResult(callId).ColumnToIntArray(0);
            }
            else
            {
                typeFilteredProductIds = null;
            }
            typeFilterUpToDate = true;
        }

        public IEnumerator UpdateCollectionFilter(string collection)
        {
            collectionFilterUpToDate = false;
            if (collection != null)
            {
                int callId = tableCall.GetProductsOfCollection(collection);
                while (!tableCall.DbCallCompleted(callId))
                {
                    yield return null;
                }

                collectionFilteredProductIds = tableCall.DbCallResult(callId).ColumnToIntArray(0);
            }
            else
            {
                collectionFilteredProductIds = null;
            }
            collectionFilterUpToDate = true;
        }

        /// <summary>
        /// Runs synchronously, so the flag is false only within this call; the array reference is
        /// stored as given.
        /// </summary>
        public void UpdatePreselectionFilter(int[] preselectedIds)
        {
            preselectionFilterUpToDate = false;
            if (preselectedIds != null)
            {
                preselectionFilteredProductIds = preselectedIds;
            }
            else
            {
                preselectionFilteredProductIds = null;
            }
            preselectionFilterUpToDate = true;
        }

        /// <summary>
        /// Waits for every pending filter, then shows the merged ids; with all filters off
        /// MergeAllFilters gives null, which is passed on as is.
        /// </summary>
        public IEnumerator UpdateProductsByFilter()
        {
            while (!AllFilterUpToDate())
            {
                yield return null;
            }
            int[] productIds = MergeAllFilters();
            ShowPreviewTiles(productIds);
        }

        public override void ShowPreviewTiles(int[] ids, bool noEvents = false)
        {
            base.ShowPreviewTiles(ids, noEvents);
            // After the base shows the given tiles, AutomaticSelectMaterial runs against the new
            // set.
            AutomaticSelectMaterial(noEvents);
        }

        protected override void SelectPreviewTile(GameObject product, bool noEvents = false, bool automaticSelect = false)
        {
            PrevManager manager = product.GetComponent<PrevManager>();
            // Choosing the tile whose id is already SelectedId does nothing.
            if (manager.id != SelectedId)
            {
                // Reset first so ReadyLoaded reports false until SelectOnReadyLoaded finishes for
                // the new tile.
                _selectedPrevReadyLoaded = false;

                bool wasLocked = manager.Locked;
                // SelectedId is cleared before the loop. If the tile was already marked selected,
                // every tile including it is deselected and SelectedId stays -1, which toggles the
                // choice off.
                SelectedId = -1;
                bool wasSelected = manager.Selected;
                foreach (KeyValuePair<int, GameObject> kv in previewTiles)
                {
                    PrevManager mgr = kv.Value.GetComponent<PrevManager>();
                    if (wasSelected || manager != mgr)
                    {
                        mgr.Select(false, true);
                    }
                }
                if (!wasSelected)
                {
                    // Only a choice that is not automatic opens the owning tab through
                    // SetAsLastSibiling.
                    if(!automaticSelect)
                        tabButton.SetAsLastSibiling();

                    int productId = product.GetComponent<PrevManager>().id;
                    // SelectedId is set at once, even though the tile is only marked selected when
                    // loading is done; SelectOnReadyLoaded selects the tile only while it is set.
                    SelectedId = previewTiles.FirstOrDefault(x => x.Value == product).Key;
                    // Asset bundle preparation, the tile's progress display and the
                    // wait-then-select run as separate coroutines. The last always gets noEvents
                    // true, whatever this call received.
                    LoadAssetBundlesToDevice loadObj = FindObjectOfType<LoadAssetBundlesToDevice>();
                    StartCoroutine(loadObj.CheckAndPrepareAssetBundlesForProduct(productId));
                    StartCoroutine(manager.ProgressUpdate(loadObj));
                    StartCoroutine(SelectOnReadyLoaded(manager, true));
                }

                // The shader update is skipped for a locked tile and when events are suppressed.
                if(!wasLocked && !noEvents)
                {
                    StartCoroutine(TriggerShaderUpdateOnMatsReadyLoaded());
                }

                if(!noEvents)
                {
                    // Raised with the new id, or -1 when the tile was deselected.
                    OnSelectionChanged(new SelectionChangedEventArgs(SelectedId));
                }
            }
        }

        /// <summary>
        /// All six flags must be true, so one running Update* coroutine holds back
        /// UpdateProductsByFilter.
        /// </summary>
        protected bool AllFilterUpToDate()
        {
            return typeFilterUpToDate && colorFilterUpToDate && designFilterUpToDate && collectionFilterUpToDate && patternFilterUpToDate && preselectionFilterUpToDate;
        }

        protected int[] MergeAllFilters()
        {
            List<int[]> activeFilters = new List<int[]>();
            if (typeFilteredProductIds != null)
            {
                activeFilters.Add(typeFilteredProductIds);
            }
            if (ColorFilteredProductsIds != null)
            {
                activeFilters.Add(ColorFilteredProductsIds);
            }
            if (DesignFilteredProductIds != null)
            {
                activeFilters.Add(DesignFilteredProductIds);
            }
            if (CollectionFilteredProductIds != null)
            {
                activeFilters.Add(CollectionFilteredProductIds);
            }
            if (PatternFilteredProductIds != null)
            {
                Debug.Log("patternfilterids: " + PatternFilteredProductIds.Length);
                activeFilters.Add(PatternFilteredProductIds);
            }
            if (PreselectionFilteredProductIds != null)
            {
                activeFilters.Add(PreselectionFilteredProductIds);
            }
            // Only non-null filters go to DBCalls.GetOverlap together; with no active filter null
            // is returned.
            if (activeFilters.Count > 0)
            {
                Debug.Log("active filter: " + activeFilters.Count);
                return DBCalls.GetOverlap(activeFilters);
            }
            return null;
        }
    }
}
