using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

// The player program run inside this test process, for tests that need what no setting of the player gives: the
// billing stand-in answering paid (AndroidPlugins.BillingPlugin.PurchasesPaid, set here by the test's own call), and
// "show <popup key>", which opens a popup that no button of this version opens (the VIP offer). The game keeps its
// singletons in statics, so each run loads the player, the game and the stand-ins into an assembly load context of
// its own (fresh statics, nothing shared with other tests); folders as in PlayerRun, kept across runs.
public sealed class PaidPlayerRun : IDisposable
{
    readonly PlayerRun folders = new PlayerRun();
    public string ServerDir => folders.ServerDir;

    sealed class PlayerContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name) =>
            name.Name == "Player" || name.Name == "Game" || name.Name == "Stubs"
                ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    // The console's lines; "show <key>" opens that popup through the game's GUISystem between two commands.
    sealed class Commands : TextReader
    {
        readonly Queue<string> lines;
        readonly Action<string> show;
        public Commands(IEnumerable<string> lines, Action<string> show) { this.lines = new Queue<string>(lines); this.show = show; }

        public override string ReadLine()
        {
            if (lines.Count == 0) return null;
            var line = lines.Dequeue();
            if (!line.StartsWith("show ")) return line;
            show(line.Substring(5));
            return "wait 0.5";
        }
    }

    public string Run(bool paid, params string[] commands)
    {
        var context = new PlayerContext();
        var player = context.LoadFromAssemblyName(new AssemblyName("Player"));
        var game = context.LoadFromAssemblyName(new AssemblyName("Game"));
        var stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
        stubs.GetType("AndroidPlugins.BillingPlugin", true).GetField("PurchasesPaid").SetValue(null, paid);
        var gui = game.GetType("MELLENIA.GUI.GUISystem", true);
        void Show(string key)
        {
            var instance = gui.GetProperty("Instance").GetValue(null);
            gui.GetMethod("ShowPopup").Invoke(instance, new object[] { key, null });
        }

        var (oldIn, oldOut) = (Console.In, Console.Out);
        var output = new StringWriter();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folders.DataDir);
        Environment.SetEnvironmentVariable("GAMESPARKS_STANDIN_DIR", folders.ServerDir);
        try
        {
            Console.SetIn(new Commands(new List<string>(commands) { "quit" }, Show));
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
