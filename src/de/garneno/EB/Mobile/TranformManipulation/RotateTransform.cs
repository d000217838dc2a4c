using UnityEngine;

namespace de.garneno.EB.Mobile.TranformManipulation
{
    /// <summary>
    /// Turns its transform about a local axis at a steady speed.
    /// </summary>
    public class RotateTransform : MonoBehaviour
    {
        public Vector3 axis = Vector3.up;
        public float degreesPerSecond = 10f;

        private void Update()
        {
            transform.localRotation = transform.localRotation * Quaternion.AngleAxis(degreesPerSecond * Time.deltaTime, axis);
        }
    }
}
