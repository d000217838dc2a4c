// Stand-in for UnityEngine.NetworkReachability (the value of Application.internetReachability, which A owns).
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }
}
