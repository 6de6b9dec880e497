using System.Collections.Generic;
using MELLENIA.Gameplay;
using MELLENIA.RTPVP;

/// <summary>
/// What a finished real-time battle hands to the results screens.
/// </summary>
public struct RTBattleResultsContent
{
    public string bundleID;
    public List<RTPVPGameQuiz> questions;
    public List<string> downloadableCodes;
    public PlayerData localPlayer;
    public PlayerData otherPlayer;
    public int Star1Val;
    public int Star2Val;
    public int Star3Val;
}
