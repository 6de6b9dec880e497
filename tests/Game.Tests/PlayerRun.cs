using System;
using System.Diagnostics;
using System.IO;

// Runs the start (the player program) as its users start it, in a process of its own (the game keeps its singletons
// in statics), with its own data folders, feeding it console commands; returns what it printed.
public sealed class PlayerRun : IDisposable
{
    public readonly string DataDir = NewDir("data");
    public readonly string ServerDir;
    public string Account = "player1";
    public string HttpProxy;
    readonly bool ownsServer;

    public PlayerRun(string serverDir = null)
    {
        ownsServer = serverDir == null;
        ServerDir = serverDir ?? NewDir("server");
    }

    public string Run(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        start.Environment["PERSISTENT_DATA_PATH"] = DataDir;
        start.Environment["GAMESPARKS_STANDIN_DIR"] = ServerDir;
        start.Environment["GOOGLE_ACCOUNT"] = Account;
        if (HttpProxy != null) start.Environment["HTTP_PROXY"] = HttpProxy;
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(300_000)) process.Kill(true);
        return output + error.Result;
    }

    static string NewDir(string kind)
    {
        var dir = Path.Combine(Path.GetTempPath(), "game-tests", kind + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public void Dispose()
    {
        try { Directory.Delete(DataDir, true); if (ownsServer) Directory.Delete(ServerDir, true); } catch (IOException) { }
    }
}
