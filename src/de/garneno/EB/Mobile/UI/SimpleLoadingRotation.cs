using UnityEngine;

namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Loading sign that turns clockwise while rotate is set, rps turns per second. Its CanvasGroup
    /// shows and hides it.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class SimpleLoadingRotation : MonoBehaviour
    {
        public bool rotate;
        [Tooltip("Rotations per second")]
        public float rps = 1f;

        private void Update()
        {
            if (rotate)
            {
                transform.localRotation = transform.localRotation * Quaternion.Euler(0f, 0f, -360f * rps * Time.deltaTime);
            }
        }
    }
}
