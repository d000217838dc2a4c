/*
 * Makes sure the asset bundles a product needs are present under the app's persistent data folder,
 * and reports how far their downloads have got. Queries on dBCalls return call ids that are polled
 * each frame until they complete. The returned asset paths are cut down to their bundle path, and
 * LoadAssetIfNecessary queues each missing bundle and its .manifest file on the downloader. The
 * progress coroutines write values into progressQuerys under ids handed out by NextProgressId,
 * where 1 means finished. The list versions start one per-product coroutine each, average those
 * entries into an id the caller gives, and remove the per-product entries when done.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.Network;

namespace de.garneno.EB.DB
{
    public class LoadAssetBundlesToDevice : MonoBehaviour
    {
        /// <summary>
        /// Optional label; only DeleteAssets writes to it, and only when it is assigned.
        /// </summary>
        public Text progress;

        /// <summary>
        /// If this or dBCalls is left empty in the Inspector, Awake fills it with the first
        /// matching instance found in the scene.
        /// </summary>
        public Downloader downloader;

        public DBCalls dBCalls;

        /// <summary>
        /// LoadAssetIfNecessary appends "Android/" and the bundle path directly to this value, so
        /// it is expected to end with a '/'.
        /// </summary>
        public string assetBundleSource;

        /// <summary>
        /// Set in Awake to a folder under persistentDataPath; only DeleteAssets uses it.
        /// </summary>
        private string assetBundlePath;

        private int _nextProgressId;

        /// <summary>
        /// Each read returns the current counter and then increments it, so the first read gives 0,
        /// the next 1, and so on; every read uses up an id.
        /// </summary>
        public int NextProgressId
        {
            get
            {
                _nextProgressId++;
                return _nextProgressId - 1;
            }
        }

        /// <summary>
        /// Maps progress ids to a value where 1 means every watched file is downloaded. Entries are
        /// written by the progress coroutines and removed by the list coroutines or by
        /// RemoveProgressQuerry.
        /// </summary>
        public Dictionary<int, float> progressQuerys { get; private set; }

        void Awake()
        {
            // Created in Awake, so it exists before coroutines started from other components'
            // Start methods write into it.
            progressQuerys = new Dictionary<int, float>();

            assetBundlePath = Path.Combine(Application.persistentDataPath, "Garneno/AssetBundles");
            if (downloader == null)
            {
                downloader = FindObjectOfType<Downloader>();
            }

            if (dBCalls == null)
            {
                dBCalls = FindObjectOfType<DBCalls>();
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Same as DeleteAssets.
        /// </summary>
        public void ClearAssets()
        {
            DeleteAssets();
        }

        /// <summary>
        /// Removes the bundle folder recursively with all its contents; when the folder is absent,
        /// only a message is shown and logged.
        /// </summary>
        public void DeleteAssets()
        {
            if (Directory.Exists(assetBundlePath))
            {
                Debug.Log("Delete Assets");
                Directory.Delete(assetBundlePath, true);
            }
            else
            {
                if (progress != null)
                {
                    progress.text = "Assets to delete werent found";
                }
                Debug.Log("Assets to delete werent found");
            }
        }

        /// <summary>
        /// Starts a texture query for the product and waits frame by frame until it completes. It
        /// then starts one LoadAssetIfNecessary per returned path and ends without waiting for
        /// those downloads.
        /// </summary>
        public IEnumerator CheckAndPrepareAssetBundlesForProduct(int productId)
        {
            Debug.Log("'#': " + productId);
            int callId = dBCalls.GetAllTexturesForProductId(productId);

            while (!dBCalls.DbCallCompleted(callId))
            {
                yield return null;
            }

            // Only row 0 is used: every column of the first row is one asset path.
            List<string> assetsToCheck = dBCalls.DbCallResult(callId)[0];
            Debug.Log("'#'': " + productId);

            foreach (string asset in assetsToCheck)
            {
                Debug.Log(asset);
            }

            foreach(string asset in assetsToCheck)
            {
                Debug.Log("Download asset: " + asset);
                StartCoroutine(LoadAssetIfNecessary(asset));
            }
        }

        /// <summary>
        /// Starts one independent coroutine per id; they run concurrently and are not awaited here.
        /// </summary>
        public void CheckAndPrepareAssetBundlesForProducts(List<int> productIds)
        {
            foreach (int id in productIds)
            {
                Debug.Log("Predownload id: " + id);
                StartCoroutine(CheckAndPrepareAssetBundlesForProduct(id));
            }
        }

        /// <summary>
        /// Issues the pattern preview query and the product preview query together, and continues
        /// only when both have completed.
        /// </summary>
        public IEnumerator CheckPreviewAsset(int productId)
        {
            int callIdPattern = dBCalls.GetAllPatternPreviewsForProductId(productId);
            int callIdProducts = dBCalls.GetProductPreviewForProductId(productId);

            while (!dBCalls.DbCallCompleted(callIdProducts) || !dBCalls.DbCallCompleted(callIdPattern))
            {
                yield return null;
            }

            // The paths to check are column 0 of every pattern row plus the first cell of the
            // product preview result.
            List<string> assetsToCheck = new List<string>(dBCalls.DbCallResult(callIdPattern).ColumnToStrArray(0));
            assetsToCheck.Add(dBCalls.DbCallResult(callIdProducts)[0][0]);

            foreach (string asset in assetsToCheck)
            {
                StartCoroutine(LoadAssetIfNecessary(asset));
            }
        }

        /// <summary>
        /// Starts one preview check per id without waiting for any of them.
        /// </summary>
        public void CheckPreviewAssets(List<int> productIds)
        {
            foreach (int id in productIds)
            {
                StartCoroutine(CheckPreviewAsset(id));
            }
        }


        /// <summary>
        /// Combines per-product preview progress into overAllProgressId. It reserves a fresh id per
        /// product and starts the single-product overload for it, then each frame averages those
        /// entries. It stops once the combined value is exactly 1 or the caller removes
        /// overAllProgressId. With products at 0.5 and 1.0, the combined value is 0.5/2 + 1.0/2 =
        /// 0.75.
        /// </summary>
        public IEnumerator GetProgressOfPreviewDownload(List<int> productIds, int overAllProgressId)
        {
            //remove pot error
            progressQuerys[overAllProgressId] = 0f;
            List<int> progressIds = new List<int>();
            foreach (int productId in productIds)
            {
                int progressQId = NextProgressId;
                progressIds.Add(progressQId);
                // StartCoroutine runs the child up to its first yield at once, so the child's
                // entry is already set to 0 before the loop below reads it.
                StartCoroutine(GetProgressOfPreviewDownload(productId, progressQId));
            }

            // Removing overAllProgressId from progressQuerys, for example through
            // RemoveProgressQuerry, ends this loop early.
            while (progressQuerys.ContainsKey(overAllProgressId) && progressQuerys[overAllProgressId] != 1)
            {
                string avgStr = "Avg:\n";
                float avg = 0;
                bool allOne = true;
                foreach (int progressId in progressIds)
                {
                    avgStr += progressQuerys[progressId] + "\n";
                    if (progressQuerys[progressId] != 1f)
                    {
                        allOne = false;
                    }

                    avg += progressQuerys[progressId] / progressIds.Count;
                }

                // Exactly 1 is stored when every child is 1, because the summed fractions can miss
                // 1 slightly in floating point while the loop tests for exactly 1. An empty
                // product list also ends up here on the first pass.
                if (allOne)
                {
                    progressQuerys[overAllProgressId] = 1;
                }
                else
                {
                    progressQuerys[overAllProgressId] = avg;
                }
                Debug.Log(progressQuerys[overAllProgressId] + "  " + avgStr);
                yield return null;
            }

            // Removing the child entries also stops the child coroutines, whose loops check
            // ContainsKey.
            foreach (int progressId in progressIds)
            {
                RemoveProgressQuerry(progressId);
            }
        }

        /// <summary>
        /// Recomputes one product's preview progress every frame. It re-runs both preview queries,
        /// derives the bundle and manifest paths, and averages the downloader's progress for each.
        /// It stops once its entry is exactly 1 or has been removed from progressQuerys.
        /// </summary>
        public IEnumerator GetProgressOfPreviewDownload(int productId, int progressId)
        {
            //remove pot error
            progressQuerys[progressId] = 0f;

            while (progressQuerys.ContainsKey(progressId) && progressQuerys[progressId] != 1)
            {
                // Both queries are issued again on every pass of the outer loop, and the pass
                // waits until they complete.
                int callIdPattern = dBCalls.GetAllPatternPreviewsForProductId(productId);
                int callIdProduct = dBCalls.GetProductPreviewForProductId(productId);

                while (!dBCalls.DbCallCompleted(callIdPattern) || !dBCalls.DbCallCompleted(callIdProduct))
                {
                    yield return null;
                }

                List<string> assetsToCheck = new List<string>(dBCalls.DbCallResult(callIdPattern).ColumnToStrArray(0));
                assetsToCheck.Add(dBCalls.DbCallResult(callIdProduct)[0][0]);

                List<string> bundlesToCheck = new List<string>();

                foreach (string asset in assetsToCheck)
                {
                    // Finds the last '/'; the bundle path is everything before it. For example,
                    // "a/b/tex" gives bundle "a/b" and manifest "a/b.manifest". Paths are expected
                    // to contain a '/'.
                    int index = asset.Length - 1;
                    while (index >= 0)
                    {
                        if (asset[index] == '/')
                        {
                            break;
                        }
                        index--;
                    }

                    string bundlePath = Path.Combine(Application.persistentDataPath, asset.Substring(0, index));
                    // bundlePath is already rooted at persistentDataPath, so Path.Combine returns
                    // its second argument unchanged: the bundle path plus ".manifest".
                    string bundleManifestPath = Path.Combine(Application.persistentDataPath, bundlePath + ".manifest");
                    // Several assets can share one bundle, so each path is added only once and
                    // each file counts once in the average.
                    if (!bundlesToCheck.Contains(bundlePath))
                        bundlesToCheck.Add(bundlePath);

                    if (!bundlesToCheck.Contains(bundleManifestPath))
                        bundlesToCheck.Add(bundleManifestPath);
                }

                List<float> progressCollection = new List<float>();
                foreach (string asset in bundlesToCheck)
                {
                    progressCollection.Add(downloader.GetProgressOfDownload(asset));
                }

                float avg = 0;
                bool allOne = true;
                foreach (float progress in progressCollection)
                {
                    if (progress != 1f)
                    {
                        allOne = false;
                    }

                    avg += progress / progressCollection.Count;
                }

                // As above, exactly 1 is stored so that the loop condition can end.
                if (allOne)
                {
                    progressQuerys[progressId] = 1;
                }
                else
                {

                    progressQuerys[progressId] = avg;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Combines per-product download progress into progressId. It starts one child coroutine
        /// per product under fresh ids and averages their entries each frame until the average is
        /// exactly 1. Unlike the preview version, removing progressId does not end this loop. It
        /// ends only when every child reports 1, since n entries of 1 divided by n give exactly 1.
        /// </summary>
        public IEnumerator GetProgressOfProductDownload(List<int> productIds, int progressId)
        {
            //remove pot error         
            progressQuerys[progressId] = 0f;
            List<int> progressIdCollection = new List<int>();

            foreach (int productId in productIds)
            {
                progressIdCollection.Add(NextProgressId);
                // The id just added is the last element. The child sets its entry to 0 before its
                // first yield, so the first sum below finds every key.
                StartCoroutine(GetProgressOfProductDownload(productId, progressIdCollection[progressIdCollection.Count-1]));
            }
            float progress = 0;
            while (progress != 1)
            {
                progress = 0;
                foreach (int progressQuerryId in progressIdCollection)
                {
                    progress += progressQuerys[progressQuerryId];
                }

                // An empty productIds list has nothing to download, so its progress is 1.
                progress = progressIdCollection.Count > 0 ? progress / progressIdCollection.Count : 1;
                progressQuerys[progressId] = progress;
                yield return null;
            }

            // Child entries are dropped after all of them reach 1; progressId itself is left for
            // the caller.
            foreach (int progressQuerryId in progressIdCollection)
            {
                progressQuerys.Remove(progressQuerryId);
            }
        }

        /// <summary>
        /// Waits for the product's texture query and derives each asset's bundle and manifest path.
        /// Then, every frame, it averages the downloader's progress for those files until all are
        /// exactly 1.
        /// </summary>
        public IEnumerator GetProgressOfProductDownload(int productId, int progressId)
        {
            //remove pot error
            progressQuerys[progressId] = 0f;

            int callId = dBCalls.GetAllTexturesForProductId(productId);

            while (!dBCalls.DbCallCompleted(callId))
            {
                yield return null;
            }

            // The first row of the result is taken as the list of asset paths.
            List<string> assetsToCheck = dBCalls.DbCallResult(callId)[0];

            List<float> progressCollection = new List<float>();
            List<string> filesToCheck = new List<string>();
            foreach (string asset in assetsToCheck)
            {
                int index = asset.Length - 1;
                while (index >= 0)
                {
                    if (asset[index] == '/')
                    {
                        break;
                    }
                    index--;
                }

                // Same bundle derivation as in the preview progress, but duplicates are kept here,
                // so a bundle used by several assets weighs more in the average.
                string bundlePath = Path.Combine(Application.persistentDataPath, asset.Substring(0, index));
                string bundleManifestPath = Path.Combine(Application.persistentDataPath, bundlePath + ".manifest");
                filesToCheck.Add(bundlePath);
                filesToCheck.Add(bundleManifestPath);
            }
            // There is no ContainsKey check here, so the entry must stay in progressQuerys until
            // it reaches 1.
            while (progressQuerys[progressId] != 1)
            {
                progressCollection = new List<float>();
                string progressStr = "ProductId: " + productId + " Progress:\n";
                foreach (string asset in filesToCheck)
                {
                    progressCollection.Add(downloader.GetProgressOfDownload(asset));
                    progressStr += asset + " " + progressCollection[progressCollection.Count - 1]+ "\n";
                }
                Debug.Log(progressStr);

                float avg = 0;
                bool allOne = true;
                foreach (float progress in progressCollection)
                {
                    if (progress != 1f)
                    {
                        allOne = false;
                    }

                    avg += progress / progressCollection.Count;
                }

                if (allOne)
                {
                    progressQuerys[progressId] = 1;
                }
                else
                {

                    progressQuerys[progressId] = avg;
                }

                yield return null;
            }

            Debug.Log("End Progress of id " + productId + ": " + progressQuerys[progressId]);



        }

        /// <summary>
        /// Lets a caller discard a finished entry, or end a preview progress loop early.
        /// </summary>
        public void RemoveProgressQuerry(int progressId) {
            progressQuerys.Remove(progressId);
        }

        /// <summary>
        /// Derives the bundle path from the asset path and queues the bundle and its .manifest file
        /// when either is missing under persistentDataPath. The files are only queued; the
        /// coroutine yields once and ends without waiting for them.
        /// </summary>
        private IEnumerator LoadAssetIfNecessary(string pathInDB)
        {
            int endIndex = pathInDB.Length - 1;
            while (endIndex >= 0)
            {
                if (pathInDB[endIndex] == '/')
                {
                    break;
                }
                endIndex--;
            }

            string bundlePath = pathInDB.Substring(0, endIndex);
            string bundleManifestPath = bundlePath + ".manifest";

            // If only one of the two files is missing, both are queued again.
            if (!File.Exists(Path.Combine(Application.persistentDataPath, bundlePath)) 
                || !File.Exists(Path.Combine(Application.persistentDataPath, bundleManifestPath)))
            {
                Debug.Log("Download: " + bundlePath);
                // For example, a source ending in "bundles/" and bundle "a/b" give the URL
                // "bundles/Android/a/b", and the manifest URL adds ".manifest".
                string bundleUrl = assetBundleSource;
                bundleUrl += "Android/";
                bundleUrl += bundlePath;

                string bundleManifestUrl = bundleUrl + ".manifest";
                Debug.Log("Download: " + bundleUrl);
                downloader.QueueDownloadFile(bundleUrl, Path.Combine(Application.persistentDataPath, bundlePath), false);
                downloader.QueueDownloadFile(bundleManifestUrl, Path.Combine(Application.persistentDataPath, bundleManifestPath), false);
            }
            yield return null;

        }
    }
}
