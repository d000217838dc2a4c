using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// A warning panel that blinks three times when activated.
    /// </summary>
    public class NetworkConnectionWarning : MonoBehaviour
    {
        private CanvasGroup cg;
        private Coroutine higlighting;
        // Start is called before the first frame update
        void Awake()
        {
            cg = GetComponent<CanvasGroup>();
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void Activate()
        {
            Debug.Log("#+Activate()");
            // Each call to Activate starts a new blink in place of one still running, so Hide
            // stops the one there is.
            if(higlighting != null)
            {
                StopCoroutine(higlighting);
            }
            higlighting = StartCoroutine(Show());
        }

        public void Hide()
        {
            if(higlighting != null)
            {
                StopCoroutine(higlighting);
            }
            cg.alpha = 0f;
        }

        /// <summary>
        /// Each blink lasts blink seconds of real time, fading from 1 to 0 and back. For example,
        /// with blink 1, the alpha at 0.25 s is 0.5 and at 0.75 s it is 0.5 again.
        /// </summary>
        private IEnumerator Show(float blink = 1)
        {
            for (int i = 0; i < 3; i++)
            {
                float startTime = Time.realtimeSinceStartup;
                float deltaTime = 0;
                while (deltaTime <= blink)
                {
                    // Real time is used, so the blink goes on even when the game's time scale is
                    // paused.
                    float alpha = 2 * deltaTime / blink;
                    if (alpha <= 1)
                    {
                        cg.alpha = 1 - alpha;
                    }
                    else
                    {
                        cg.alpha = alpha - 1;
                    }
                    deltaTime = Time.realtimeSinceStartup - startTime;
                    yield return null;
                }
            }
        }
    }
}
