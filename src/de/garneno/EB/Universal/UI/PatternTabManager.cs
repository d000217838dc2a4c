/*
 * Manages pattern preview tiles. All tiles are created up front and shown with an empty id list,
 * and ShowPatternsForProduct later shows only the patterns a database query matches to a product.
 * Unlike materials, a pattern tile is marked selected as soon as it is clicked. Showing or locking
 * tiles is always followed by an automatic selection pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using de.garneno.EB.DataStructures;
using System.Linq;
using UnityEngine.UI;

namespace de.garneno.EB.Universal.UI
{
    public class PatternTabManager : TabManager
    {
        public void CreateAllProductPreviews(Dictionary<int, PatternData> patternInfos)
        {
            foreach (KeyValuePair<int, PatternData> kv in patternInfos)
            {
                CreateProductPreview(kv.Key, kv.Value.previewAlbedo);
            }

            ShowPreviewTiles(new int[0]);
        }

        public IEnumerator ShowPatternsForProduct(int productId, bool noEvents = false)
        {
            // A negative product id, such as -1 for no selection, shows an empty list without a
            // database call.
            if (productId >= 0)
            {
                int callId = tableCall.GetMatchingPatterns(productId, 1);
                while (!tableCall.DbCallCompleted(callId))
                {
                    yield return null;
                }

                int[] matchingPatternIds = tableCall.DbCallResult(callId).ColumnToIntArray(0);
                ShowPreviewTiles(matchingPatternIds, noEvents);
            }
            else
            {
                ShowPreviewTiles(new int[0], noEvents);
            }
        }

        public override void ShowPreviewTiles(int[] ids, bool noEvents = false)
        {
            base.ShowPreviewTiles(ids, noEvents);
            AutomaticSelectMaterial(noEvents);
        }

        public override void LockProducts(int[] ids, bool noEvents = false)
        {
            base.LockProducts(ids, noEvents);
            AutomaticSelectMaterial(noEvents);
        }

        protected override void SelectPreviewTile(GameObject product, bool noEvents = false, bool automaticSelect = false)
        {
            PrevManager manager = product.GetComponent<PrevManager>();
            // Compares with the selectedId field, so clicking the current tile does nothing.
            if (manager.id != selectedId)
            {
                bool wasLocked = manager.Locked;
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
                    // The tile is marked selected straight away, with no download to wait for, and
                    // SelectedId follows.
                    product.GetComponent<PrevManager>().Select(true, noEvents);
                    SelectedId = previewTiles.FirstOrDefault(x => x.Value == product).Key;
                }
                // When the tile was locked or events are suppressed, LockProducts(null) runs
                // instead of the shader update. Through this class's override, that also reruns
                // AutomaticSelectMaterial.
                if (!wasLocked && !noEvents)
                {
                    StartCoroutine(TriggerShaderUpdateOnMatsReadyLoaded());
                }
                else
                {
                    LockProducts(null, noEvents);
                }
                if (!noEvents)
                {
                    OnSelectionChanged(new SelectionChangedEventArgs(SelectedId));
                }
            }
        }
    }
}
