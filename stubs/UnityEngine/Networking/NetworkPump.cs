// Stand-in helper (no Unity counterpart): per-frame polling that finishes N's asynchronous operations on the main thread.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static partial class NetworkPump
    {
        static readonly List<Func<bool>> jobs = new List<Func<bool>>();

        /// <summary>Runs job at the start of each later frame until it returns true.</summary>
        internal static void Add(Func<bool> job)
        {
            lock (jobs) jobs.Add(job);
            Hook();
        }

        /// <summary>Idempotent subscription to the engine's frame start and reset.</summary>
        internal static void Hook()
        {
            EngineHost.BeforeUpdate -= Tick;
            EngineHost.BeforeUpdate += Tick;
            EngineHost.OnReset -= OnReset;
            EngineHost.OnReset += OnReset;
        }

        /// <summary>A reset engine forgets pending operations and loaded bundles of the previous run.</summary>
        static void OnReset()
        {
            lock (jobs) jobs.Clear();
            AssetBundle.ForgetAll();
        }

        static void Tick()
        {
            Func<bool>[] now;
            lock (jobs) now = jobs.ToArray();
            foreach (var job in now)
            {
                bool finished;
                try { finished = job(); }
                catch (Exception e) { Debug.LogException(e); finished = true; }
                if (finished) lock (jobs) jobs.Remove(job);
            }
        }
    }
}
