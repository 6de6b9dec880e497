using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

// The player program run inside this test process, for tests that need what no setting of the player gives: "pay",
// the test's own call that sets the billing stand-in to paid (AndroidPlugins.BillingPlugin.PurchasesPaid) from then
// on, and "show <popup key>", which opens a popup that no button of this version opens (the VIP offer). The game
// keeps its singletons in statics, so the run loads the player, the game and the stand-ins into an assembly load
// context of its own (fresh statics, nothing shared with other tests); folders as in PlayerRun (Folders runs the
// player out of process on them). Frames run slower here than in the player's own process (the engine waits for the
// test host's busy pool threads), so keep in-process runs short.
public sealed class PaidPlayerRun : IDisposable
{
    public readonly PlayerRun Folders = new PlayerRun();

    sealed class PlayerContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name) =>
            name.Name == "Player" || name.Name == "Game" || name.Name == "Stubs"
                ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    // The console's lines; "show <key>" and "pay" run between two commands.
    sealed class Commands : TextReader
    {
        readonly Queue<string> lines;
        readonly Action<string> show, pay;
        public Commands(IEnumerable<string> lines, Action<string> show, Action<string> pay) { this.lines = new Queue<string>(lines); this.show = show; this.pay = pay; }

        public override string ReadLine()
        {
            if (lines.Count == 0) return null;
            var line = lines.Dequeue();
            if (line == "pay") { pay(line); return "wait 0.5"; }
            if (!line.StartsWith("show ")) return line;
            try { show(line.Substring(5)); }
            catch (TargetInvocationException e) { Console.WriteLine("> " + e.InnerException); }
            return "wait 0.5";
        }
    }

    public string Run(params string[] commands)
    {
        var context = new PlayerContext();
        var player = context.LoadFromAssemblyName(new AssemblyName("Player"));
        var game = context.LoadFromAssemblyName(new AssemblyName("Game"));
        var stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
        var paid = stubs.GetType("AndroidPlugins.BillingPlugin", true).GetField("PurchasesPaid");
        var gui = game.GetType("MELLENIA.GUI.GUISystem", true);
        void Show(string key)
        {
            var instance = gui.GetProperty("Instance").GetValue(null);
            gui.GetMethod("ShowPopup").Invoke(instance, new object[] { key, null });
        }

        var (oldIn, oldOut) = (Console.In, Console.Out);
        var (oldData, oldServer) = (Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH"), Environment.GetEnvironmentVariable("GAMESPARKS_STANDIN_DIR"));
        var output = new StringWriter();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Folders.DataDir);
        Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", Folders.ServerDir);
        try
        {
            Console.SetIn(new Commands(new List<string>(commands) { "quit" }, Show, _ => paid.SetValue(null, true)));
            Console.SetOut(output);
            player.GetType("Program", true).GetMethod("Main").Invoke(null, null);
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", oldData);
            Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", oldServer);
        }
        return output.ToString();
    }

    public void Dispose() => Folders.Dispose();
}
