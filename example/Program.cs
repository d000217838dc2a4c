using System;
using System.IO;

namespace Example
{
    /// <summary>The start: plays Unity's part for the mobile app, then the VR app ("mobile" or "vr" runs one).</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string which = args.Length > 0 ? args[0] : "all";
            string device = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            if (which != "vr")
            {
                LocalServer.Start();
                MobileApp.Run(device);
                LocalServer.Stop();
            }
            if (which != "mobile")
                VrApp.Run(device + "-vr");
            return 0;
        }
    }
}
