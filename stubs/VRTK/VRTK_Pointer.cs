// Stand-in for VRTK 3 VRTK_CustomRaycast, VRTK_Pointer, VRTK_BasePointerRenderer and VRTK_StraightPointerRenderer:
// plain versions. The host turns a pointer on with VRTK_Pointer.Toggle(true); each Update it casts from its
// origin (customOrigin or its own transform) and lets the renderer place a tracer and a cursor object.
using UnityEngine;

namespace VRTK
{
    public partial class VRTK_CustomRaycast : MonoBehaviour
    {
        public LayerMask layersToIgnore = Physics.IgnoreRaycastLayer;
        public QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal;

        /// <summary>Uses customCast when given, else Physics.Raycast ignoring ignoreLayers.</summary>
        public static bool Raycast(VRTK_CustomRaycast customCast, Ray ray, out RaycastHit hitData, LayerMask ignoreLayers,
            float length = Mathf.Infinity, QueryTriggerInteraction affectTriggers = QueryTriggerInteraction.UseGlobal)
        {
            if (customCast != null) return customCast.CustomRaycast(ray, out hitData, length);
            return Physics.Raycast(ray, out hitData, length, ~ignoreLayers, affectTriggers);
        }

        public virtual bool CustomRaycast(Ray ray, out RaycastHit hitData, float length = Mathf.Infinity)
        {
            return Physics.Raycast(ray, out hitData, length, ~layersToIgnore, triggerInteraction);
        }
    }

    public partial class VRTK_Pointer : MonoBehaviour
    {
        public VRTK_BasePointerRenderer pointerRenderer;
        public Transform customOrigin;
        protected bool currentActivationState;

        public virtual bool IsPointerActive() { return currentActivationState; }

        /// <summary>Turns the beam on or off (VRTK does this from the activation button).</summary>
        public virtual void Toggle(bool state) { currentActivationState = state; }

        protected virtual void Update()
        {
            if (pointerRenderer == null || !pointerRenderer.enabled) return;
            pointerRenderer.controllingPointer = this;
            pointerRenderer.UpdateRenderer();
        }
    }

    public abstract partial class VRTK_BasePointerRenderer : MonoBehaviour
    {
        public VRTK_CustomRaycast customRaycast;
        protected internal VRTK_Pointer controllingPointer;
        protected RaycastHit destinationHit = new RaycastHit();
        protected GameObject objectInteractor;

        public abstract void UpdateRenderer();

        protected virtual Transform GetOrigin(bool smoothed = true)
        {
            return controllingPointer.customOrigin != null ? controllingPointer.customOrigin : controllingPointer.transform;
        }

        /// <summary>The object interactor (when one exists) is unparented, so its local scale is its world scale.</summary>
        protected virtual void ScaleObjectInteractor(Vector3 scaleAmount)
        {
            if (objectInteractor != null) objectInteractor.transform.localScale = scaleAmount;
        }

        protected abstract void ToggleRenderer(bool pointerState, bool actualState);

        /// <summary>VRTK moves the play area cursor here; there is none in the stand-in.</summary>
        protected virtual void UpdateDependencies(Vector3 location) { }
    }

    public partial class VRTK_StraightPointerRenderer : VRTK_BasePointerRenderer
    {
        public float maximumLength = 100f;
        public float scaleFactor = 0.002f;
        public float cursorScaleMultiplier = 25f;
        public bool cursorMatchTargetRotation = false;
        public bool cursorDistanceRescale = false;
        public Vector3 maximumCursorScale = new Vector3(Mathf.Infinity, Mathf.Infinity, Mathf.Infinity);

        protected GameObject actualContainer;
        protected GameObject actualTracer;
        protected GameObject actualCursor;
        protected Vector3 cursorOriginalScale = Vector3.one;

        /// <summary>While the pointer is active: casts forward from the origin (destinationHit is the hit, or
        /// empty on a miss) and calls SetPointerAppearance with the beam length; otherwise hides the beam.</summary>
        public override void UpdateRenderer()
        {
            if (controllingPointer == null) return;
            if (!controllingPointer.IsPointerActive())
            {
                if (actualContainer != null) ToggleRenderer(false, false);
                return;
            }
            if (actualContainer == null) CreatePointerObjects();
            Transform origin = GetOrigin();
            actualContainer.transform.position = origin.position;
            actualContainer.transform.rotation = origin.rotation;
            RaycastHit hit;
            bool rayHit = VRTK_CustomRaycast.Raycast(customRaycast, new Ray(origin.position, origin.forward), out hit,
                Physics.IgnoreRaycastLayer, maximumLength);
            destinationHit = rayHit ? hit : new RaycastHit();
            SetPointerAppearance(rayHit && hit.distance < maximumLength ? hit.distance : maximumLength);
        }

        protected virtual void CreatePointerObjects()
        {
            actualContainer = new GameObject("[VRTK][AUTOGEN]StraightPointerRenderer_Container");
            actualTracer = new GameObject("[VRTK][AUTOGEN]StraightPointerRenderer_Tracer");
            actualTracer.transform.SetParent(actualContainer.transform, false);
            actualCursor = new GameObject("[VRTK][AUTOGEN]StraightPointerRenderer_Cursor");
            actualCursor.transform.SetParent(actualContainer.transform, false);
            cursorOriginalScale = actualCursor.transform.localScale;
        }

        /// <summary>A beam of tracerLength along the container's forward and the cursor at its end.</summary>
        protected virtual void SetPointerAppearance(float tracerLength)
        {
            if (!actualContainer) return;
            actualTracer.transform.localScale = new Vector3(scaleFactor, scaleFactor, tracerLength);
            actualTracer.transform.localPosition = Vector3.forward * (tracerLength / 2f);
            actualCursor.transform.localScale = Vector3.one * (scaleFactor * cursorScaleMultiplier);
            actualCursor.transform.localPosition = new Vector3(0f, 0f, tracerLength);
            Transform origin = GetOrigin();
            ScaleObjectInteractor(actualCursor.transform.lossyScale * 1.05f);
            if (destinationHit.transform)
            {
                if (cursorMatchTargetRotation) actualCursor.transform.forward = -destinationHit.normal;
                if (cursorDistanceRescale)
                    actualCursor.transform.localScale = Vector3.Min(cursorOriginalScale * Vector3.Distance(destinationHit.point, origin.position), maximumCursorScale);
            }
            else
            {
                if (cursorMatchTargetRotation) actualCursor.transform.forward = origin.forward;
                if (cursorDistanceRescale) actualCursor.transform.localScale = Vector3.Min(cursorOriginalScale * tracerLength, maximumCursorScale);
            }
            ToggleRenderer(controllingPointer.IsPointerActive(), false);
            UpdateDependencies(actualCursor.transform.position);
        }

        /// <summary>Shows or hides the tracer and cursor objects.</summary>
        protected override void ToggleRenderer(bool pointerState, bool actualState)
        {
            if (actualTracer != null) actualTracer.SetActive(pointerState);
            if (actualCursor != null) actualCursor.SetActive(pointerState);
        }
    }
}
