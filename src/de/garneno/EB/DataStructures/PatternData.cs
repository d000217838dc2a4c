/*
 * Holds a pattern's id, name, shader enum value, material count and preview sprite. SetPatternData
 * stores the values at once and starts LoadPreview. LoadPreview requests the preview texture from
 * the AssetBundleLoader and polls every frame for a sprite at that path. Because each poll assigns
 * its result, previewAlbedo is null until the loader returns the sprite.
 */
using de.garneno.ABL;
using de.garneno.EB.Enums;
using System.Collections;
using UnityEngine;

namespace de.garneno.EB.DataStructures
{
    public class PatternData : MonoBehaviour
    {
        public int id { get; private set; }
        public string name { get; private set; }

        public PatternName shaderName { get; private set; }
        public int materialCount { get; private set; }
        
        public string previewAlbedoPath { get; private set; }
        public Sprite previewAlbedo { get; private set; }    

        public void SetPatternData(int id, string name, string shaderName, int materialCount, string previewAlbedoPath, AssetBundleLoader loader)
        {
            this.id = id;
            this.name = name;
            // Enum.Parse here is case-sensitive. Text that names no PatternName member throws
            // ArgumentException after id and name have already been stored.
            this.shaderName = (PatternName)System.Enum.Parse(typeof(PatternName), shaderName);
            this.materialCount = materialCount;

            this.previewAlbedoPath = previewAlbedoPath;
            StartCoroutine(LoadPreview(loader, this.previewAlbedoPath));
        }

        /// <summary>
        /// A non-numeric id or material count makes int.Parse throw before any field is changed.
        /// </summary>
        public void SetPatternData(string id, string name, string shaderName, string materialCount, string previewAlbedoPath, AssetBundleLoader loader)
        {
            SetPatternData(int.Parse(id), name, shaderName, int.Parse(materialCount), previewAlbedoPath, loader);
        }

        public override string ToString()
        {
            string message = "Pattern:\t" + name + "\n\n";
            message += "id:\t" + id +  "\n";
            message += "Name:\t" + name.ToLower() + "\n";
            message += "ShaderName:\t" + shaderName + "\n";
            message += "MaterialCount:\t" + materialCount + "\n";
            message += "Preview Albedo Path:\t" + previewAlbedoPath + "\n";
            message += "Preview Albedo:\t" + previewAlbedo;
            return message;
        }

        private IEnumerator LoadPreview(AssetBundleLoader loader, string previewAlbedoPath)
        {
            // It requests the texture by path and then polls GetSprite for the same path. If no
            // sprite ever appears, the loop runs until the coroutine is stopped or the object is
            // destroyed.
            StartCoroutine(loader.RequestTexture(previewAlbedoPath));
            while (((previewAlbedo = loader.GetSprite(previewAlbedoPath)) == null))
                yield return null;
        }
    }
}
