/*
 * Keeps a settings button hidden until five fingers are held on the screen, and shows or hides a
 * settings panel through its CanvasGroup. Start hides the button, hides the panel if it began
 * interactable, and starts a coroutine that checks touches once per frame. Hiding the button also
 * closes an open panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace de.garneno.EB.Mobile.UI
{ 
	[RequireComponent(typeof(CanvasGroup))]
	public class DBSettingsButton : MonoBehaviour
	{
		public CanvasGroup settingsBtnCg;
		public CanvasGroup settingsCg;
		private bool settingsVisible;
		public float activationTime = 2.0f;

		// Use this for initialization
		void Start()
		{
			settingsBtnCg = GetComponent<CanvasGroup>();
			ActivateSettings(false);
			if(settingsCg.interactable)
			{
				// Set to true so the following toggle flips it to false and hides the panel.
				settingsVisible = settingsCg.interactable;
				ToggleSettings();
			}
			StartCoroutine(CheckSettingsEnable());
		}

		// Update is called once per frame
		void Update()
		{

		}

		public void ToggleSettings()
		{
			settingsVisible = !settingsVisible;
			settingsCg.interactable = settingsVisible;
			settingsCg.blocksRaycasts = settingsVisible;
			settingsCg.alpha = settingsVisible ? 1 : 0;
		}

		private IEnumerator CheckSettingsEnable()
		{
			float startTime = -1;
			while (true)
			{
				// The timer starts when the fifth touch begins and resets whenever the count
				// leaves five. After activationTime seconds (default 2) the button flips, so
				// another long press hides it again.
				if (Input.touchCount == 5)
				{
					if (Input.GetTouch(4).phase == TouchPhase.Began)
					{
						startTime = Time.realtimeSinceStartup;
					}
				}

				if (startTime >= 0 && Input.touchCount == 5)
				{
					if (activationTime <= (Time.realtimeSinceStartup - (startTime)))
					{
						ActivateSettings(!settingsBtnCg.interactable);
						startTime = -1;
					}
				}
				else
				{
					startTime = -1;
				}
				yield return null;
			}
		}

		private void ActivateSettings(bool active)
		{
			settingsBtnCg.interactable = active;
			settingsBtnCg.blocksRaycasts = active;
			settingsBtnCg.alpha = active ? 1 : 0;
			if (settingsVisible && !active)
			{
				ToggleSettings();
			}
		}
	}
}
