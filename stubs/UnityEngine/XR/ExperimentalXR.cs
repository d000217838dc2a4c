// Stand-in for UnityEngine.Experimental.XR (Unity 2018 XR subsystems): TrackableId, TrackableType, BoundedPlane, XRPlaneSubsystem.
using System;

namespace UnityEngine.Experimental.XR
{
    public partial struct TrackableId : IEquatable<TrackableId>
    {
        private readonly ulong subId1, subId2;

        public TrackableId(ulong subId1, ulong subId2) { this.subId1 = subId1; this.subId2 = subId2; }

        public static TrackableId InvalidId { get { return new TrackableId(0, 0); } }

        public override string ToString() { return string.Format("{0:X16}-{1:X16}", subId1, subId2); }
        public override int GetHashCode() { return subId1.GetHashCode() * 486187739 ^ subId2.GetHashCode(); }
        public override bool Equals(object obj) { return obj is TrackableId && Equals((TrackableId)obj); }
        public bool Equals(TrackableId other) { return subId1 == other.subId1 && subId2 == other.subId2; }
        public static bool operator ==(TrackableId a, TrackableId b) { return a.Equals(b); }
        public static bool operator !=(TrackableId a, TrackableId b) { return !a.Equals(b); }
    }

    [Flags]
    public enum TrackableType
    {
        None = 0,
        PlaneWithinPolygon = 1,
        PlaneWithinBounds = 2,
        PlaneWithinInfinity = 4,
        PlaneEstimated = 8,
        Planes = 15,
        FeaturePoint = 16,
        All = 31
    }

    /// <summary>A tracked plane's id, and the id of the plane that subsumed it.</summary>
    public partial struct BoundedPlane
    {
        public TrackableId Id { get; internal set; }
        public TrackableId SubsumedById { get; internal set; }
    }

    /// <summary>Plane detection: while stopped, the stand-in ARPlaneManager takes no plane changes from the host.</summary>
    public partial class XRPlaneSubsystem
    {
        internal XRPlaneSubsystem() { }
        /// <summary>Stand-in only (Unity 2019 subsystems have it): whether Start was called last.</summary>
        public bool running { get; private set; }
        public void Start() { running = true; }
        public void Stop() { running = false; }
    }
}
