/// <summary>
/// A challenge metric: the index into a bundle's challengeValues and into each difficulty's
/// challenge list (GameplayModule and PlayerProfile fill the slots).
/// </summary>
public enum ChallengeType
{
    StarsLevel1,
    StarsLevel2,
    StarsLevel3,
    StarsTotal,
    BattlesPlayed,
    BattlesWon,
    CorrectAnswers,
    Streak10,
    Streak3,
    Streak5,
    Streak7,
    FastCombos,
    StarsCollected,
    BattlesWonTotal,
    CorrectAnswersTotal,
    Streak10Total
}
