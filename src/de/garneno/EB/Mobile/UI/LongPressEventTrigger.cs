/*
 * Turns pointer presses on a UI element into either a click or a long press, checked each frame.
 * OnPointerDown records the start time, and Update fills longPressProgressSlider with the fraction
 * held so far. Once the threshold passes, Update fires onLongPress. A release or exit before then
 * makes the next Update fire onClick, unless the pointer was dragging.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace de.garneno.EB.Mobile.UI
{
    public class LongPressEventTrigger : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {

        [Tooltip("How long must pointer be down on this object to trigger a long press")]
        public float durationThreshold = 1.0f;

        public UnityEvent onClick = new UnityEvent();

        public UnityEvent onLongPress = new UnityEvent();

        public Slider longPressProgressSlider;

        private bool isPointerDown = false;
        private bool longPressTriggered = false;
        private float timePressStarted;
        /// <summary>
        /// Only Update sets this, while it is timing a press, so a press released before any Update
        /// ran leaves it false and fires no click.
        /// </summary>
        private bool longClickAttempRunning = false;
        private bool wasDragging = false;

        private void Update()
        {
            if (isPointerDown && !longPressTriggered && !wasDragging)
            {
                longClickAttempRunning = true;
                // The comparison is strictly greater: with durationThreshold 1.0 and a press
                // starting at 3.0, the long press fires on the first frame after 4.0.
                if (Time.time - timePressStarted > durationThreshold)
                {
                    longPressTriggered = true;
                    onLongPress.Invoke();
                    longClickAttempRunning = false;
                    longPressProgressSlider.value = 0;
                }
                else
                {
                    // For example, a press held 0.4 s against a 1.0 s threshold shows 0.4.
                    longPressProgressSlider.value = (Time.time - timePressStarted) / durationThreshold;
                }
            }
            else
            {
                longPressProgressSlider.value = 0;
            }
            // This runs on the frame after release, and the longPressTriggered check keeps a long
            // press from also producing a click.
            if (!longPressTriggered && !isPointerDown && longClickAttempRunning)
            {
                longClickAttempRunning = false;
                longPressProgressSlider.value = 0;
                onClick.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            timePressStarted = Time.time;
            isPointerDown = true;
            longPressTriggered = false;
            wasDragging = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
            if (eventData.dragging)
            {
                wasDragging = true;
                longClickAttempRunning = false;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving the element counts as a release, so without dragging a click still follows.
            isPointerDown = false;
            if (eventData.dragging)
            {
                wasDragging = true;
                longClickAttempRunning = false;
            }
        }
    }
}
