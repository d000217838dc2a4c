/*
 * Runs at startup. After an app version change, it can delete saved user image files and then
 * records the new version. It keeps the disclaimer canvas up until the user accepts or declines.
 * Acceptance is stored, so later starts hide the disclaimer at once and begin loading build scene
 * 1 additively.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace de.garneno.EB.Universal.UI
{
    public class LoadSceneAsynchron : MonoBehaviour
    {
        public CanvasGroup disclaimerCG;
        public bool deleteUserDataOnUpdate = true;
        // Start is called before the first frame update
        private void Start()
        {
            if (PlayerPrefs.GetString("Version", string.Empty) != Application.version)
            {
                if (deleteUserDataOnUpdate)
                {
                    var di = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "UserImages"));
                    if (di.Exists)
                    {
                        // Only .bin files directly in UserImages are deleted; the folder and any
                        // other files stay.
                        foreach (var file in di.GetFiles("*.bin"))
                        {
                            File.Delete(file.FullName);
                        }
                    }
                }

                SetVersion();
            }

            // 3 is the value OnAccept stores, so only an earlier acceptance skips the disclaimer.
            if (PlayerPrefs.GetInt("mobileDataDisclamer", 0) == 3)
            {
                RemoveDisclaimer();
            }
        }

        // Update is called once per frame
        private void Update()
        {

        }

        public void OnAccept()
        {
            PlayerPrefs.SetInt("mobileDataDisclamer", 3);
            RemoveDisclaimer();
        }

        public void OnDecline()
        {
            Application.Quit();
        }

        private void RemoveDisclaimer()
        {
            // The scene loads additively, so this startup scene stays loaded; its disclaimer
            // canvas is only faded out and made unclickable.
            SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
            disclaimerCG.alpha = 0;
            disclaimerCG.interactable = false;
            disclaimerCG.blocksRaycasts = false;
        }

        private void SetVersion()
        {
            PlayerPrefs.SetString("Version", Application.version);
            Debug.Log("Set Version: " + Application.version);
        }
    }
}
