/*
 * Finds screen points of the horizon 50 degrees left and right of the camera's view and maps a
 * screen x to a yaw angle. All static members use the camera set in Awake, so this component must
 * have woken on a Camera object first.
 */
using UnityEngine;

namespace de.garneno.EB.Mobile.EARGLE
{
    public class Horizon : MonoBehaviour
    {
        private const int FIELDOFVIEW = 50;

        public static Vector2 leftHorizonPoints {  get { return CalculateHorizon(-FIELDOFVIEW); } }
        public static Vector2 rightHorizonPoints {  get { return CalculateHorizon(FIELDOFVIEW); } }
        private static Camera cam;

        private void Awake()
        {
            cam = GetComponent<Camera>();
        }

        public static float GetRotationFromVanishingPoint(Vector2 vanishingPoint)
        {
            // Horizontal fov is taken as vertical fov times aspect: fov 60 on 1920×1080 gives xFov
            // ≈ 106.7, and x = 1440 gives normedX 0.75, rot ≈ −53.3 + 80 = 26.7 degrees.
            float xFov = cam.fieldOfView * ((float)Screen.width / Screen.height);
            float normedX = vanishingPoint.x / Screen.width;
            float rot = -(xFov / 2) + (xFov * normedX);
            return rot;
        }

        private static Vector2 CalculateHorizon(int angle)
        {
            // Rotates forward about world up, pushes it 10000 units out and zeroes its height
            // before projecting; screen depth is then dropped.
            Vector3 forward = Quaternion.Euler(0, angle, 0) * cam.transform.forward;
            forward *= 10000;
            forward.Scale(new Vector3(1, 0, 1));
            Vector3 horizonPoint = cam.WorldToScreenPoint(forward);
            horizonPoint.Scale(new Vector3(1, 1, 0));
            return new Vector2(horizonPoint.x, horizonPoint.y);
        }

        private float[] CalculateFunctionThroughPoints(Vector3 point1, Vector3 point2)
        {
            float m = (point2.y - point1.y) / (point2.x - point1.x);
            float n = point1.y - (m * point1.x);
            return new float[2] { m, n };
        }

    }
}
