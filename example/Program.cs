using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            LocalServer.Start();
            string device = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            MobileApp.Run(device);
            LocalServer.Server.Stop();
            return 0;
        }
    }
}
