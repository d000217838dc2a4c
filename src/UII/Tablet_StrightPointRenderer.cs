/*
 * Overrides the VRTK straight pointer's appearance so the tracer lies along the finger bone and
 * the cursor sits where the finger raycast hits, then applies the usual cursor rotation and
 * distance scaling. It needs customRaycast to be a TabletRaycast and the finger to have children
 * named FingerRoot, Finger and "TouchCollider (Fingertip)".
 */
using UnityEngine;
using VRTK;

namespace UII
{
    /// <summary>
    /// Verändert die Renderung der Laserpointervisualisierung.
    /// Ist zu benutzen auf PointerLaser-Object -- Typ "Straight"
    /// </summary>
    public class Tablet_StrightPointRenderer: VRTK.VRTK_StraightPointerRenderer
    {
        protected override void SetPointerAppearance(float tracerLength)
        {
            if (actualContainer)
            {
                // An explicit cast, so any other raycast type throws InvalidCastException here.
                TabletRaycast rayCast = (TabletRaycast)customRaycast;

                Transform root = rayCast.finger.transform.Find("FingerRoot");
                Transform fingerBone = rayCast.finger.transform.Find("Finger");
                Transform endCollider = rayCast.finger.transform.Find("TouchCollider (Fingertip)");

                actualTracer.transform.up = fingerBone.up;
                // Twice the bone's y scale, the same length TabletRaycast uses as its ray
                // distance.
                actualTracer.transform.localScale = Vector3.Scale(fingerBone.localScale, new Vector3(1, 2, 1));

                actualTracer.transform.position = fingerBone.position;
                actualCursor.transform.localScale = endCollider.localScale;

                RaycastHit rayCastHit = new RaycastHit();
                // TabletRaycast builds its own ray from FingerRoot and does not use the one passed
                // in; if nothing is hit, the default hit point is the zero vector.
                rayCast.CustomRaycast(new Ray(), out rayCastHit, float.PositiveInfinity);
                actualCursor.transform.position = rayCastHit.point;

                // Save origin
                Transform origin = GetOrigin(true);

                //Calculate cursor size
                var scalFac = 1.05f;
                // A cursor with lossy scale (0.02, 0.02, 0.02) gives (0.021, 0.021, 0.021).
                ScaleObjectInteractor(actualCursor.transform.lossyScale * scalFac);

                if (destinationHit.transform)
                {
                    if (cursorMatchTargetRotation)
                    {
                        actualCursor.transform.forward = -destinationHit.normal;
                    }

                    if (cursorDistanceRescale)
                    {
                        var distance = Vector3.Distance(destinationHit.point, origin.position);
                        // Vector3.Min caps each axis separately at maximumCursorScale.
                        actualCursor.transform.localScale = Vector3.Min(cursorOriginalScale * distance, maximumCursorScale);
                    }
                }
                else
                {
                    if (cursorMatchTargetRotation)
                    {
                        actualCursor.transform.forward = origin.forward;
                    }

                    if (cursorDistanceRescale)
                    {
                        actualCursor.transform.localScale = Vector3.Min(cursorOriginalScale * tracerLength, maximumCursorScale);
                    }
                }

                ToggleRenderer(controllingPointer.IsPointerActive(), false);

                UpdateDependencies(actualCursor.transform.position);
            }
        }
    }
}
