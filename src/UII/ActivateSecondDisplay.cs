using UnityEngine;

namespace UII
{
    ///<summary>
    /// Erm√∂glich den wechsel zwischen einem zweiten Monitor (zb. zum anzeigen einer Kuppel ansicht) oder dem Zweiten Screen der Kuppelkonsole
    ///</summary>
    public class ActivateSecondDisplay : MonoBehaviour
    {

        //Wenn wahr, benutze zweiten screen, ansonsten den auf der konsole
        public bool useSecondScreen;

        public Camera secondScreenCamera;
        public Canvas secondScreenBackgroundCanvas;
        public Canvas releaseControllCanvas;
        public Canvas takeoverControllCanvas;
        public Canvas[] infoScreenCanvas;


        /// <summary>
        /// Display index 1 is used only when a second display really exists and the option is set,
        /// otherwise index 0.
        /// </summary>
        public int operatorScreenId
        {
            get
            {
                return _useSecondScreen ? 1 : 0;
            }
        }

        private bool _useSecondScreen
        {
            get
            {
                // Falls back to the console screen when only one display is connected, even if
                // useSecondScreen is set.
                return Display.displays.Length > 1 && useSecondScreen;
            }
        }

        // Use this for initialization
        void Start()
        {
            ActivateOperatorDisplay();

        }

        // Update is called once per frame
        void Update()
        {

        }

        private void ActivateOperatorDisplay()
        {

            if (_useSecondScreen)
            {
                Debug.Log("Activate Operator Display");
                // Secondary displays show nothing until activated; this runs only after the
                // display count has been checked.
                Display.displays[1].Activate();
            }
            else
            {
                Debug.Log("dont use Operator Display");
            }



            //kleine konsole soll aussehen wie grosse konsole.
            foreach(var canvas in infoScreenCanvas)
            {
                canvas.targetDisplay = operatorScreenId;
            }

            // The camera and the background exist only for the second display, so they are
            // disabled when it is not used.
            secondScreenCamera.gameObject.SetActive(_useSecondScreen);
            secondScreenBackgroundCanvas.gameObject.SetActive(_useSecondScreen);

            releaseControllCanvas.targetDisplay = operatorScreenId;
            takeoverControllCanvas.targetDisplay = operatorScreenId;
        }
    }
}
