// Stand-in for UnityEngine.UI.ScrollRect (Unity UI package): content and vertical scroll position as plain values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        private float m_VerticalNormalizedPosition = 1f; // 1 = top

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = value; }
    }
}
