namespace de.garneno.EB.Mobile.Quality
{
    /// <summary>
    /// Rendering mode of the mobile app, shared by every AR system. In AR_Enabled the floor is
    /// rendered live and fades while a new pattern loads; in lowQuality each AR system renders its
    /// floor once into a static texture and a loading sign is shown while the pattern changes.
    /// </summary>
    public static class QualityMode
    {
        public enum Mode
        {
            AR_Enabled,
            lowQuality
        }

        /// <summary>
        /// Nothing in the app switches it; AR_Enabled needs no loading sign in the scene, so it
        /// suits both the mobile and the standalone scenes.
        /// </summary>
        public static Mode mode = Mode.AR_Enabled;
    }
}
