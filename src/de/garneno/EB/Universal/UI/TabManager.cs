using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.DB;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Base of the catalog tabs: one preview tile per id under tilePreviewParent, at most one of them
    /// selected. SelectedId -1 means nothing is selected. Tiles are shown with ShowPreviewTiles and
    /// locked with LockProducts; after either, subclasses call AutomaticSelectMaterial so the
    /// selection fits the tiles that are left.
    /// </summary>
    public abstract class TabManager : MonoBehaviour
    {
        [Tooltip("Tile prefab with a PrevManager; the base tile needs ProductMask/Image with a Button child")]
        public GameObject tilePreviewPrefab;
        public Transform tilePreviewParent;
        public TabButton tabButton;

        protected Dictionary<int, GameObject> previewTiles = new Dictionary<int, GameObject>();
        protected int selectedId = -1;
        protected DBCalls tableCall;
        protected CatalogManager catalogManager;

        public event SelectionChangedEvent SelectionChanged;

        public virtual int SelectedId
        {
            get
            {
                return selectedId;
            }
            protected set
            {
                selectedId = value;
            }
        }

        /// <summary>
        /// A tab is active while its GameObject is; SetTabActive switches it together with its tab
        /// button.
        /// </summary>
        public bool Active
        {
            get
            {
                return gameObject.activeSelf;
            }
        }

        public int TileCount
        {
            get
            {
                return previewTiles.Count;
            }
        }

        protected virtual void Awake()
        {
            tableCall = FindObjectOfType<DBCalls>();
            catalogManager = FindObjectOfType<CatalogManager>();
            if (tilePreviewParent == null)
                tilePreviewParent = transform;
        }

        /// <summary>
        /// Builds a tile for id: the sprite goes to ProductMask/Image, and the Button below that image
        /// selects the tile. A tile already stored under id is replaced.
        /// </summary>
        protected virtual void CreateProductPreview(int id, Sprite albedoPrev)
        {
            if (previewTiles.ContainsKey(id) && previewTiles[id] != null)
                Destroy(previewTiles[id]);

            previewTiles[id] = Instantiate(tilePreviewPrefab) as GameObject;
            previewTiles[id].transform.SetParent(tilePreviewParent, false);

            Image prevImage = previewTiles[id].transform.Find("ProductMask/Image").GetComponent<Image>();
            prevImage.sprite = albedoPrev;

            previewTiles[id].GetComponent<PrevManager>().id = id;

            Button prevButton = prevImage.transform.Find("Button").GetComponent<Button>();
            // The tile is looked up when clicked, so a click always reaches the tile stored now.
            prevButton.onClick.AddListener(() => SelectPreviewTile(previewTiles[id]));
        }

        /// <summary>
        /// Toggles the tile: an unselected tile becomes the only selected one, a selected tile is
        /// deselected. automaticSelect is used by subclasses that switch tabs on a user's choice.
        /// </summary>
        protected virtual void SelectPreviewTile(GameObject product, bool noEvents = false, bool automaticSelect = false)
        {
            PrevManager manager = product.GetComponent<PrevManager>();
            bool wasSelected = manager.Selected;
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                PrevManager mgr = kv.Value.GetComponent<PrevManager>();
                if (wasSelected || mgr != manager)
                {
                    mgr.Select(false, true);
                }
            }

            if (wasSelected)
            {
                SelectedId = -1;
            }
            else
            {
                manager.Select(true, noEvents);
                SelectedId = manager.id;
            }

            if (!noEvents)
            {
                OnSelectionChanged(new SelectionChangedEventArgs(SelectedId));
            }
        }

        /// <summary>
        /// Shows the tiles whose ids are listed and hides the rest; null shows every tile. Ids without
        /// a tile are ignored.
        /// </summary>
        public virtual void ShowPreviewTiles(int[] ids, bool noEvents = false)
        {
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                kv.Value.SetActive(ids == null || ids.Contains(kv.Key));
            }
        }

        /// <summary>
        /// Locks the tiles whose ids are listed and unlocks the rest; null unlocks every tile. A locked
        /// tile can still be chosen, but its selection does not update the floor by itself.
        /// </summary>
        public virtual void LockProducts(int[] ids, bool noEvents = false)
        {
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                kv.Value.GetComponent<PrevManager>().Locked = ids != null && ids.Contains(kv.Key);
            }
        }

        /// <summary>
        /// Keeps the selection while its tile is shown and unlocked. Otherwise, or when nothing is
        /// selected, the first shown and unlocked tile is selected; when there is none, a selection
        /// that no longer fits is cleared.
        /// </summary>
        protected virtual void AutomaticSelectMaterial(bool noEvents = false)
        {
            bool hasSelectedTile = SelectedId >= 0 && previewTiles.ContainsKey(SelectedId);
            if (hasSelectedTile && SelectionFits())
                return;

            GameObject first = FirstActiveTile();
            if (first != null)
            {
                SelectPreviewTile(first, noEvents, true);
            }
            else if (hasSelectedTile)
            {
                ClearSelection(noEvents);
            }
        }

        /// <param name="noEvents">no SelectionChanged event and no shader update for this choice</param>
        /// <param name="automaticSelect">true keeps the visible tab as it is</param>
        public void SelectFirstActiveMaterial(bool noEvents = false, bool automaticSelect = false)
        {
            GameObject first = FirstActiveTile();
            if (first != null && first.GetComponent<PrevManager>().id != SelectedId)
            {
                SelectPreviewTile(first, noEvents, automaticSelect);
            }
        }

        /// <summary>
        /// Restores a selection without events and without switching tabs. -1 clears the selection.
        /// An id without a tile is kept as SelectedId, so a tile built for it later can show it. The
        /// chosen tile is shown even if a filter had hidden it.
        /// </summary>
        public void SelectById(int id)
        {
            if (id < 0)
            {
                ClearSelection(true);
                return;
            }
            if (id == SelectedId)
                return;

            if (previewTiles.ContainsKey(id))
            {
                previewTiles[id].SetActive(true);
                SelectPreviewTile(previewTiles[id], true, true);
            }
            else
            {
                foreach (KeyValuePair<int, GameObject> kv in previewTiles)
                {
                    kv.Value.GetComponent<PrevManager>().Select(false, true);
                }
                SelectedId = id;
            }
        }

        /// <summary>
        /// Clears the selection and tells the listeners, if anything was selected.
        /// </summary>
        public virtual void ResetSelection()
        {
            ClearSelection(SelectedId < 0);
        }

        /// <summary>
        /// Destroys every tile. The selection goes with them, without an event.
        /// </summary>
        public void DeleteAllPreviews()
        {
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                Destroy(kv.Value);
            }
            previewTiles.Clear();
            SelectedId = -1;
        }

        /// <summary>
        /// Shows or hides the tab: its tab button and its own GameObject. The selection is kept, and
        /// switching the visible view to another tab is left to the caller.
        /// </summary>
        public virtual void SetTabActive(bool active)
        {
            if (tabButton != null)
                tabButton.gameObject.SetActive(active);
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Marks the floor stale once every active material tab has its selected product loaded, so
        /// the shader is only rebuilt from downloaded assets.
        /// </summary>
        protected IEnumerator TriggerShaderUpdateOnMatsReadyLoaded()
        {
            if (catalogManager == null)
                catalogManager = FindObjectOfType<CatalogManager>();

            foreach (MaterialTabManager materialTab in catalogManager.materialTabs)
            {
                while (materialTab.Active && !materialTab.ReadyLoaded)
                {
                    yield return null;
                }
            }
            catalogManager.shaderUpToDate = false;
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }

        /// <summary>
        /// True when the selected tile is shown and not locked.
        /// </summary>
        private bool SelectionFits()
        {
            GameObject tile = previewTiles[SelectedId];
            return tile.activeSelf && !tile.GetComponent<PrevManager>().Locked;
        }

        /// <summary>
        /// The first tile, in creation order, that is shown and not locked; null if there is none.
        /// </summary>
        private GameObject FirstActiveTile()
        {
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                if (kv.Value.activeSelf && !kv.Value.GetComponent<PrevManager>().Locked)
                    return kv.Value;
            }
            return null;
        }

        private void ClearSelection(bool noEvents)
        {
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                kv.Value.GetComponent<PrevManager>().Select(false, true);
            }
            SelectedId = -1;
            if (!noEvents)
            {
                OnSelectionChanged(new SelectionChangedEventArgs(-1));
            }
        }
    }
}
