/*
 * Applies the serialized render scale to the XR eye texture resolution once, when Start runs.
 */
using UnityEngine;
using UnityEngine.XR;

namespace VRStandardAssets.Examples
{
    public class ExampleRenderScale : MonoBehaviour
    {
        [SerializeField] private float m_RenderScale = 1f;

        private void Start()
        {
            XRSettings.eyeTextureResolutionScale = m_RenderScale;
        }
    }
}
