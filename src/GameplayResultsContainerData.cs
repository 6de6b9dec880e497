/*
 * Serializable end-of-game summary for a bundle level: disc, combo, star, coin and XP counts plus
 * level-up, chart and high-score flags.
 */
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;

[System.Serializable]
public class GameplayResultsContainerData
{
	public string BundleId;
    public int BundleLevel;
    public int TotalDiscs;
    public int ComboDiscs;
    public int TotalStars;
    public int Coins;
    public int XP;
    public bool LeveledUp;
    public bool NewChartPosition;
    public bool NewHighScore;
}
