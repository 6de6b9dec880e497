using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

// The player program run inside this test process, for the part of a test where the billing stand-in answers paid:
// the test's own call sets AndroidPlugins.BillingPlugin.PurchasesPaid, which no setting of the player can. The game
// keeps its singletons in statics, so the player, the game and the stand-ins are loaded into an assembly load
// context of their own (fresh statics, nothing shared with other tests); console and data folders as in PlayerRun.
public sealed class PaidPlayerRun : IDisposable
{
    readonly PlayerRun folders = new PlayerRun();
    public string ServerDir => folders.ServerDir;

    sealed class PlayerContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return name.Name == "Player" || name.Name == "Game" || name.Name == "Stubs" ? LoadFromAssemblyPath(path) : null;
        }
    }

    public string Run(params string[] commands)
    {
        var context = new PlayerContext();
        var player = context.LoadFromAssemblyName(new AssemblyName("Player"));
        var stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
        stubs.GetType("AndroidPlugins.BillingPlugin", true).GetField("PurchasesPaid").SetValue(null, true);

        var (oldIn, oldOut) = (Console.In, Console.Out);
        var output = new StringWriter();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folders.DataDir);
        Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", folders.ServerDir);
        try
        {
            Console.SetIn(new StringReader(string.Join("\n", commands) + "\nquit\n"));
            Console.SetOut(output);
            player.GetType("Program", true).GetMethod("Main").Invoke(null, null);
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", null);
        }
        return output.ToString();
    }

    public void Dispose() => folders.Dispose();
}
