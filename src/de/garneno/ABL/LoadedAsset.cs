/*
 * Wraps an async load of one asset of type T from an already opened AssetBundle, with expiry
 * inherited from LoadedRequest.
 */
using UnityEngine;

namespace de.garneno.ABL
{
    public class LoadedAsset<T> : LoadedRequest where T : UnityEngine.Object
    {
        AssetBundleRequest request;

        public T Asset
        {
            get
            {
                if (request != null && request.isDone)
                    return request.asset as T;
                else
                    return null;
            }
        }

        public bool Loaded { get { return request != null && request.isDone; } }

        public LoadedAsset(AssetBundle bundle, string assetName, float lifetime) : base(lifetime)
        {
            // If the bundle lacks the asset, request stays null: Loaded is false, Asset is null
            // and Progress is 0 until the entry expires and is dropped.
            if (bundle.Contains(assetName))
            {
                request = bundle.LoadAssetAsync<T>(assetName);
            }
            else
                Debug.LogError("Asset '" + assetName + "' not in " + bundle.name);
        }

        public override float Progress()
        {
            if (request != null)
                return request.progress;
            return 0;
        }
    }
}
