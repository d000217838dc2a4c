using UnityEngine;
using UnityEngine.EventSystems;
using de.garneno.EB.Universal.UI;

namespace de.garneno.EB.Mobile.TranformManipulation
{
    /// <summary>
    /// A dial the user turns by pressing and dragging around its centre, as the laying-direction
    /// joystick. CurRotation is the angle in degrees, 0 pointing up and growing clockwise, in
    /// [0, 360). The needle follows the finger; StateChanged is raised once on release when the
    /// angle changed during the press.
    /// </summary>
    public class AngleInput : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [Tooltip("Turned to show the angle; a child of this object")]
        public RectTransform needle;

        private float curRotation;
        private float rotationAtPress;
        private bool pressed;

        public event StateChangedEvent StateChanged;

        public float CurRotation
        {
            get
            {
                return curRotation;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pressed = true;
            rotationAtPress = curRotation;
            RotateToPointer(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (pressed)
                RotateToPointer(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!pressed)
                return;
            RotateToPointer(eventData);
            pressed = false;
            if (curRotation != rotationAtPress)
                OnStateChanged(new StateChangedEventArgs(false));
        }

        /// <summary>
        /// Sets angle and needle without raising StateChanged, as when a stored selection is shown.
        /// </summary>
        public void HardSetNeedle(float angle)
        {
            curRotation = NormalizeAngle(angle);
            UpdateNeedle();
        }

        private void RotateToPointer(PointerEventData eventData)
        {
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, eventData.position, eventData.pressEventCamera, out local))
                return;
            // At the very centre the direction is undefined, so the angle stays as it is.
            if (local.sqrMagnitude < 1f)
                return;
            curRotation = NormalizeAngle(Mathf.Atan2(local.x, local.y) * Mathf.Rad2Deg);
            UpdateNeedle();
        }

        private void UpdateNeedle()
        {
            if (needle != null)
                needle.localRotation = Quaternion.Euler(0f, 0f, -curRotation);
        }

        private static float NormalizeAngle(float angle)
        {
            angle %= 360f;
            return angle < 0f ? angle + 360f : angle;
        }

        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
    }
}
