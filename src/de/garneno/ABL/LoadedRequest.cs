/*
 * Base for cached loads: it records when an entry was created or last refreshed, in unscaled real
 * time, and reports expiry.
 */
using UnityEngine;

namespace de.garneno.ABL
{
    public abstract class LoadedRequest
    {
        protected float loadedAt;
        protected float maxLiftime;

        public LoadedRequest(float lifetime)
        {
            this.maxLiftime = lifetime;
            loadedAt = Time.realtimeSinceStartup;
        }

        public abstract float Progress();

        public float Lifetime { get { return Time.realtimeSinceStartup - loadedAt; } }

        /// <summary>
        /// Created at 100 s with a 10 s lifetime, an entry expires after 110 s unless ResetLifetime
        /// runs first.
        /// </summary>
        public bool Expired { get { return Lifetime > maxLiftime; } }

        public void ResetLifetime() { this.loadedAt = Time.realtimeSinceStartup; }
    }
}
