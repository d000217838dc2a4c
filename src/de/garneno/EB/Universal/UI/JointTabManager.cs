/*
 * Tab manager whose preview tiles are plain colours from a palette rather than product images. The
 * tiles are rebuilt on each call and keyed by the palette's ids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using de.garneno.EB.DB;
using de.garneno.EB.Enums;
using de.garneno.EB.DataStructures;

namespace de.garneno.EB.Universal.UI
{
    public class JointTabManager : TabManager
    {

        public virtual void CreateAllProductPreviews(ColorPallete colors)
        {
            // clean existing preview tiles
            foreach (KeyValuePair<int, GameObject> kv in previewTiles)
            {
                Destroy(kv.Value);
            }
            // Replacing the dictionary drops the destroyed tiles, so CreateProductPreview fills
            // fresh entries for the new palette.
            previewTiles = new Dictionary<int, GameObject>();

            foreach (KeyValuePair<int, Color> kv in colors.colors)
            {
                int id = kv.Key;
                CreateProductPreview(id, null);
                // Tiles are created without a sprite; the colour goes on the image tint, which
                // GetSelectedColor reads back.
                Image img = previewTiles[id].transform.Find("ProductMask/Image").GetComponent<Image>();
                img.color = kv.Value;
                if (id == SelectedId)
                {
                    previewTiles[id].GetComponent<PrevManager>().Select(true, true);
                }
            }
            // A selection the new palette has no tile for is cleared, so its first colour is chosen.
            if (!previewTiles.ContainsKey(SelectedId))
                SelectedId = -1;
        }

        public Color GetSelectedColor()
        {
            if(previewTiles.ContainsKey(SelectedId))
            {
                return previewTiles[SelectedId].transform.Find("ProductMask/Image").GetComponent<Image>().color;
            }

            // White is returned when nothing is selected or the selected id has no tile.
            return Color.white;
        }
    }
}
