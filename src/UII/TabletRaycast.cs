using UnityEngine;
using VRTK;

namespace UII
{
    public class TabletRaycast : VRTK_CustomRaycast
    {
        public GameObject finger;    // Tablerider-Finger object

        //Advanced child class of the custom raycast that allows customising the information returned in the handling class.
        public override bool CustomRaycast(Ray ray, out RaycastHit hitData, float length = Mathf.Infinity)
        {
            Transform root = finger.transform.Find("FingerRoot");
            Transform fingerBone = finger.transform.Find("Finger");

            // The incoming ray and length are ignored; the cast always starts at FingerRoot along
            // its forward.
            ray = new Ray(root.position, root.forward);

            // Reach is twice the Finger's local y scale, so 0.05 gives 0.1.
            return Physics.Raycast(ray, out hitData, fingerBone.localScale.y * 2, ~layersToIgnore, triggerInteraction);
        }
    }
}
