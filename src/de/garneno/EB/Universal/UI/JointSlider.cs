using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.DataStructures;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Chooses the joint width of the selected product: the slider moves in the steps of its
    /// JointSpecs from minSize to maxSize. A width chosen by the user marks the floor stale, unless
    /// noUpdateOnNextValueChanged is set for that one change.
    /// </summary>
    public class JointSlider : MonoBehaviour
    {
        [Tooltip("The Slider on this object if empty")]
        public Slider slider;
        [Tooltip("Shows the joint width; optional")]
        public Text widthLabel;

        /// <summary>
        /// Set before a width is restored, so that restoring does not mark the floor stale. It is
        /// cleared by the next value change, or at the end of UpdateSliderParameter(specs, width).
        /// </summary>
        [HideInInspector]
        public bool noUpdateOnNextValueChanged;

        private JointSpecs _jointSpecs;
        private bool active = true;
        private bool ignoreValueChanges;
        private CatalogManager catalogManager;
        private CanvasGroup canvasGroup;

        public JointSpecs jointSpecs
        {
            get
            {
                return _jointSpecs;
            }
        }

        /// <summary>
        /// Shows or hides the slider. The GameObject stays active, so the slider can still be found
        /// and updated while hidden.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = active ? 1f : 0f;
                    canvasGroup.interactable = active;
                    canvasGroup.blocksRaycasts = active;
                }
                if (slider != null)
                    slider.interactable = active;
            }
        }

        /// <summary>
        /// The chosen width, in the unit of the joint specs: minSize plus the slider's step count
        /// times stepWidth, never above maxSize. 0 before any specs are set.
        /// </summary>
        public float JointWidth
        {
            get
            {
                if (_jointSpecs == null)
                    return 0f;
                return WidthOfSliderValue(slider.value);
            }
        }

        private void Awake()
        {
            if (slider == null)
                slider = GetComponent<Slider>();
            canvasGroup = GetComponent<CanvasGroup>();
            slider.onValueChanged.AddListener(Slider_ValueChanged);
        }

        /// <summary>
        /// Takes the specs of a newly selected product. The current width is kept, moved into the new
        /// range and onto its steps. With noEvents the floor is not marked stale; otherwise it is
        /// when the width changes.
        /// </summary>
        public void UpdateSliderParameter(JointSpecs specs, bool noEvents = false)
        {
            float oldWidth = JointWidth;
            bool hadSpecs = _jointSpecs != null;
            SetRange(specs);
            ignoreValueChanges = true;
            slider.value = SliderValueOfWidth(hadSpecs ? oldWidth : specs.minSize);
            ignoreValueChanges = false;
            UpdateLabel();

            if (!noEvents && hadSpecs && JointWidth != oldWidth)
                MarkShaderStale();
        }

        /// <summary>
        /// Takes the specs and sets the given width, as when a stored selection is shown again.
        /// </summary>
        public void UpdateSliderParameter(JointSpecs specs, float width)
        {
            SetRange(specs);
            // Goes through the slider's event, so the change obeys noUpdateOnNextValueChanged.
            slider.value = SliderValueOfWidth(width);
            noUpdateOnNextValueChanged = false;
            UpdateLabel();
        }

        private void Slider_ValueChanged(float value)
        {
            if (ignoreValueChanges)
                return;
            UpdateLabel();
            if (noUpdateOnNextValueChanged)
            {
                noUpdateOnNextValueChanged = false;
                return;
            }
            MarkShaderStale();
        }

        /// <summary>
        /// With a step width the slider counts whole steps from minSize; without one it holds the
        /// width itself.
        /// </summary>
        private void SetRange(JointSpecs specs)
        {
            _jointSpecs = specs;
            ignoreValueChanges = true;
            if (specs.stepWidth > 0)
            {
                slider.wholeNumbers = true;
                slider.minValue = 0;
                slider.maxValue = Mathf.Ceil((specs.maxSize - specs.minSize) / specs.stepWidth - 0.0001f);
            }
            else
            {
                slider.wholeNumbers = false;
                slider.minValue = specs.minSize;
                slider.maxValue = specs.maxSize;
            }
            ignoreValueChanges = false;
        }

        private float WidthOfSliderValue(float value)
        {
            if (_jointSpecs.stepWidth > 0)
                return Mathf.Min(_jointSpecs.minSize + value * _jointSpecs.stepWidth, _jointSpecs.maxSize);
            return Mathf.Clamp(value, _jointSpecs.minSize, _jointSpecs.maxSize);
        }

        private float SliderValueOfWidth(float width)
        {
            width = Mathf.Clamp(width, _jointSpecs.minSize, _jointSpecs.maxSize);
            if (_jointSpecs.stepWidth > 0)
                return Mathf.Round((width - _jointSpecs.minSize) / _jointSpecs.stepWidth);
            return width;
        }

        private void UpdateLabel()
        {
            if (widthLabel != null)
                widthLabel.text = JointWidth.ToString();
        }

        private void MarkShaderStale()
        {
            if (catalogManager == null)
                catalogManager = FindObjectOfType<CatalogManager>();
            if (catalogManager != null)
                catalogManager.shaderUpToDate = false;
        }
    }
}
