using UnityEngine;

namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Sits on the ground of an AR system and keeps the centre of the floor's fade-out under the
    /// camera that looks at it: every frame the camera's position, dropped onto the ground, goes to
    /// the ground material as _FadePosition. EARGLECam sets cam to the camera of the selected photo.
    /// </summary>
    public class fadePosition : MonoBehaviour
    {
        public Camera cam;

        private Renderer groundRenderer;

        private void Awake()
        {
            groundRenderer = GetComponent<Renderer>();
        }

        private void LateUpdate()
        {
            if (cam == null || groundRenderer == null)
                return;
            Vector3 camPosition = cam.transform.position;
            Vector3 onGround = new Vector3(camPosition.x, transform.position.y, camPosition.z);
            groundRenderer.material.SetVector("_FadePosition", new Vector4(onGround.x, onGround.y, onGround.z, 1f));
        }
    }
}
