using UnityEngine;

namespace UII
{
    /// <summary>
    /// Versteckt das Model des Elternobjekts.
    /// Dieses Skript muss an dem put-placement hängen.
    /// </summary>
    public class HideController : MonoBehaviour
    {
        private Transform model;
        private bool modelHided = false;

        private void Awake()
        {

        }
        /// <summary>
        /// A model can be loaded later, so the search repeats each frame until a sibling named
        /// "Model" is found.
        /// </summary>
        void Update()
        {
            // Falls ein Model geladen wird.
            if (this.model == null)
            {
                FindModel();
            }
            //Wenn nicht macht er gar nichts
            if (this.model != null && !modelHided)
            {
                HideModel();
            }
        }
        private void FindModel()
        {
            // Without a parent there is no sibling to find, and model stays null.
            if (this.transform.parent != null)
            {
                this.model = this.transform.parent.Find("Model");
            }


        }
        private void HideModel()
        {
            VRTK.VRTK_ObjectAppearance.SetRendererHidden(this.model.gameObject, null);
        }
    }

}
