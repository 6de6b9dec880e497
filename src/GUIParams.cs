/// <summary>
/// this static class is intendet to be used to centralize all constant values among different gui handld platform
/// like gui dictionary param's separator char or keys for determining localisation tokens ..
/// </summary>
public static class GUIParams
{
	#region Define Keys for dictionary-params extracting
	/// <summary>
	/// Keys for the Dictionary&lt;string, object&gt; passed to ShowGui and UpdateGui. Sender and
	/// receiver must use the same constant; values are case-sensitive, so "XP" and "XPCount" differ
	/// from the lowercase keys.
	/// </summary>
	public const string PlayerAchievements	= "playerAchievements";
    public const string OtherPlayer         = "otherPlayer";
	public const string SubView				= "subview";
	public const string Data				= "data";
	public const string PlayerData			= "playerData";
    public const string Callback            = "callback";
    public const string QuizCount           = "quizCount";
    public const string QuizData            = "quizData";
	public const string BundleId			= "bundleId";
	public const string BundleLevel			= "bundleLevel";
    public const string Progress            = "progress";
    public const string LoadingLocalisationKey  = "loadingText";
	public const string LanguageToken		= "languageToken";
	public const string H2HCounter			= "h2hCounter";
	public const string CoinsCount			= "coinsCount";
	public const string MessageDescOnly		= "messageDescOnly";
	public const string XPCount				= "XPCount";	
	public const string Message				= "message";
    public const string FriendsChallenge    = "friendsChallenge";
    public const string IsNextChallenge     = "isNextChallenge";
	public const string FriendsName			= "friendsName";
	public const string Title 				= "title";
	public const string Friend				= "friend";
	public const string Friends				= "friends";
	public const string FriendInvites		= "friendInvites";
	public const string Id					= "id";
	public const string FacebookId			= "fbid";
	public const string UId					= "uid";
	public const string MaxDisplayName		= "maxDisplayName";
	public const string BundleName			= "bundleName";
	public const string CoverCode			= "coverCode";
	public const string AppId				= "appId";
	public const string Control 	= "ctrl";
	public const string Username 	= "username";
	public const string PackName	= "packName";
	public const string EnergyCount	= "energyCount";
	public const string StarsCount	= "starsCount";
	public const string PlayerName	= "playerName";
	public const string Bundle		= "bundle";
	public const string Bundles		= "bundles";
	public const string EnergyTimestamp = "energyTimestamp";
    public const string GameMode    = "gameMode";

	public const string BundleRank	= "bundleRank";
	public const string BundleScore	= "bundleScore";
	/// <summary>
	/// Unlike most keys these use an upper-case first letter; changing the text breaks any stored
	/// or shared use of the old value.
	/// </summary>
	public const string BundleStats	= "BundleStats";
	public const string BundleChallenges = "BundleChallenges";
	
	public const string ResultsData	= "resultsData";
    public const string LeaderboardData = "leaderData";
	public const string IsRealTime = "isRealtime";
	
	public const string Online		= "online";
	public const string RTPlayerData	= "rtPlayerData";
	public const string RTOpponentData	= "rtOpponentData";
	public const string RTGameRound		= "rtGameRound";
    public const string RTBattleResultsContent = "rtBattleResultsContent";
	
	public const string XP				= "XP";
	public const string Level			= "Level";
	public const string LastPlayedBundle= "LastPlayedBundle";
	public const string LastBoughtBundle= "LastBoughtBundle";
	
	public const string BattleCarouselTarget = "BattleCarouselTarget";
	
	public const string ChallengesCompleted = "ChallengesCompleted";
	
	public const string Challenge		= "Challenge";
	public const string Battles			= "Battles";
	
	public const string TrackData		= "trackData";
	
	public const string OnlyShowAnim	= "onlyShowAnim";
	public const string ConfirmText		= "confirmText";
	public const string ShowReplayButton = "showReplayButton";
	public const string ShowHistory		= "showHistory";
	
	public const string ShowTutorialHeader = "ShowTutorialHeader";
	public const string ShowTutorialFooter = "ShowTutorialFooter";
	
	public const string AppleMusicPlaying = "appleMusicPlaying";
	public const string AppleMusicStopping = "appleMusicStopping";
	
	public const string ShowBackButton = "showBackButton";

	public const string TitleLocalisationKey = "TitleLocalisationKey";
	public const string MessageLocalisationKey = "MessageLocalisationKey";

	#endregion
	
	#region Define Tokens
    /// <summary>
    /// The three token arrays run in parallel: the same index names the same value (player id,
    /// friend name, amount, total, level, pack name, price) for titles, descriptions and loading
    /// text. Add or reorder entries in all three together.
    /// </summary>
    public static string[] MessageTitleTokens = new string[] { 
								"msg_title_player_id", 
								"msg_title_friend_name", 
								"msg_title_amount", 
								"msg_title_total", 
								"msg_title_level", 
								"msg_title_pack_name", 
								"msg_title_price" 
							};

    public static string[] MessageDescriptionTokens = new string[] 
							{ 	"msg_desc_player_id", 
								"msg_desc_friend_name", 
								"msg_desc_amount", 
								"msg_desc_total", 
								"msg_desc_level", 
								"msg_desc_pack_name", 
								"msg_desc_price" 
							};
	public static string[] LoadingTokens = new string[] {
								"loading_player_id", 
								"loading_friend_name", 
								"loading_amount", 
								"loading_total", 
								"loading_level", 
								"loading_pack_name", 
								"loading_price"
							};

	#endregion	
}
