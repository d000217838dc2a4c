/*
 * Moves this canvas between two layouts: a world-space panel under vrParent that VRTK pointers can
 * use, and a screen-space overlay under screenParent shown on the operator display. The two switch
 * methods mirror each other, swapping which take-control canvas is active and whether the tab
 * sliders can be used. Start applies defaultController after Awake has cached the required
 * components.
 */
using UnityEngine;
using UnityEngine.UI;
using VRTK;
using System.Collections.Generic;

namespace UII{
    /// <summary>
    /// Wechselt die Controllerausgabe zwischen VR zu Screen.
    /// VR UI nur wegen Participant
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(VRTK_UICanvas))]
    [RequireComponent(typeof(CanvasScaler))]
    public class SwitchUI : MonoBehaviour
    {
        //O=VR , 1=Screen
        public enum ControllerType { VR, SCREEN };
        /// <summary>
        /// Applied only in screen mode, as the CanvasScaler scale factor.
        /// </summary>
        public float uiScaleFactor = 0.28f; //UI Scale Factor im Operatornext display

        public ControllerType defaultController = ControllerType.VR;
        public ActivateSecondDisplay secondScreenController;

        //VR Settings
        [Header("Vr Settings")]
        public Transform vrParent;
        /// <summary>
        /// Shown while the UI is on the screen and hidden in VR; screenTakeControllCanvas does the
        /// opposite.
        /// </summary>
        public GameObject vrTakeControllCanvas;
        /// <summary>
        /// Local position, Euler rotation, scale and size applied under vrParent each time the UI
        /// returns to VR.
        /// </summary>
        public Vector3 vrPosition;
        public Vector3 vrRotation;
        public Vector3 vrScale;
        public Vector2 vrWidthHeight;

        //Screen Settings
        [Header("Screen Settings")]
        public Transform screenParent;
        public GameObject screenTakeControllCanvas;
        /// <summary>
        /// In screen mode the handles are hidden with alpha 0 and lose input; the sliders lose
        /// input but keep their alpha.
        /// </summary>
        public List<CanvasGroup> tabSliderHandles;
        public List<CanvasGroup> tabSlider;

        //States
        private RectTransform rect;
        private VRTK_UICanvas vrCanvas;
        private CanvasScaler uiScaler;
        private Canvas canvas;

        private void Awake()
        {
            rect = GetComponent<RectTransform>();
            canvas = GetComponent<Canvas>();
            vrCanvas = GetComponent<VRTK_UICanvas>();
            uiScaler = GetComponent<CanvasScaler>();
        }

        void Start()
        {
            switch (defaultController)
            {
                case ControllerType.VR:
                    SwitchUIToVR();
                    break;
                case ControllerType.SCREEN:
                    SwitchUIToScreen();
                    break;
            }
        }

        /// <summary>
        /// Wird zusätzlich als OnClick Event auf dem FingerRoot Objekt verlinkt
        /// </summary>
        public void SwitchUIToScreen()
        {
            Debug.Log("Switch UI to screen");
            screenTakeControllCanvas.SetActive(false);
            vrTakeControllCanvas.SetActive(true);
            transform.parent = screenParent;

            // VRTK pointer interaction with the canvas is switched off while it is on the screen;
            // SwitchUIToVR turns it back on as its last step.
            vrCanvas.enabled = false;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.targetDisplay = secondScreenController.operatorScreenId;

            uiScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With matchWidthOrHeight at 1, only height counts, so the UI scales by screen height
            // over 5000: a 1080-pixel screen gives 0.216, and the width of 0 plays no part.
            uiScaler.referenceResolution = new Vector2(0, 5000);
            uiScaler.matchWidthOrHeight = 1;
            uiScaler.scaleFactor = uiScaleFactor;

            foreach (CanvasGroup slider in tabSliderHandles)
            {
                slider.blocksRaycasts = false;
                slider.interactable = false;
                slider.alpha = 0;
            }

            foreach (CanvasGroup slider in tabSlider)
            {
                slider.blocksRaycasts = false;
                slider.interactable = false;
            }
        }

        /// <summary>
        /// Will zusätzlich als OnClick Event auf dem FingerRoot Objekt verlinkt
        /// </summary>
        public void SwitchUIToVR()
        {
            Debug.Log("Switch UI to VR");

            screenTakeControllCanvas.SetActive(true);
            vrTakeControllCanvas.SetActive(false);
            // The canvas is reparented first, so the local position, rotation, scale and size
            // below are relative to vrParent.
            transform.parent = vrParent;
            rect.localScale = vrScale;
            rect.localPosition = vrPosition;
            rect.localEulerAngles = vrRotation;
            rect.sizeDelta = vrWidthHeight;
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.targetDisplay = 0;
            foreach (CanvasGroup slider in tabSliderHandles)
            {
                slider.blocksRaycasts = true;
                slider.interactable = true;
                slider.alpha = 1;
            }

            foreach (CanvasGroup slider in tabSlider)
            {
                slider.blocksRaycasts = true;
                slider.interactable = true;
            }

            vrCanvas.enabled = true;
        }
    } // end of public class SwitchUI : MonoBehaviour

}
