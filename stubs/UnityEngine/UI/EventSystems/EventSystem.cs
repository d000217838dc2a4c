// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package): current system, drag threshold; no raycasting.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        // Enabled event systems in order of enabling; the first is current, as in Unity.
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        [SerializeField] private int m_DragThreshold = 10;

        public static EventSystem current
        {
            get
            {
                m_EventSystems.RemoveAll(e => e == null); // destroyed ones (e.g. by an engine reset)
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
        }

        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this)) m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
