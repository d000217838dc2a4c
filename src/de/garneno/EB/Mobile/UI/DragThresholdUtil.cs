/*
 * Raises the EventSystem's drag threshold by screen DPI over 160 and never lowers it: 10 pixels at
 * 480 dpi becomes 30.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace de.garneno.EB.Mobile.UI
{
	public class DragThresholdUtil : MonoBehaviour
	{
		void Start()
		{
			int numberOfPixels = EventSystem.current.pixelDragThreshold;
			EventSystem.current.pixelDragThreshold = Mathf.Max(numberOfPixels, (int)(numberOfPixels * Screen.dpi / 160f));
		}
	}
}
