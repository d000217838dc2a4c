/*
 * ActivatePhotoMode(true) shows the photo button and deactivates this object, false does the
 * reverse; Start begins in photo mode.
 */
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.Mobile.EARGLE;

namespace de.garneno.EB.Mobile.UI
{
	public class PhotoController : MonoBehaviour 
	{
		public Button photoBtn;
		public EARGLECam eargleCam;
		// Use this for initialization
		void Start ()
		{
			ActivatePhotoMode(true);
		}

		public void ActivatePhotoMode(bool active)
		{
			photoBtn.gameObject.SetActive(active);
			this.gameObject.SetActive(!active);
		}
	}
}
