/*
 * Holds the shader values of one floor tile on a Unity component and ties them to texture arrays
 * in an asset bundle. The values arrive either typed or as the 18 strings of a
 * GetAllShaderparameter row, which are parsed and passed on to the typed SetTileData. bundlePath
 * set there is then used by the Load methods, which start a request coroutine on the
 * AssetBundleLoader, and by the Get methods, which ask the loader for the array keyed by
 * bundlePath plus a suffix from TextureNamingHelper. So SetTileData must run before any Load or
 * Get call.
 */
using System;
using UnityEngine;
using de.garneno.ABL;
using de.garneno.EB.DB;
using de.garneno.EB.Enums;

namespace de.garneno.EB.DataStructures
{
    /// <summary>
    /// Builds the key a texture array is looked up by, e.g. bundle tiles/oak with the normal suffix
    /// gives tiles/oak-nrm.
    /// </summary>
    public static class TextureNamingHelper
    {
        public const string albedoIdentifier = "albedo";
        public const string normalIdentifier = "nrm";
        public const string specularIdentifier = "spec";

        public static string GetArrayPath(string bundlePath, string texIdentifier)
        {
            return bundlePath + "-" + texIdentifier;
        }
    }
    public class TileData:MonoBehaviour
    {
        public int id {
            get;
            private set;
        }
        public string bundlePath {
            get;
            private set;
        }
        public BevelType bevelType {
            get;
            private set;
        }
        public float normalIntensity {
            get;
            private set;
        }
        public float phaseIntensity {
            get;
            private set;
        }
        public float gloss {
            get;
            private set;
        }
        public float glossMap {
            get;
            private set;
        }
        public int tileCount {
            get;
            private set;
        }
        public float metallic {
            get;
            private set;
        }
        public Vector2 tileDimension {
            get;
            private set;
        }
        public Vector2 bevelDimension {
            get;
            private set;
        }
        public Vector2 textureSize {
            get;
            private set;
        }
        public Color avgColor {
            get;
            private set;
        }

        /// <summary>
        /// All properties have private setters, so the SetTileData overloads are the only way to
        /// fill them; this one stores each value as given.
        /// </summary>
        public void SetTileData(
            int id,
            string bundlePath,
            int tileCount,
            float metallic,
            Vector2 tileDimension,
            Vector2 bevelDimension,
            BevelType bevelType,
            float normalIntensity,
            float phaseIntensity,
            float gloss,
            float glossMap,
            Vector2 textureSize,
            Color avgColor)
        {
            this.id = id;
            this.bundlePath = bundlePath;
            this.bevelType = bevelType;
            this.normalIntensity = normalIntensity;
            this.phaseIntensity = phaseIntensity;
            this.gloss = gloss;
            this.glossMap = glossMap;
            this.tileCount = tileCount;
            this.metallic = metallic;
            this.tileDimension = tileDimension;
            this.bevelDimension = bevelDimension;
            this.textureSize = textureSize;
            this.avgColor = avgColor;
        }

        /// <summary>
        /// Takes values [0][0] to [0][17] of the container in order and hands them to the string
        /// overload by position, so the first row must hold at least 18 values in the column order
        /// of DBCalls.GetAllShaderparameter.
        /// </summary>
        public void SetTileData(TableContainer shaderparameterRow)
        {
            SetTileData(shaderparameterRow[0][0],
                        shaderparameterRow[0][1],
                        shaderparameterRow[0][2],
                        shaderparameterRow[0][3],
                        shaderparameterRow[0][4],
                        shaderparameterRow[0][5],
                        shaderparameterRow[0][6],
                        shaderparameterRow[0][7],
                        shaderparameterRow[0][8],
                        shaderparameterRow[0][9],
                        shaderparameterRow[0][10],
                        shaderparameterRow[0][11],
                        shaderparameterRow[0][12],
                        shaderparameterRow[0][13],
                        shaderparameterRow[0][14],
                        shaderparameterRow[0][15],
                        shaderparameterRow[0][16],
                        shaderparameterRow[0][17]);
        }

        public void SetTileData(
            string id,
            string bundlePath,
            string bevelType,
            string phaseIntensity,
            string normalIntensity,
            string gloss,
            string glossMap,
            string metallic,
            string tileCount,
            string length,
            string width,
            string bevelCrosswise,
            string bevelLengthwise,
            string textureSizeLength,
            string textureSizeWidth,
            string avgColorR,
            string avgColorG,
            string avgColorB
            )
        {
            // int.Parse and float.Parse throw FormatException on text that is not a number,
            // including the empty string DBConnection writes for NULL columns.
            int idInt = int.Parse(id);
            int tileCountInt = int.Parse(tileCount);
            float metallicFloat = float.Parse(metallic);
            // Width goes to x and length to y, e.g. width 20 and length 120 give (20, 120).
            Vector2 tileDimensionVector = new Vector2(float.Parse(width),float.Parse(length));
            // The text must be a BevelType member name with matching case, or a number, or
            // Enum.Parse throws.
            BevelType bevelTypeValue = (BevelType)Enum.Parse(typeof(BevelType), bevelType);
            // bevelCrosswise goes to x and bevelLengthwise to y.
            Vector2 bevelVector = new Vector2(float.Parse(bevelCrosswise), float.Parse(bevelLengthwise));
            float normalIntensityFloat = float.Parse(normalIntensity);
            float phaseIntensityFloat = float.Parse(phaseIntensity);
            float glossFloat = float.Parse(gloss);
            float glossMapFloat = float.Parse(glossMap);
            // Channels stored as 0 to 255 become 0 to 1, e.g. 128 gives 128/255, about 0.502; the
            // three-argument Color constructor leaves alpha at 1.
            Color avgColorValue = new Color((((float)int.Parse(avgColorR))/255), (((float)int.Parse(avgColorG)) / 255), (((float)int.Parse(avgColorB)) / 255));
            // Width to x and length to y, the same order as the tile dimension.
            Vector2 textureSizeVector = new Vector2(float.Parse(textureSizeWidth), float.Parse(textureSizeLength));
            SetTileData(idInt,
                bundlePath,
                tileCountInt,
                metallicFloat,
                tileDimensionVector,
                bevelVector,
                bevelTypeValue,
                normalIntensityFloat,
                phaseIntensityFloat,
                glossFloat,
                glossMapFloat,
                textureSizeVector,
                avgColorValue);
        }

        private Texture2DArray GetTextureArray(AssetBundleLoader loader,string texIdentifier)
        {
            return loader.GetTextureArray(TextureNamingHelper.GetArrayPath(bundlePath,texIdentifier));
        }
        public void LoadAlbedos(AssetBundleLoader loader)
        {
            // Only starts the loader's request coroutine on this component; the array is read
            // later with GetAlbedos, and the coroutine stops if this GameObject is deactivated or
            // the component destroyed.
            StartCoroutine(loader.RequestTextureArray(bundlePath, TextureNamingHelper.albedoIdentifier));
            return;
        }
        public void LoadNormals(AssetBundleLoader loader)
        {
            StartCoroutine(loader.RequestTextureArray(bundlePath, TextureNamingHelper.normalIdentifier));
            return;
        }
        public void LoadSpeculars(AssetBundleLoader loader)
        {
            StartCoroutine(loader.RequestTextureArray(bundlePath, TextureNamingHelper.specularIdentifier));
            return;
        }
        public Texture2DArray GetAlbedos(AssetBundleLoader loader)
        {
            return GetTextureArray(loader, TextureNamingHelper.albedoIdentifier);
        }
        public Texture2DArray GetNormals(AssetBundleLoader loader)
        {
            return GetTextureArray(loader, TextureNamingHelper.normalIdentifier);
        }
        public Texture2DArray GetSpeculars(AssetBundleLoader loader)
        {
            return GetTextureArray(loader, TextureNamingHelper.specularIdentifier);
        }

        public override string ToString()
        {
            string outString = "Tile\n\n";
            outString += "ID:\t\t" + id + "\n";
            outString += "BundlePath:\t" + bundlePath + "\n";
            outString += "BevelType:\t" + bevelType + "\n";
            outString += "NormalIntensity:\t" + normalIntensity + "\n";
            outString += "PhaseIntensity:\t" + phaseIntensity + "\n";
            outString += "Gloss:\t\t" + gloss + "\n";
            outString += "GlossMap:\t\t" + glossMap + "\n";
            outString += "TileCount:\t\t" + tileCount + "\n";
            outString += "MetallicFactor:\t" + metallic + "\n";
            outString += "TileDimension:\t(" + tileDimension.x + "/" + tileDimension.y + ")\n";
            outString += "BevelDimension:\t(" + bevelDimension.x + "/" + bevelDimension.y + ")\n";
            outString += "TextureSize:\t(" + textureSize.x + "/" + textureSize.y + ")\n";
            outString += "Avg Color:\t\t(" + avgColor.r + ", " + avgColor.g + ", " + avgColor.b + ")\n";

            return outString;
        }

        /// <summary>
        /// Two tiles count as equal when their ids match, whatever their other values;
        /// UserPatternSelection.EqualsExceptForRotation relies on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TileData && ((TileData)obj).id == this.id;
        }
    }
}
