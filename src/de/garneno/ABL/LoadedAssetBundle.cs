/*
 * Starts an async AssetBundle load from a file resolved against
 * AssetBundleLoader.rootAssetBundleFolder and exposes its progress and result, with expiry from
 * LoadedRequest.
 */
using System.IO;
using UnityEngine;

namespace de.garneno.ABL
{ 
    public class LoadedAssetBundle : LoadedRequest
    {
        AssetBundleCreateRequest request;

        public AssetBundle Bundle
        {
            get
            {
                // Null until the load request is done; after that it holds whatever the request
                // produced.
                if (request.isDone)
                    return request.assetBundle;
                else
                    return null;
            }
        }

        public bool Loaded { get { return request != null && request.isDone; } }

        public LoadedAssetBundle(string bundlePath, float lifetime) : base(lifetime)
        {
            string path = Path.Combine(AssetBundleLoader.rootAssetBundleFolder, bundlePath);
            Debug.Log("Load: " + path);
            request = AssetBundle.LoadFromFileAsync(path);
        }

        public override float Progress()
        {
            if (request != null)
                return request.progress;
            return 0;
        }
    }
}
