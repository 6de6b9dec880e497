using System;
using System.IO;
using System.Reflection;
using GameSparks.Core;
using UnityEngine;

// A new application in this test process, on the GameSparks server stand-in, with its own folders: the engine reset
// and the entry point made again (its singleton refuses to come back once destroyed, as at the application's quit),
// with its own start-up stopped, so that the test drives the game's ServerConnection itself.
public sealed class InProcessGame : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests", "inprocess-" + Guid.NewGuid().ToString("N"));

    public InProcessGame()
    {
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", Path.Combine(dir, "server"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(dir, "data"));
        EngineHost.Reset();
        GS.Reset();
        NewApplication();
        NewEntryPoint.Instance.StopAllCoroutines();
    }

    static void NewApplication() =>
        typeof(Jalrarex.Unity.MonoBehaviourSingleton<NewEntryPoint>).GetField("applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

    // Runs frames until the answer is there (at most 100).
    public static T Wait<T>(ref T result) where T : class
    {
        for (int i = 0; i < 100 && result == null; i++) EngineHost.RunFrame();
        return result;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        NewApplication();
        Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", null);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}
