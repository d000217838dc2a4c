/*
 * Caches AssetBundles and the Texture2D and Texture2DArray assets loaded from files under
 * Application.persistentDataPath, keyed by slash-separated paths whose last segment is the asset
 * name and whose prefix is the bundle path. Request coroutines open a bundle if needed, wait for
 * it, then start an async asset load, and Get methods return the asset only once that load is
 * done, or null. Each request restarts the lifetime of its entry, and Update drops entries whose
 * lifetime has passed, unloading expired bundles. Awake must run before any request, since it
 * creates the dictionaries and sets the root folder that LoadedAssetBundle reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace de.garneno.ABL
{
    public class AssetBundleLoader : MonoBehaviour
    {
        /// <summary>
        /// Static so LoadedAssetBundle can resolve bundle paths against it; it is only assigned in
        /// Awake.
        /// </summary>
        public static string rootAssetBundleFolder;

        /// <summary>
        /// Seconds of real time a bundle or asset may go without a request before Update removes
        /// it.
        /// </summary>
        public float defaultBundleExpireTime = 20f;
        public float defaultTextureExpireTime = 10f;

        /// <summary>
        /// Keyed by bundle path; an entry is added only when the bundle file exists.
        /// </summary>
        Dictionary<string, LoadedAssetBundle> loadedBundles;
        /// <summary>
        /// Keyed by asset path plus '-' and identifier. A null value is a placeholder for a request
        /// still waiting on its bundle: it never expires and reads as not loaded.
        /// </summary>
        Dictionary<string, LoadedAsset<Texture2DArray>> loadedTextureArrays;
        /// <summary>
        /// Same placeholder scheme as loadedTextureArrays, keyed by the plain asset path.
        /// </summary>
        Dictionary<string, LoadedAsset<Texture2D>> loadedTextures;

        float startTime;

        private void Awake()
        {
            rootAssetBundleFolder = Application.persistentDataPath;
            loadedBundles = new Dictionary<string, LoadedAssetBundle>();
            loadedTextureArrays = new Dictionary<string, LoadedAsset<Texture2DArray>>();
            loadedTextures = new Dictionary<string, LoadedAsset<Texture2D>>();
        }

        private void Update()
        {
            // Expiry is checked every frame, so an entry survives only if some caller keeps
            // requesting it within its lifetime.
            DeleteAllExpiredBundles();
        }

        #region Acces Bundles & Textures
        /// <summary>
        /// True once the bundle's async load is done. A path that was never requested, or has
        /// expired and been removed, logs an error and reads as false.
        /// </summary>
        private bool BundleLoaded(string bundlePath)
        {
            if (loadedBundles.ContainsKey(bundlePath))
                return loadedBundles[bundlePath].Loaded;
            else
            {
                Debug.LogError("Bundle '" + bundlePath + "' was not yet requested!");
                return false;
            }
        }

        public bool LoadedTextureArray(string path)
        {
            // The null check covers the placeholder left while the request waits for its bundle.
            if (loadedTextureArrays.ContainsKey(path))
                return loadedTextureArrays[path] != null && loadedTextureArrays[path].Loaded;
            else
            {
                Debug.LogError("TextureArray '" + path + "' was not yet requested!");
                return false;
            }
        }

        public bool LoadedTexture(string path)
        {
            if (loadedTextures.ContainsKey(path))
                return loadedTextures[path] != null && loadedTextures[path].Loaded;
            else
            {
                Debug.LogError("Texture '" + path + "' was not yet requested!");
                return false;
            }
        }

        /// <summary>
        /// Expects the suffixed key that RequestTextureArray builds, e.g. 'a/b/tex' with identifier
        /// 'hd' is fetched as 'a/b/tex-hd'.
        /// </summary>
        public Texture2DArray GetTextureArray(string path)
        {
            string[] bundleAndName = GetBundleAndName(path);

            if (LoadedTextureArray(path))
            {
                return loadedTextureArrays[path].Asset;
            }
            else
                return null;
        }

        public Texture2D GetTexture(string path)
        {
            string[] bundleAndName = GetBundleAndName(path);

            if (LoadedTexture(path))
            {
                return loadedTextures[path].Asset;
            }
            else
                return null;
        }

        /// <summary>
        /// Sprites are not cached: each call loads the sprite synchronously from the bundle, once
        /// RequestSprite has opened it and its load is done.
        /// </summary>
        public Sprite GetSprite(string path)
        {
            string[] bundleAndName = GetBundleAndName(path);
            if (BundleLoaded(bundleAndName[0]))
            {
                return loadedBundles[bundleAndName[0]].Bundle.LoadAsset<Sprite>(bundleAndName[1]);
            }
            else
                return null;
        }
        #endregion

        /// <summary>
        /// Splits at the last '/'. For 'a/b/tex' the name is 'tex' and the bundle is the first 7 -
        /// 3 - 1 = 3 characters, 'a/b'. A path with no '/' gives a negative length and Substring
        /// throws.
        /// </summary>
        string[] GetBundleAndName(string texturePath)
        {
            string[] bundleAndName = new string[2];
            string[] parts = texturePath.Split('/');
            bundleAndName[1] = parts[parts.Length - 1];
            bundleAndName[0] = texturePath.Substring(0, texturePath.Length - bundleAndName[1].Length - 1);
            return bundleAndName;
        }

        /// <summary>
        /// Starts an async bundle load only if the file exists; otherwise nothing is added, and
        /// callers check for that to give up. Callers test ContainsKey first, since Add throws on a
        /// duplicate key.
        /// </summary>
        void RequestBundle(string bundlePath)
        {
            Debug.Log("Request Bundle: " + bundlePath);

            string fullPath = Path.Combine(rootAssetBundleFolder, bundlePath);
            // Path.Combine returns the second part unchanged when it is rooted, so absolute bundle
            // paths bypass the root folder.
            if (File.Exists(fullPath))
            {
                Debug.Log("Bundle Exists");
                loadedBundles.Add(bundlePath, new LoadedAssetBundle(bundlePath, defaultBundleExpireTime));
            }
            else
                Debug.LogError("Bundle at '" + fullPath + "' don't exist!");
        }

        /// <summary>
        /// Only opens the bundle or restarts its lifetime; GetSprite does the actual load.
        /// </summary>
        public void RequestSprite(string path)
        {
            string[] bundleAndName = GetBundleAndName(path);
            if (!loadedBundles.ContainsKey(bundleAndName[0]))
            {
                RequestBundle(bundleAndName[0]);
            }
            else
            {
                loadedBundles[bundleAndName[0]].ResetLifetime();
            }
        }

        public IEnumerator RequestTextureArray(string path, string texIdentifier)
        {
            // The identifier becomes part of the asset name as well: 'a/b/tex' with 'hd' loads
            // asset 'tex-hd' from bundle 'a/b'.
            path = path + "-" + texIdentifier;

            if (!loadedTextureArrays.ContainsKey(path))
            {
                string[] bundleAndName = GetBundleAndName(path);
                Debug.Log("Request TextureArray: " + path);
                // Placeholder, so a second request during the wait takes the else branch instead
                // of starting another load.
                loadedTextureArrays[path] = null;
                if (!loadedBundles.ContainsKey(bundleAndName[0]))
                {
                    Debug.Log("Request Bundle: " + bundleAndName[0]);
                    RequestBundle(bundleAndName[0]);
                }
                else
                {
                    loadedBundles[bundleAndName[0]].ResetLifetime();
                }
                // A missing bundle file adds no entry; dropping the placeholder lets a later
                // request try again.
                if (!loadedBundles.ContainsKey(bundleAndName[0]))
                {
                    loadedTextureArrays.Remove(path);
                    yield break;
                }

                // Polls once per frame. The first loop waits for the load request to finish and
                // the second for it to yield a bundle.
                while (!loadedBundles[bundleAndName[0]].Loaded)
                {
                    Debug.Log("Bundle '" + bundleAndName[0] + "' Progress: " + loadedBundles[bundleAndName[0]].Progress());
                    yield return null;
                }

                while (loadedBundles[bundleAndName[0]].Bundle == null)
                {
                    Debug.Log("Wait for Bundle: " + bundleAndName[0]);
                    yield return null;
                }
                // Replaces the placeholder. The asset load itself is still async, so
                // LoadedTextureArray stays false until it finishes.
                loadedTextureArrays[path] = new LoadedAsset<Texture2DArray>(
                    loadedBundles[bundleAndName[0]].Bundle, bundleAndName[1], defaultTextureExpireTime);
            }
            else
            {
                // While the placeholder is still null there is no lifetime to restart, so a repeat
                // request only checks the bundle.
                if (loadedTextureArrays[path] != null)
                {
                    loadedTextureArrays[path].ResetLifetime();
                }

                string[] bundleAndName = GetBundleAndName(path);

                // Reopens the bundle if it expired while the asset entry stayed cached.
                if (!loadedBundles.ContainsKey(bundleAndName[0]))
                {
                    RequestBundle(bundleAndName[0]);
                }
            }
        }

        /// <summary>
        /// Same flow as RequestTextureArray without the identifier suffix, storing Texture2D
        /// entries keyed by the path as given.
        /// </summary>
        public IEnumerator RequestTexture(string path)
        {
            if (!loadedTextures.ContainsKey(path))
            {
                string[] bundleAndName = GetBundleAndName(path);
                loadedTextures[path] = null;
                if (!loadedBundles.ContainsKey(bundleAndName[0]))
                {
                    RequestBundle(bundleAndName[0]);
                }
                else
                {
                    loadedBundles[bundleAndName[0]].ResetLifetime();
                }
                if (!loadedBundles.ContainsKey(bundleAndName[0]))
                {
                    loadedTextures.Remove(path);
                    yield break;
                }

                while (!loadedBundles[bundleAndName[0]].Loaded)
                {
                    Debug.Log("Bundle '" + bundleAndName[0] + "' Progress: " + loadedBundles[bundleAndName[0]].Progress());
                    yield return null;
                }

                while (loadedBundles[bundleAndName[0]].Bundle == null)
                {
                    Debug.Log("Wait for Bundle: " + bundleAndName[0]);
                    yield return null;
                }
                loadedTextures[path] = new LoadedAsset<Texture2D>(
                    loadedBundles[bundleAndName[0]].Bundle, bundleAndName[1], defaultTextureExpireTime);
            }
            else
            {
                if (loadedTextures[path] != null)
                {
                    loadedTextures[path].ResetLifetime();
                }

                string[] bundleAndName = GetBundleAndName(path);

                if (!loadedBundles.ContainsKey(bundleAndName[0]))
                {
                    RequestBundle(bundleAndName[0]);
                }
            }
        }


        void DeleteAllExpiredBundles()
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws. Placeholders are skipped, so in-flight requests never expire.
            List<string> expiredBundles = new List<string>();
            foreach (KeyValuePair<string, LoadedAsset<Texture2DArray>> pair in loadedTextureArrays)
            {
                if (pair.Value != null && pair.Value.Expired)
                {
                    expiredBundles.Add(pair.Key);
                }
            }
            foreach (KeyValuePair<string, LoadedAsset<Texture2D>> pair in loadedTextures)
            {
                if (pair.Value != null && pair.Value.Expired)
                {
                    expiredBundles.Add(pair.Key);
                }
            }
            foreach (string path in expiredBundles)
            {
                // Each key is removed from both maps; for a key present in only one map, the other
                // Remove does nothing.
                loadedTextureArrays.Remove(path); loadedTextures.Remove(path);
            }

            expiredBundles = new List<string>();
            foreach (KeyValuePair<string, LoadedAssetBundle> pair in loadedBundles)
            {
                if (pair.Value.Expired)
                {
                    // Unload(false) frees the bundle but leaves assets already loaded from it
                    // alive, so cached textures stay usable.
                    pair.Value.Bundle.Unload(false);
                    expiredBundles.Add(pair.Key);
                }
            }
            foreach (string path in expiredBundles)
            {
                loadedBundles.Remove(path);
            }
        }
    }
}
