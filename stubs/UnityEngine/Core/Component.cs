// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: lifecycle state, GetComponent forwarding,
// coroutines (run by EngineHost each frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [ThreadStatic] internal static GameObject s_constructingFor;
        internal GameObject m_gameObject;
        internal bool m_awake, m_started, m_enabledState;

        public Component() { m_gameObject = s_constructingFor; }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        internal override string StandInGetName() => m_gameObject != null ? m_gameObject.name : base.StandInGetName();
        internal override void StandInSetName(string v) { if (m_gameObject != null) m_gameObject.name = v; else base.StandInSetName(v); }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        // Whether the lifecycle treats this component as enabled (Behaviour.enabled, Collider.enabled, ...).
        internal virtual bool StandInEnabled => true;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; if (m_gameObject != null) EngineHost.RefreshComponent(this); }
        }
        internal override bool StandInEnabled => m_enabled;
        public bool isActiveAndEnabled => m_enabledState;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, c => c.m_root == routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }
    }
}
