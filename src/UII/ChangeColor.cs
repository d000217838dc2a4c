/*
 * Recolors the Image on this object with random colors, driven by the touch state in events. A
 * short click waits shortClickTime seconds and changes the color only if the touch has been
 * released by then. A long click fades toward a new color over longClickTime and keeps it, with a
 * haptic pulse, only if the touch is still held when the fade ends; otherwise it restores the old
 * color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UII
{
    public class ChangeColor : MonoBehaviour
    {

        public TabletTouchEvents events;


        private Image img;


        [Range(0f, 1f)]
        public float shortClickTime = 0.2f;
        public float longClickTime = 1f;

        // Use this for initialization
        void Start()
        {
            // ChangeColorRand uses this cached Image, so Start must have run first.
            img = GetComponent<Image>();
        }

        public void ChangeColorRand()
        {
            img.color = new Color(Random.value, Random.value, Random.value);
            Debug.Log("ChangeColor");
        }

        public void ChangeColorRand_shortClick()
        {
            StartCoroutine(ChangeColorRand_shortClick_co());
        }

        public void ChangeColorRand_longClick()
        {
            StartCoroutine(ChangeColorRand_longClick_co());
        }
        private IEnumerator ChangeColorRand_shortClick_co()
        {
            Debug.Log("Start waiting!");
            yield return new WaitForSeconds(shortClickTime);
            Debug.Log("Waited enough! " + !events.isClicked);

            if (!events.isClicked)
            {
                ChangeColorRand();
            }
        }


        private IEnumerator ChangeColorRand_longClick_co()
        {
            Image img = GetComponent<Image>();

            Color newColor = new Color(Random.value, Random.value, Random.value);
            Color oldColor = img.color;

            float startTime = Time.realtimeSinceStartup;

            // t counts real seconds since the fade began, so Time.timeScale does not affect it;
            // with longClickTime 1, at t = 0.5 the color is halfway between old and new.
            for(float t = Time.realtimeSinceStartup - startTime; t <= longClickTime; t = Time.realtimeSinceStartup - startTime)
            {
                img.color = Color.Lerp(oldColor, newColor, t / longClickTime);

                if(!events.isClicked)
                {
                    break;
                }
                yield return null;
            }

            if (events.isClicked)
            {
                img.color = newColor;
                events.ClickHaptic();
            }
            else
            {
                img.color = oldColor;
            }

        }

    }

}
