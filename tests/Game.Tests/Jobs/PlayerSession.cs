using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

// The player program driven line by line, with PlayerRun's folders, for jobs where the next touch depends on what
// the screen shows (which answer is right). Send runs commands and returns what they printed: an unknown command
// makes the player print its help line without running game time, which marks the end of the answer.
public sealed class PlayerSession : IDisposable
{
    readonly Process process;
    public readonly StringBuilder Output = new StringBuilder();

    public PlayerSession(PlayerRun run)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        start.Environment["PERSISTENT_DATA_PATH"] = run.DataDir;
        start.Environment["GAMESPARKS_STANDIN_DIR"] = run.ServerDir;
        start.Environment["GOOGLE_ACCOUNT"] = run.Account;
        process = Process.Start(start);
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (Output) Output.AppendLine(e.Data); };
        process.BeginErrorReadLine();
    }

    public string Send(params string[] commands)
    {
        process.StandardInput.Write(string.Join("\n", commands) + "\nsync\n");
        process.StandardInput.Flush();
        var text = new StringBuilder();
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("commands:")) text.AppendLine(line);
        lock (Output) Output.Append(text);
        return text.ToString();
    }

    public void Dispose()
    {
        try { process.StandardInput.Write("quit\n"); process.StandardInput.Close(); } catch (IOException) { }
        if (!process.WaitForExit(60_000)) process.Kill(true);
        process.Dispose();
    }

    // ---- what a listener knows: the song that plays, and the answers the screen shows -----------------------

    static JObject content;
    static Dictionary<string, string> songs;

    /// <summary>A pack as the game ships it (the server stand-in serves the same).</summary>
    public static JToken Pack(string bundleId) =>
        (content ??= JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "DefaultConfigs", "defaultContentData.json"))))
            .SelectToken("scriptData.bundles").First(b => (string)b["bundleId"] == bundleId);

    /// <summary>Song name of each track code, from the packs the game ships (the server stand-in serves the same).</summary>
    public static string SongOf(string code)
    {
        if (songs == null)
        {
            Pack("01_starter_pack");
            songs = content.SelectTokens("scriptData.bundles[*]..tracks[*]").Concat(content.SelectTokens("scriptData.bundles[*].wrongTracks[*]"))
                .GroupBy(t => (string)t["code"]).ToDictionary(g => g.Key, g => (string)g.First()["name"]);
        }
        return songs[code];
    }

    /// <summary>The code of the track playing now (the last one the player started).</summary>
    public string PlayingCode()
    {
        lock (Output) return Regex.Matches(Output.ToString(), @"PlayTrack (\S+)").Last().Groups[1].Value;
    }

    /// <summary>The three song names on the game screen (the solo one, or the live battle's), in button order.</summary>
    public static string[] Answers(string screen, string view = "GameView") =>
        Regex.Matches(screen.Substring(screen.IndexOf("[" + view + "]")), @"^  SongName: (.*)$", RegexOptions.Multiline).Take(3).Select(m => m.Groups[1].Value.Trim()).ToArray();

    /// <summary>Presses the right answer (or the first wrong one) of the question on screen; returns the button pressed.</summary>
    public string Answer(bool right, string view = "GameView")
    {
        var answers = Answers(Send("screen"), view);
        var song = SongOf(PlayingCode());
        int index = Array.FindIndex(answers, a => (a == song) == right);
        var button = "Button" + (index + 1) + "/AnswerButton";
        Send("press " + view + " " + button);
        return button;
    }

    public static string Value(string screen, string view, string label) =>
        Regex.Match(screen.Substring(screen.IndexOf("[" + view + "]")), "^  " + Regex.Escape(label) + @": (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
}
