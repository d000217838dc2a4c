/*
 * Holds a joint's textures and material values and loads them asynchronously. Each public
 * SetJointData overload clears loaded, stores the texture paths and starts LoadTextures.
 * LoadTextures requests both textures from the AssetBundleLoader and polls it every frame until
 * both are there. It then stores everything through the private overload, which ends with loaded
 * set to true. Callers should wait for loaded before they read the fields: albedo and normal may
 * be null while loading, and the other values keep their old contents until the end.
 */
using de.garneno.ABL;
using System.Collections;
using UnityEngine;

namespace de.garneno.EB.DataStructures
{
    public class JointData : MonoBehaviour
    {
        public Texture2D albedo { get; private set; }
        public string albedoPath { get; private set; }

        public Texture2D normal { get; private set; }
        public string normalPath { get; private set; }

        public float width { get; private set; }

        public JointSpecs jointspecs { get; private set; }

        public Color color { get; private set; }
        public int colorId { get; private set; }

        public float uvScale { get; private set; }
        public float normalIntensity { get; private set; }

        public float gloss { get; private set; }
        public float metallic { get; private set; }

        /// <summary>
        /// This is false from any public SetJointData call until LoadTextures finishes.
        /// </summary>
        [HideInInspector]
        public bool loaded;

        private void SetJointData(Texture2D albedo, Texture2D normal, JointSpecs jointSpecs, float width, int colorId, Color color, float uvScale, float normalIntensity, float gloss, float metallic)
        {
            // This overload is only called from LoadTextures. Because it runs synchronously, no
            // other code can see loaded as false here.
            loaded = false;

            this.albedo = albedo;
            this.normal = normal;
            this.jointspecs = jointSpecs;
            this.width = width;

            this.colorId = colorId;
            this.color = color;
            this.uvScale = uvScale;
            this.normalIntensity = normalIntensity;
            this.gloss = gloss;
            this.metallic = metallic;

            loaded = true;
        }

        public void SetJointData(string albedoPath, string normalPath, JointSpecs jointSpecs, float width, int colorId, int r, int g, int b, float uvScale, float normalIntensity, float gloss, float metallic, AssetBundleLoader loader)
        {
            loaded = false;

            // The casts avoid integer division, which would turn every channel below 255 into 0.
            // For example, 255, 128, 0 becomes (1, 0.502, 0), and alpha defaults to 1.
            Color color = new Color((float)r / 255, (float)g / 255, (float)b / 255);

            this.albedoPath = albedoPath;
            this.normalPath = normalPath;

            StartCoroutine(LoadTextures(loader, albedoPath, normalPath, jointSpecs, width, colorId, color, uvScale, normalIntensity, gloss, metallic));
        }

        public void SetJointData(string albedoPath, string normalPath, JointSpecs jointSpecs, float width, int colorId, Color color, float uvScale, float normalIntensity, float gloss, float metallic, AssetBundleLoader loader)
        {
            loaded = false;

            this.albedoPath = albedoPath;
            this.normalPath = normalPath;

            StartCoroutine(LoadTextures(loader, albedoPath, normalPath, jointSpecs, width, colorId, color, uvScale, normalIntensity, gloss, metallic));
        }

        /// <summary>
        /// Only row 0 is read. Columns 1 and 2 hold the albedo and normal paths, and columns 3 to 6
        /// hold uvScale, normalIntensity, gloss and metallic. Any other rows are ignored.
        /// </summary>
        public void SetJointData(DB.TableContainer table, JointSpecs jointSpecs, float width, int colorId, int r, int g, int b, AssetBundleLoader loader)
        {
            loaded = false;

            var uvScale = float.Parse(table[0][3]);
            var normalIntensity = float.Parse(table[0][4]);
            var gloss = float.Parse(table[0][5]);
            var metallic = float.Parse(table[0][6]);

            SetJointData(table[0][1], table[0][2], jointSpecs, width, colorId, r, g, b, uvScale, normalIntensity, gloss, metallic, loader);
        }

        private IEnumerator LoadTextures(AssetBundleLoader loader, string albedoPath, string normalPath, JointSpecs jointSpecs, float width, int colorId, Color color, float uvScale, float normalIntensity, float gloss, float metallic)
        {
            // The requests run as separate coroutines, so this coroutine does not wait for them.
            // Instead it polls GetTexture below.
            StartCoroutine(loader.RequestTexture(albedoPath));
            StartCoroutine(loader.RequestTexture(normalPath));            

            // Clearing both fields makes the loop wait for the textures at the new paths. One
            // texture may arrive a frame before the other.
            albedo = null; normal = null;
            // If a texture never becomes available, this loop keeps polling and loaded stays
            // false.
            while (albedo == null || normal == null)
            {
                if (albedo == null) albedo = loader.GetTexture(albedoPath);
                if (normal == null) normal = loader.GetTexture(normalPath);
                yield return null;
            }

            SetJointData(albedo, normal, jointSpecs, width, colorId, color, uvScale, normalIntensity, gloss, metallic);
            loaded = true;
        }


        public override string ToString()
        {
            string message = "Joint\n\n";
            message += "Albedo:\t\t" + albedo + "\n";
            message += "Normal:\t\t" + normal + "\n";
            message += "Width:\t\t" + width + "m\n";
            message += "rgbColor:\t\t" + (color.r * 255) + " " + (color.g * 255) + " " + (color.b * 255)  + "id: " + colorId + "\n";
            message += "uvScale:\t\t" + uvScale + "\n";
            message += "normalIntensity:\t" + normalIntensity + "\n";
            message += "gloss:\t\t" + gloss + "\n";
            message += "metallic:\t\t" + metallic + "\n";
            return message;
        }
    }
}
