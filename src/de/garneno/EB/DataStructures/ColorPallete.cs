/*
 * Builds a lookup from an integer color id to an opaque Unity Color. Each table row gives the id
 * and the red, green and blue values as 0–255 text in columns 0 to 3, so a row of 255, 128, 0
 * becomes roughly (1, 0.502, 0, 1).
 */
using System.Collections.Generic;
using UnityEngine;
using de.garneno.EB.DB;

namespace de.garneno.EB.DataStructures {

    public class ColorPallete
    {
        public Dictionary<int, Color> colors { get; private set; }

        public ColorPallete(TableContainer table)
        {
            colors = new Dictionary<int, Color>();
            for (int i = 0; i < table.rowCount; i++)
            {
                Color color = new Color(float.Parse(table[i][1]) / 255, 
                                        float.Parse(table[i][2]) / 255,
                                        float.Parse(table[i][3]) / 255, 
                                        1);
                // If two rows share an id, the later row overwrites the earlier one. Text that is
                // not a number makes Parse throw.
                colors[int.Parse(table[i][0])] = color;
            }
        }
    }
}
