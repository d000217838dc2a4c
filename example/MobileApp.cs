using UnityEngine;

namespace Example
{
    public static class MobileApp
    {
        public static void Run(string device)
        {
            EngineHost.Reset(device);
        }
    }
}
