// Stand-in for VRTK 3 VRTK_UICanvas and VRTK_ObjectAppearance: a plain marker component, and hiding renderers.
using System.Collections.Generic;
using UnityEngine;

namespace VRTK
{
    /// <summary>Marks a world-space canvas as usable by VRTK pointers; the stand-in only keeps enabled.</summary>
    public partial class VRTK_UICanvas : MonoBehaviour
    {
    }

    public static partial class VRTK_ObjectAppearance
    {
        /// <summary>Disables every renderer under model, except those under ignoredModel.</summary>
        public static void SetRendererHidden(GameObject model, GameObject ignoredModel = null)
        {
            ToggleRenderer(false, model, ignoredModel);
        }

        private static void ToggleRenderer(bool state, GameObject model, GameObject ignoredModel)
        {
            if (model == null) return;
            var ignored = new List<Renderer>(ignoredModel != null ? ignoredModel.GetComponentsInChildren<Renderer>(true) : new Renderer[0]);
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
                if (!ignored.Contains(renderer))
                    renderer.enabled = state;
        }
    }
}
