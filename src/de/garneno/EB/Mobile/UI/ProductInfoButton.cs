/*
 * Toggles an info panel by switching its CanvasGroup between fully visible and interactive, and
 * fully hidden with raycasts passing through; ShowingInfo tracks which state it is in.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace de.garneno.EB.Mobile.UI
{
    public class ProductInfoButton : MonoBehaviour
    {

        public bool ShowingInfo { get; private set; }
        public CanvasGroup infoCG;

        public void BtnClick()
        {
            infoCG.alpha = ShowingInfo ? 0 : 1;
            infoCG.interactable = !ShowingInfo;
            infoCG.blocksRaycasts = !ShowingInfo;
            ShowingInfo = !ShowingInfo;
        }
    }
}
