// Stand-in for UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>): runtime listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        // Listeners added at run time. Private and not serialized, so a copy made by Instantiate
        // starts without them, as in Unity. Created on first use (a copy may skip the initialiser).
        private List<Delegate> m_Calls;

        private List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());

        protected void AddCall(Delegate call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            Calls.Add(call);
        }

        public void RemoveAllListeners() => Calls.Clear();

        // A snapshot: listeners added or removed while invoking take effect from the next Invoke.
        protected Delegate[] PrepareInvoke() => Calls.ToArray();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() { foreach (Delegate c in PrepareInvoke()) ((UnityAction)c)(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0) { foreach (Delegate c in PrepareInvoke()) ((UnityAction<T0>)c)(arg0); }
    }
}
