/*
 * Test component that finds the scene's AssetBundleLoader in Start. When LoadTextureTest is run as
 * a coroutine, it requests a texture array under the persistent data path, polls until it is
 * loaded, and puts it on a Standard material on this object's Renderer.
 */
using System.Collections;
using UnityEngine;

namespace de.garneno.ABL
{
    public class AssetBundleLoadingTest : MonoBehaviour
    {
        AssetBundleLoader loader;
        Texture testTexture;

        string texturePath = "Garneno/AssetBundles/Textures/Tiles/35992009/am_35992009";

        void Start()
        {
            loader = FindObjectOfType<AssetBundleLoader>();
        }

        void Update()
        {

        }

        public IEnumerator LoadTextureTest()
        {
            Debug.Log("LoadTextureTest()");
            string path = System.IO.Path.Combine(Application.persistentDataPath, texturePath);
            Debug.Log("LoadTextureTest(" + path + ")");
            StartCoroutine(loader.RequestTextureArray(path, "test"));
            // StartCoroutine runs the request to its first yield, so the placeholder already
            // exists when this poll begins.
            while ((testTexture = loader.GetTextureArray(path + "-test")) == null)
            {
                yield return null;
            }
            Debug.Log("Texture loaded: " + testTexture);
            Material mat = new Material(Shader.Find("Standard"));
            mat.SetTexture("_MainTex", testTexture);
            this.GetComponent<Renderer>().material = mat;
        }
    }
}
