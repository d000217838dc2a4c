/*
 * Holds a product's catalogue data, parsed from strings, together with a preview sprite.
 * SetProductInfo parses the id, price and package area and maps the brightness text to
 * TileBrightness. It then starts LoadPreview, which requests the sprite from the AssetBundleLoader
 * and polls every frame until it arrives.
 */
using de.garneno.ABL;
using de.garneno.EB.Enums;
using System.Collections;
using UnityEngine;

namespace de.garneno.EB.DataStructures
{
    public class ProductInfo : MonoBehaviour
    {
        public int id { get; private set; }
        public string name { get; private set; }
        public float price { get; private set; }
        public string description { get; private set; }
        public float packageArea { get; private set; }
        public string manufacturProductId { get; private set; }
        public string internProductId { get; private set; }
        public TileBrightness brightness { get; private set; }
        public Sprite previewAlbedo { get; private set; }

        public void SetProductInfo(string id, string name, string price, string description, string packageArea, string manufacturProductId, string internProductId, string brightness, string previewAlbedoResPath, AssetBundleLoader loader)
        {
            // Parse throws on text that is not a number, and the fields already set stay set.
            // Because the id is parsed first, a bad id leaves every field unchanged.
            this.id = int.Parse(id);
            this.name = name;
            this.price = float.Parse(price);
            this.description = description;
            this.packageArea = float.Parse(packageArea);
            this.manufacturProductId = manufacturProductId;
            this.internProductId = internProductId;
            try
            {
                // The text is upper-cased before a case-sensitive Enum.Parse, so it can only match
                // members whose names are all upper-case.
                this.brightness = (TileBrightness)System.Enum.Parse(typeof(TileBrightness), brightness.ToUpper());
            }
            catch(System.ArgumentException ae)
            {
                // An unknown value is only logged. Brightness keeps its previous value, which is
                // the enum's zero value on a new object, and the preview still loads.
                Debug.LogError("'" + brightness + "' is an unknown brightness type and not listed in TileBrightness Enum! Original Error: " + ae.Message);
            }

            StartCoroutine(LoadPreview(loader, previewAlbedoResPath));
        }

        public override string ToString()
        {
            string message = string.Empty;
            message += name + "id:\t" + id + "\n\n";
            message += "Price:\t\t" + price + "€\n";
            message += "Descripition:\t" + description + "\n";
            message += "PackageArea:\t" + packageArea + "m^2\n";
            message += "ManufacturProductId:\t" + manufacturProductId + "\n";
            message += "internProductId:\t" + internProductId + "\n";
            // Brightness is lower-cased for display only, and the stored enum value is unchanged.
            message += "brightness:\t" + brightness.ToString().ToLower() + "\n";
            message += "previewAlbedo:\t" + previewAlbedo;
            return message;
        }

        private IEnumerator LoadPreview(AssetBundleLoader loader, string previewAlbedoPath)
        {
            loader.RequestSprite(previewAlbedoPath);
            Debug.Log("RequestSprite(" + previewAlbedoPath + ")");
            // A log line is written every frame while the sprite is missing, so a sprite that
            // never arrives keeps logging until the coroutine stops.
            while ((previewAlbedo = loader.GetSprite(previewAlbedoPath)) == null)
            {
                Debug.Log(name + " not yet loaded!");
                yield return null;
            }
        }
    }
}
