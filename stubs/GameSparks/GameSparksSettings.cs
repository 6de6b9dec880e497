// Stands in for the GameSparks client SDK's settings holder: plain values the game sets; the
// in-process server stand-in needs none of them. Written from the game's callers, not from any vendor code.
public class GameSparksSettings
{
    public static GameSparksSettings Instance { get; } = new GameSparksSettings();
    public static string ApiKey { get; set; }
    public static string ApiSecret { get; set; }
    public static bool PreviewBuild { get; set; }
    public static bool DebugBuild { get; set; }
}
