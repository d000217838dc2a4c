/*
 * Switches between the live AR camera and a pair of cameras, simpleARCamera and floorCam, which
 * are always posed together, and drives the gallery overlay. ActivateEargleCam can take pose and
 * viewport from a ScreenshotWorker and waits until every catalog material tab has loaded. It then
 * enables the simple camera and, in low quality mode, copies the floor camera's image into a
 * texture on the gallery material before toggling the gallery and setting Activated.
 * DeactivateEargleCam switches back at once. Static helpers convert between vertical field of
 * view, horizontal field of view and aspect ratio.
 */
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Mobile.Quality;
using de.garneno.EB.Universal.PSM;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace de.garneno.EB.Mobile.EARGLE
{
    /// <summary>
    /// sets cams and overlay data from in Inspector
    /// gets shader manager from universal system
    /// </summary>
    public class EARGLECam : MonoBehaviour
    {
        /// <summary>
        /// device camera with which the app is operated
        /// </summary>
        public Camera arCamera;

        public Transform selectedGround;

        public PatternShaderManager dummyGround;

        public Camera simpleARCamera;

        public Camera floorCam;

        /// <summary>
        /// is not assigned in Inspector but at the scene startup
        /// </summary>
        public Universal.UI.CatalogManager catalogManager;

        public UnityEngine.UI.Image galleryForeground;

        public UnityEngine.UI.Image galleryBackground;

        /// <summary>
        /// Set only at the end of ActivateEargleCam and in DeactivateEargleCam, so Activated turns
        /// true only after all waiting and copying is done.
        /// </summary>
        private bool activated;

        public bool Activated
        {
            get => activated;
        }

        /// <summary>
        /// Created in Awake only in low quality mode, where it becomes floorCam's render target.
        /// </summary>
        private RenderTexture staticFloorTexture;

        /// <summary>
        /// True while CopyRenderTextureToStaticFloor is copying; ActivateEargleCam waits on it.
        /// </summary>
        private bool activeCopying;

        /// <summary>
        /// Copy of the floor image that is bound as "_FloorTex" on the gallery foreground material;
        /// each new copy destroys and replaces it.
        /// </summary>
        private Texture2D floorTex;

        private RenderTexture currentRT;

        /// <summary>
        /// False until the first copy succeeds; it decides whether activation marks the shader as
        /// outdated and renders a new floor texture.
        /// </summary>
        private bool wasRendered;

        private void Awake()
        {
            catalogManager = FindObjectOfType<Universal.UI.CatalogManager>();

            if (QualityMode.mode == QualityMode.Mode.lowQuality)
            {
                // Screen-sized with a 24-bit depth buffer, sized once in Awake.
                staticFloorTexture = new RenderTexture(Screen.width, Screen.height, 24);

                floorCam.targetTexture = staticFloorTexture;
            }
            // Serializes a scene camera's viewport to bytes and rebuilds it, then logs whether
            // both compare equal along with their string forms.
            CamViewport viewport = new CamViewport(FindObjectOfType<Camera>());
            CamViewport roundTrip = new CamViewport(viewport.GetBytes());
            Debug.Log("CVP: are equal: " + viewport.Equals(roundTrip));

            Debug.Log("CVP:\n" + viewport.ToString());
            Debug.Log("CVP:\n" + roundTrip.ToString());
        }

        private void Update()
        {

        }

        /// <summary>
        /// depending on parameter activates or deactivates an eargle cam in this object
        /// </summary>
        /// <param name="activate"></param>
        /// <returns></returns>
        public IEnumerator ActivateEargleCam(bool activate, ScreenshotWorker worker = null)
        {
            Debug.Log((activate ? "activate" : "deactivate")+" EargleCam: "+this.name);

            // A worker supplies the pose and viewport to reproduce, and the floor camera is handed
            // to the selected ground's fadePosition component.
            if (worker != null)
            {
                SetCamAttitude(worker.camRotation, worker.camHeight);
                SetCamViewPort(worker.camParas);

                selectedGround.GetComponent<fadePosition>().cam = floorCam;
            }

            //synchonized switching between caminstances
            Debug.Log(catalogManager.curShaderManager.transform.parent+" -> "+dummyGround.transform.parent);
            // Only when activating, waits for each tab to be either ready or active, and for an
            // active tab also for its selected product to be loaded, so the switch happens with
            // complete content.
            foreach (Universal.UI.MaterialTabManager materialTabMgr in catalogManager.materialTabs)
            {
                while (activate && !(materialTabMgr.ReadyLoaded || materialTabMgr.Active))
                {
                    yield return null;
                }
                while (activate && materialTabMgr.Active && !materialTabMgr.SelectedProductReadyLoaded())
                {
                    yield return null;
                }
            }

            // Before the first render, the catalog's shader state is marked outdated.
            if (activate && !wasRendered)
            {
                catalogManager.shaderUpToDate = false;
            }

            simpleARCamera.enabled = activate;
            if (activate)
            {
                if (worker != null)
                {
                    worker.ViewResult();
                }
                // StartCoroutine runs the copy to its first yield at once, so activeCopying is
                // already true when the wait below begins. Outside low quality mode it never
                // becomes true, and there is no wait. A new texture is made only on the first
                // activation.
                StartCoroutine(CopyRenderTextureToStaticFloor(!wasRendered));
                while (activeCopying)
                {
                    Debug.Log("Wait for copy");
                    yield return null;
                }
            }

            // The gallery is toggled last, after the cameras and the floor texture are ready.
            PhotoTabManager gallery = FindObjectOfType<PhotoTabManager>();

            gallery.ActivateGallery(activate);

            activated = activate;
        }

        public void DeactivateEargleCam()
        {

            Debug.Log("EARGLECam: DEACTIVATE");
            galleryForeground.enabled = false;
            // The true argument includes images on inactive child objects, so they are disabled as
            // well.
            foreach (Image image in galleryForeground.GetComponentsInChildren<Image>(true))
            {
                image.enabled = false;
            }
            galleryBackground.enabled = false;
            arCamera.enabled = true;
            simpleARCamera.enabled = false;

            activated = false;
        }

        /// <summary>
        /// Only the height changes; rotation is kept, unlike in SetCamAttitude.
        /// </summary>
        public void SetCamHeight(float height)
        {
            foreach (Camera cam in new Camera[] { simpleARCamera, floorCam })
            {
                cam.transform.localPosition = new Vector3(0, height, 0);
            }
        }

        /// <summary>
        /// In low quality mode, waits until the end of the next frame, then renders floorCam into
        /// its render texture and reads it into floorTex. With newTexture false, the existing
        /// floorTex is reused. In other modes it does nothing.
        /// </summary>
        public IEnumerator CopyRenderTextureToStaticFloor(bool newTexture = true)
        {
            if (QualityMode.mode == QualityMode.Mode.lowQuality)
            {
                
                    activeCopying = true;

                yield return null;
                // Waiting for the end of the frame lets that frame's rendering finish before
                // pixels are read.
                yield return new WaitForEndOfFrame();


                try
                {
                    currentRT = null;
                    if (newTexture)
                    {
                        // The previous texture is destroyed before a new one is made, so repeated
                        // copies do not pile up textures.
                        Destroy(floorTex);
                        floorTex = null;

                        // ReadPixels reads from RenderTexture.active, so the floor target is made
                        // active for the read and the previous one is restored afterwards.
                        currentRT = RenderTexture.active;
                        RenderTexture.active = floorCam.targetTexture;                        
                        floorCam.Render();
                        floorTex = new Texture2D(floorCam.targetTexture.width, floorCam.targetTexture.height);
                        floorTex.ReadPixels(new Rect(0, 0, floorCam.targetTexture.width, floorCam.targetTexture.height), 0, 0);
                        floorTex.Apply();
                        RenderTexture.active = currentRT;
                    }
                    galleryForeground.material.SetTexture("_FloorTex", floorTex);
                    activeCopying = false;
                    wasRendered = true;
                    Debug.Log("Rendered ARSystem " + floorCam.transform.parent.name + " at cam pos: " + floorCam.transform.localPosition + " angle: " + floorCam.transform.rotation.eulerAngles);
                }
                catch (System.Exception ex)
                {
                    // Reset on failure so that ActivateEargleCam does not wait forever; the
                    // exception is then thrown again.
                    activeCopying = false;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// sets rotation and height of cam
        /// </summary>
        private void SetCamAttitude(Quaternion rotation, float height)
        {
            // Both cameras get the same local pose, so their images line up.
            foreach (Camera cam in new Camera[] { simpleARCamera, floorCam })
            {
                cam.transform.localPosition = new Vector3(0, height, 0);
                cam.transform.localRotation = rotation;
            }
        }

        private void SetCamViewPort(CamViewport camParas)
        {

            foreach (Camera cam in new Camera[] { simpleARCamera, floorCam })
            {
                cam.fieldOfView = camParas.fov;
                cam.aspect = camParas.aspect;
                cam.rect = camParas.rect;
                cam.stereoSeparation = camParas.stereoSeperation;
                cam.stereoConvergence = camParas.stereoConvergence;
                cam.depth = camParas.depth;
                // Setting projectionMatrix makes the camera use this matrix instead of one
                // computed from field of view and aspect.
                cam.projectionMatrix = camParas.projectionMatrix;
            }
        }

        /// <summary>
        /// returns Vuforias camera's FOV
        /// </summary>
        public static UnityEngine.Vector2 GetVuforiaFOV()
        {
            // The field of view comes in radians per axis and is converted to degrees.
            return Vuforia.CameraDevice.Instance.GetCameraFieldOfViewRads() * Mathf.Rad2Deg;
        }

        public static UnityEngine.Vector2 GetFOVof(Camera cam)
        {
            float fovRad = cam.fieldOfView * Mathf.Deg2Rad;
            // Horizontal field of view from vertical is 2·atan(tan(v/2)·aspect). For 60° and
            // aspect 16/9: tan 30° ≈ 0.577, times 1.778 ≈ 1.026, atan ≈ 45.7°, giving about 91.5°.
            float fovXRad = 2 * Mathf.Atan(Mathf.Tan(fovRad / 2) * cam.aspect);
            float fovXDeg = Mathf.Rad2Deg * fovXRad;

            // Returns horizontal first, vertical second.
            return new Vector2(fovXDeg, cam.fieldOfView);
        }

        /// <summary>
        /// return aspect ration of cam depending on its FOV
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        public static float GetAspectRationFromFOV(Vector2 fov)
        {
            // Uses the tangents of the half angles, so this is the inverse of GetFOVof.
            return Mathf.Tan(fov.x * Mathf.Deg2Rad / 2) / Mathf.Tan(fov.y * Mathf.Deg2Rad / 2);
        }
    }
}
