/*
 * Provides toggle buttons that show their state through colors, optional sprites and a label
 * color, and report changes through the StateChanged event. Click flips Selected, whose setter
 * raises the event, and then restyles the button. Select drives the toggle from code, can suppress
 * the event for that one call, and marks the catalog manager's shader as out of date. Subclasses
 * supply only GetFilterName.
 */
using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Carries the new selection state to StateChanged handlers and is fixed at construction.
    /// </summary>
    public class StateChangedEventArgs : System.EventArgs
    {

        public StateChangedEventArgs(bool selected)
        {
            this.selected = selected;
        }

        bool selected;

        public bool Selected
        {
            get
            {
                return selected;
            }
            private set
            {
                selected = value;
            }
        }
    }

    public abstract class SelectionButton : MonoBehaviour
    {

        protected bool blockStateChangeEvent = false;

        [Tooltip("Select if this button should be selected at Start")]
        public bool preselelected = false;

        public Image btnImg;

        public Sprite selectedImg;

        public Sprite deselectedImg;

        [Header("Lable")]
        public Text lable;

        protected bool img = false;

        protected CatalogManager catalogManager;

        public Color selectedColor = Color.white;
        public Color deselectedColor = Color.white;

        public Color selectedLable = Color.white;
        public Color deselectedLable = Color.white;

        protected virtual void Start()
        {
            // Sprites are swapped only when both are assigned; otherwise only colors change.
            img = selectedImg != null && deselectedImg != null;
            // This runs before catalogManager is found, which is fine because Click does not use
            // it.
            if(preselelected)
                Click();

            catalogManager = FindObjectOfType<CatalogManager>();
        }

        protected bool selected = false;

        public bool Selected
        {
            get
            {
                return selected;
            }
            protected set
            {
                selected = value;
                // The event is raised on every assignment, even when the value does not change.
                OnStateChanged(new StateChangedEventArgs(selected));
            }
        }

        public virtual void Click()
        {
            // The event fires here, before the button is restyled.
            Selected = !Selected;
            if (selected)
            {
                btnImg.color = selectedColor;
                if (img)
                    btnImg.sprite = selectedImg;

                if(lable)
                    lable.color = selectedLable;
            }
            else
            {
                btnImg.color = deselectedColor;
                if (img)
                    btnImg.sprite = deselectedImg;
                if(lable)
                    lable.color = deselectedLable;
            }
        }

        public event StateChangedEvent StateChanged;
        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            if(!blockStateChangeEvent)
                StateChanged?.Invoke(this, e);
        }

        public void Select(bool select, bool blockEvent = false)
        {
            // The flag is cleared again after the call, so the suppression lasts for this one
            // change only.
            blockStateChangeEvent = blockEvent;
            // Click runs only when the state differs, so selecting an already selected button
            // neither raises the event nor touches the catalog manager. That manager must already
            // have been found in Start.
            if ((Selected && !select) || (!Selected && select))
            {
                Click();
                Debug.Log("TriggerShaderUpdate hihi");
                catalogManager.shaderUpToDate = false;
            }
            blockStateChangeEvent = false;
        }

        public abstract string GetFilterName();
    }

}
