// Stand-in for UnityEngine.LayerMask: a bit mask of layers; layer names as in a default Unity project
// (the host may name more through LayerMask.StandInSetLayerName).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        static LayerMask() { s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI"; }
        public static void StandInSetLayerName(int layer, string name) { s_names[layer] = name; }

        int m_Mask;
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static int NameToLayer(string layerName) { for (int i = 0; i < 32; i++) if (s_names[i] == layerName) return i; return -1; }
    }
}
