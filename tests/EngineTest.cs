using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>Each test starts from a reset engine with a fresh persistentDataPath and records the log.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "fv-test-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();

    protected EngineTest()
    {
        EngineHost.Reset(DataPath);
        ResetStatics();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (Log) Log.Add(type + ": " + text); };
    }

    /// <summary>Statics of src survive EngineHost.Reset: no forced connection, and the connection not lost.</summary>
    protected static void ResetStatics()
    {
        de.garneno.EB.DB.LoadDB.ForcedInternetConnection = false;
        Example.Photos.ConnectionBack();
    }

    protected bool Logged(string part)
    {
        lock (Log) return Log.Exists(l => l.Contains(part));
    }

    protected static bool Until(Func<bool> condition, int maxFrames = 1500) => EngineHost.FramesUntil(condition, maxFrames);

    public virtual void Dispose()
    {
        EngineHost.Reset(Path.Combine(Path.GetTempPath(), "fv-test-idle"));
        ResetStatics();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
