using UnityEngine;
namespace de.garneno.EB.Mobile.UI
{
	public class OpenURL : MonoBehaviour 
	{

		// Use this for initialization
		void Start ()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		/// <summary>
		/// Public and taking one string, so it can be bound to a button's OnClick with the link as
		/// its argument.
		/// </summary>
		public void OpenURLFromString(string url)
		{
			Application.OpenURL(url);
		}
	}
}
