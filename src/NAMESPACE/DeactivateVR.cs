using UnityEngine;



namespace NAMESPACE
{
    public class DeactivateVR : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Set every frame so that it stays off even if something else turns the device view
            // back on.
            UnityEngine.XR.XRSettings.showDeviceView = false;
        }
    }
}
