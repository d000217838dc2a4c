using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.DB;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// State of one preview tile: its id, whether it is selected or locked, and whether the assets of
    /// its product are on the device (ReadyLoaded).
    /// </summary>
    public class PrevManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the tab that creates the tile: a product, pattern, colour or photo id.
        /// </summary>
        public int id = -1;

        [Tooltip("Shown while the tile is selected")]
        public GameObject selectionFrame;
        [Tooltip("Shown while the tile is locked")]
        public GameObject lockedIndicator;
        [Tooltip("Shows the download progress of the product; optional")]
        public ProgressCircle progressCircle;
        [Tooltip("Blinks on a connection problem; the tile's own graphic if empty")]
        public Graphic highlightGraphic;
        public Color connectionProblemColor = Color.red;

        private bool selected;
        private bool locked;
        private bool highlighting;
        private Color colorBeforeHighlight;

        public event StateChangedEvent StateChanged;

        public bool Selected
        {
            get
            {
                return selected;
            }
        }

        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
                if (lockedIndicator != null)
                    lockedIndicator.SetActive(locked);
            }
        }

        /// <summary>
        /// True once ProgressUpdate has seen every asset of the product on the device.
        /// </summary>
        public bool ReadyLoaded { get; protected set; }

        protected virtual void Awake()
        {
            if (progressCircle == null)
                progressCircle = GetComponentInChildren<ProgressCircle>(true);
            if (highlightGraphic == null)
                highlightGraphic = GetComponent<Graphic>();
        }

        /// <summary>
        /// Sets the selection state and its frame. StateChanged is raised unless noEvents is set.
        /// </summary>
        public void Select(bool select, bool noEvents = false)
        {
            selected = select;
            if (selectionFrame != null)
                selectionFrame.SetActive(selected);
            if (!noEvents)
                OnStateChanged(new StateChangedEventArgs(selected));
        }

        /// <summary>
        /// Follows the download of this tile's product through the asset downloader until every file
        /// is on the device, showing the progress on the tile, then sets ReadyLoaded. The progress
        /// query runs on the downloader, so it goes on while the tile is hidden.
        /// </summary>
        public IEnumerator ProgressUpdate(LoadAssetBundlesToDevice loader)
        {
            int progressId = loader.NextProgressId;
            Coroutine query = loader.StartCoroutine(loader.GetProgressOfProductDownload(id, progressId));

            float progress = 0;
            while (!loader.progressQuerys.TryGetValue(progressId, out progress) || progress < 1f)
            {
                if (progressCircle != null)
                    progressCircle.progress = progress;
                yield return null;
            }
            if (progressCircle != null)
                progressCircle.progress = 1f;

            // The query reads its entry once more before it ends, so the entry is removed after it.
            yield return query;
            loader.RemoveProgressQuerry(progressId);
            ReadyLoaded = true;
        }

        /// <summary>
        /// Blinks the tile towards connectionProblemColor, one blink every blinkDuration seconds for
        /// duration seconds, then restores its colour. A call during a running blink does nothing.
        /// </summary>
        public virtual IEnumerator HighlightConnectionProblem(float blinkDuration = 1f, float duration = 2f)
        {
            if (highlighting || highlightGraphic == null)
                yield break;

            highlighting = true;
            colorBeforeHighlight = highlightGraphic.color;
            float startTime = Time.realtimeSinceStartup;
            float elapsed;
            while ((elapsed = Time.realtimeSinceStartup - startTime) < duration)
            {
                // Triangle wave: 0 at the start and end of each blink, 1 in its middle.
                float phase = blinkDuration > 0 ? (elapsed % blinkDuration) / blinkDuration : 0.5f;
                float weight = 1f - Mathf.Abs(2f * phase - 1f);
                highlightGraphic.color = Color.Lerp(colorBeforeHighlight, connectionProblemColor, weight);
                yield return null;
            }
            EndHighlight();
        }

        /// <summary>
        /// A blink stopped by deactivating the tile leaves its colour as it was before.
        /// </summary>
        protected virtual void OnDisable()
        {
            EndHighlight();
        }

        private void EndHighlight()
        {
            if (highlighting)
            {
                highlightGraphic.color = colorBeforeHighlight;
                highlighting = false;
            }
        }

        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
    }
}
