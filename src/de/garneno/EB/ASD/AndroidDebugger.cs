using UnityEngine;
using UnityEngine.UI;


namespace de.garneno.EB.ASD
{
    public class AndroidDebugger : MonoBehaviour
    {

        /// <summary>
        /// This is static so Log works from anywhere, and the last instance to run Awake owns it.
        /// </summary>
        public static Text console;
        public static bool paused;

        private static int maxTextLength=10000;
        private ScrollRect scrollRect;

        private void Awake()
        {
            console = this.GetComponent<Text>();
            scrollRect = this.GetComponentInParent<ScrollRect>();
        }

        private void Update()
        {
            if (!paused)
            {
                // Text written to the console from elsewhere is cut to the newest characters.
                if (console.text.Length > maxTextLength)
                {
                    console.text = console.text.Substring(console.text.Length - maxTextLength);
                }
                // 0 is the bottom of the scroll view, so the newest entry stays in sight.
                if (scrollRect != null)
                {
                    scrollRect.verticalNormalizedPosition = 0f;
                }
            }
        }
        void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable stops a disabled console from
            // receiving messages.
            Application.logMessageReceived += Application_logMessageReceived;
        }

        void OnDisable()
        {
            Application.logMessageReceived -= Application_logMessageReceived;
        }

        void Application_logMessageReceived(string condition, string stackTrace, LogType type)
        {
            Log(type + ": " + condition+"\n"+ stackTrace);
        }

        public static void Log(object log)
        {
            // While paused, messages are dropped, not queued.
            if (!paused)
            {
                string logString = Time.realtimeSinceStartup + "\n" + log+"\n--\n";
                if(console.text.Length + logString.Length > maxTextLength)
                {
                    // Drops as many of the oldest characters as the new entry adds (at most all of
                    // them; Update trims a longer entry).
                    console.text = console.text.Substring(Mathf.Min(logString.Length, console.text.Length));
                }
                console.text += logString;
            }
        }

        public void Pause(bool pause)
        {
            paused = pause;
        }
    }
}
