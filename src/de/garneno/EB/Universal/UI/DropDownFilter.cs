/*
 * Drives a Dropdown used as a filter: while no filter is set, a placeholder named filterName sits
 * at index 0; picking a real value removes it and appends a "None" option, and picking "None"
 * restores the placeholder. Each selection raises ValueChanged with the chosen text, or null when
 * cleared. Subclasses call Awake, then SetOptions once their data has loaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Carries the selected option text; null means the filter was cleared.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        private string value;

        public ValueChangedEventArgs(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return value; }
            private set { this.value = value; }
        }
    }

    public class DropDownFilter : MonoBehaviour
    {
        public string filterName;

        private Dropdown dropdown;
        private Dropdown.OptionData filterNameOption;
        public static string noneSelectionValueName = "None";
        public event ValueChangedEvent ValueChanged;
        public int lastSelectedOption;
        protected DB.DBCalls tableCall;
        protected bool initialised;
        protected bool filterActive;
        private bool blockChangeEvent;

        /// <summary>
        /// Keeps a tableCall that is already set; the Dropdown must sit on this same object.
        /// </summary>
        protected void Awake()
        {
            if (tableCall == null)
            {
                tableCall = FindObjectOfType<DB.DBCalls>();
            }
            dropdown = this.GetComponent<Dropdown>();
            dropdown.onValueChanged.AddListener(a => ChangeOnSelection());
        }

        /// <summary>
        /// Appends after any options the dropdown already holds, then shows index 0.
        /// </summary>
        protected void SetOptions(string[] options)
        {
            filterNameOption = new Dropdown.OptionData(filterName);
            dropdown.options.Add(filterNameOption);

            foreach (string option in options)
            {
                dropdown.options.Add(new Dropdown.OptionData(option));
            }
            dropdown.value = 0;
            dropdown.RefreshShownValue();
            initialised = true;
        }

        private void ChangeOnSelection()
        {
            if (!blockChangeEvent)
            {
                // Nested calls raised while this method rewrites options and value become no-ops.
                blockChangeEvent = true;

                // Example: [Type, A, B] with B picked at 2 becomes [A, B, None]; the value drops
                // to 1 because items moved up, so B stays selected.
                if (lastSelectedOption == 0 && dropdown.value != 0 && !filterActive)
                {
                    filterActive = true;
                    dropdown.options.RemoveAt(0);
                    dropdown.options.Add(new Dropdown.OptionData(noneSelectionValueName));

                    dropdown.value = dropdown.value - 1;
                    dropdown.RefreshShownValue();
                    OnValueChanged(new ValueChangedEventArgs(dropdown.options[dropdown.value].text));
                }
                else if (dropdown.value == (dropdown.options.Count - 1) && filterActive)
                {
                    Debug.Log(noneSelectionValueName + " was selected");
                    filterActive = false;
                    dropdown.options.RemoveAt(dropdown.options.Count - 1);
                    dropdown.options.Add(filterNameOption);

                    // Rotates the placeholder from the end to the front: [A, B, Type] becomes
                    // [Type, A, B].
                    Dropdown.OptionData back = dropdown.options[dropdown.options.Count - 1];
                    for (int i = dropdown.options.Count - 2; i >= 0; i--)
                    {
                        dropdown.options[i + 1] = dropdown.options[i];
                    }
                    dropdown.options[0] = back;

                    dropdown.value = 0;
                    dropdown.RefreshShownValue();
                    OnValueChanged(new ValueChangedEventArgs(null));
                }
                else
                {
                    OnValueChanged(new ValueChangedEventArgs(dropdown.options[dropdown.value].text));
                }
                lastSelectedOption = dropdown.value;

                blockChangeEvent = false;
            }
        }

        public string GetSelectedOption()
        {
            return dropdown.options[dropdown.value].text;
        }

        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        /// <summary>
        /// While a filter is active the last option is "None", so the change handler restores the
        /// placeholder and reports null.
        /// </summary>
        public virtual void ResetSelection()
        {
            if (dropdown.options[dropdown.value].text != filterName)
            {
                dropdown.value = dropdown.options.Count - 1;
                dropdown.RefreshShownValue();
            }
        }
    }
}
