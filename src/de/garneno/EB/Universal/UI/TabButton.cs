/*
 * Base tab button: a click closes every tab of the same group and opens this one. Opening colours
 * the tab and shows its canvas groups. Start looks up children named Image, Text and Icon and a
 * ToggleCanvas in the scene. EnableTabAndView uses these, so it can only run after Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.EB.Universal.UI
{
    public class TabButton : MonoBehaviour
    {
        public TabGroup tabGroupCode;
        public List<Transform> tabObjs;

        public Color highlightedColor = Color.white;
        public Color greyedColor = Color.white;

        private Image tab;
        private Text header;
        private Image icon;
        private Mobile.UI.ToggleCanvas uiToggler;
        public enum TabGroup
        {
            PRODUCTVIEW = 0
        }

        protected virtual void Start()
        {
            tab = transform.Find("Image").GetComponent<Image>();
            header = transform.Find("Text").GetComponent<Text>();
            icon = transform.Find("Icon").GetComponent<Image>();
            uiToggler = FindObjectOfType<Mobile.UI.ToggleCanvas>();
            // The click listener is added here, so subclasses overriding Start must call
            // base.Start, as GalleryTabButton does.
            GetComponent<Button>().onClick.AddListener(() => SetAsLastSibiling());
        }

        void Update()
        {

        }

        public virtual void SetAsLastSibiling()
        {
            Debug.Log(name + " set as last sibiling");
            // Every tab of the group, this one included, is closed first and this one opened last;
            // the reverse order would leave it closed.
            foreach (TabButton tabBtn in FindObjectsOfType<TabButton>())
            {
                if(tabBtn.tabGroupCode == tabGroupCode)
                {
                    tabBtn.EnableTabAndView(false);
                }
            }
            EnableTabAndView(true);
        }

        /// <param name="tabObjCount">Default int.MaxValue meaning all tabObjs are set. For a little performance increase you can set this to 1, if you specify the title-Object in index 0 of tabObjs</param>
        public virtual void EnableTabAndView(bool enable, bool withTabHiglight = true, int tabObjCount = int.MaxValue)
        {
            // The tab is highlighted only on enable and greyed only on disable, each only when
            // withTabHiglight is set; with it false the tab colours stay as they are.
            if (enable && withTabHiglight)
            {
                HighlightTab();
            }
            else if(enable == false)
            {
                if (withTabHiglight)
                {
                    GreyOutTab();
                }
            }
            int i = 0;
            foreach (Transform tabObj in tabObjs)
            {
                i++;
                CanvasGroup cg = tabObj.GetComponent<CanvasGroup>();
                if (cg != null)
                {
                    cg.alpha = enable ? 1f : 0f;
                    cg.blocksRaycasts = enable;
                    cg.interactable = enable;
                }
                
                // i counts objects handled so far, including those without a CanvasGroup. With
                // tabObjCount 1 only tabObjs[0] is set; with the default all are.
                if (tabObjCount <= i)
                    break;
            }
            uiToggler.ReactivateCGs();
        }

        public void GreyOutTab()
        {
            tab.color = greyedColor;
            // A missing header is tolerated here, while the tab image is used unchecked.
            if (header != null)
                header.color = greyedColor;
        }

        public void HighlightTab()
        {
            tab.color = highlightedColor;
            if (header != null)
                header.color = highlightedColor;
        }

    }
}
