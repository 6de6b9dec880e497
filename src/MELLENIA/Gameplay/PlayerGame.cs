/*
 * Serializable game records: PlayerGame holds the match ids, backend state strings, quizzes and
 * the two players. PlayerData holds each player's totals and per-track results, and GameQuiz holds
 * the answer options with the index of the right one. PlayerGame also derives the game mode, fills
 * a textbox with how long ago the game happened plus its bundle, picks the opponent relative to
 * the local user, and reads customMatchState to decide whether a battle still needs attention.
 */
namespace MELLENIA.Gameplay
{
	using System;
	using System.Collections.Generic;
	using GameSparks.Core;

	using MELLENIA.Cache;
	using MELLENIA.Utils;
	using MELLENIA.PlayerProfile;
	using MELLENIA.BackendConnection;
	using UnityEngine;

	[Serializable]
	public class PlayerGame
	{
		public enum ActiveType
		{
			Result,
			RechallengeEnd,
			AcceptDecline,
			DeclineAcknowledge,
			Issued,
			MAX
		}

		public enum GameState
		{
			ISSUED,
			RECEIVED,
			RUNNING,
			COMPLETE,
			DECLINED
		}

		/// <summary>
		/// NonSerialized fields are left out of serialization and come back as defaults after
		/// deserializing.
		/// </summary>
		[NonSerialized]
		public bool isSOTD;
		[NonSerialized]
		public DateTime lastNudgeAt;

		public string gameId;
		public string challengeInstanceId;
		public string challengeState;
		public string customMatchState;
		public bool isMultiplayer;
		public bool isRealtime;
		public bool isFinished;
		public string bundleId;
		public int level;
		public float trackDuration;
		public bool ispvp = true;

		public List<GameQuiz> Quizes;
		public GameQuiz QuizToReplace;
		public List<string> correctAnswers = new List<string>();
		public string challengeMasterId;
		public PlayerData playerOne;
		public PlayerData playerTwo;
		public long CreatedAt;
		public long finishedAt;

		public List<string> skippedUids;
		public bool NoNeedToCheck;

		public string OwnerName;

		public string prevChallengeInstanceId;

		/// <summary>
		/// Times are stored as UtcNow ticks; new DateTime(ticks) turns them back into dates.
		/// </summary>
		public PlayerGame() {
			CreatedAt = DateTime.UtcNow.Ticks;
		}


		public void Finished() {
			FinishedAt = DateTime.UtcNow.Ticks;
		}

		/// <summary>
		/// A finishedAt of 0 means Finished was never called, so the creation time stands in.
		/// </summary>
		public long FinishedAt {
			get { 
				return finishedAt == 0 ? CreatedAt : finishedAt;
			}
			set { 
				finishedAt = value;
			}
		}

		public GameMode GetGameMode() {
			// isRealtime only matters when isMultiplayer is set; any single-player game is Bundle
			// mode.
			return isMultiplayer ? (isRealtime ? GameMode.Realtime : GameMode.Multiplayer) : GameMode.Bundle;
		}

		public void SetTextboxToTimeAndBundle(UITextbox textbox, bool createdTime = false) {
			MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(this.bundleId);
			DateTime currentUtcTime = DateTime.UtcNow;
			DateTime dateTimeToCalculate;

			// Completed challenges are aged from their finish time, all others from their creation
			// time.
			if (this.challengeState == "COMPLETE") {
				dateTimeToCalculate = new DateTime (this.FinishedAt);
			} else {
				dateTimeToCalculate = new DateTime (this.CreatedAt);
			}

			TimeSpan difference = DateTime.UtcNow - dateTimeToCalculate;

			if (UnitySingleton<UILocalisation>.Instance.Enabled) {
				textbox.ResetLocalisationTokens ();

				// The localised path passes bundleId as the pack name token, while the plain-text
				// path below shows bundle.Name.
				textbox.SetLocalisationToken (UILocalisation.TokenType.PackName, bundle.bundleId, true);

				// Each unit is chosen once its total reaches 1, and the plural key with an Amount
				// token is used only when the component exceeds 1; e.g. 1 day 20 hours gives Days
				// 1 and the singular key, and 50 hours gives Days 2 and the plural key.
				if (difference.TotalDays >= 1) {
					if (difference.Days > 1) {
						textbox.SetLocalisationToken (UILocalisation.TokenType.Amount, difference.Days.ToString (), false);
						textbox.SetLocalisationKey ("text_timeandbundle_daysago");
					} else {
						textbox.SetLocalisationKey ("text_timeandbundle_dayago");
					}
				}
				else if (difference.TotalHours >= 1) {
					if (difference.Hours > 1) {
						textbox.SetLocalisationToken (UILocalisation.TokenType.Amount, difference.Hours.ToString (), false);
						textbox.SetLocalisationKey ("text_timeandbundle_hoursago");
					} else {
						textbox.SetLocalisationKey ("text_timeandbundle_hourago");
					}
				}
				else if (difference.TotalMinutes >= 1) {
					if (difference.Minutes > 1) {
						textbox.SetLocalisationToken (UILocalisation.TokenType.Amount, difference.Minutes.ToString (), false);
						textbox.SetLocalisationKey ("text_timeandbundle_minutesago");
					} else {
						textbox.SetLocalisationKey ("text_timeandbundle_minuteago");
					}
				} else {
					if (difference.Seconds > 1) {
						textbox.SetLocalisationToken (UILocalisation.TokenType.Amount, difference.Seconds.ToString (), false);
						textbox.SetLocalisationKey ("text_timeandbundle_secondsago");
					} else {
						textbox.SetLocalisationKey ("text_timeandbundle_secondago");
					}
				}


				textbox.Localise ();
			} else {
				string timeAgo = string.Empty;
				// Thresholds here are strict, so a unit is used only once its total exceeds 1,
				// e.g. 90 minutes reads "1 hour ago".
				if (difference.TotalDays > 1)
				{
					timeAgo = string.Format("{0} day{1} ago", difference.Days, difference.Days > 1 ? "s" : string.Empty);
				} else if (difference.TotalHours > 1) {
					timeAgo = string.Format("{0} hour{1} ago", difference.Hours, difference.Hours > 1 ? "s" : string.Empty);
				} else if (difference.TotalMinutes > 1) {
					timeAgo = string.Format("{0} minute{1} ago", difference.Minutes, difference.Minutes > 1 ? "s" : string.Empty);
				} else {
					timeAgo = string.Format("{0} second{1} ago", difference.Seconds, difference.Seconds > 1 ? "s" : string.Empty);
				}

				textbox.SetText(string.Format("{0} - {1}", timeAgo, bundle.Name));
			}
		}

		public PlayerData GetOpponentData() {
			// If neither player matches the local user id, playerOne is returned.
			return playerOne.uid == PlayerProfile.Instance.UserId ? playerTwo : playerOne;
		}

		public bool IsActiveBattle() {
			// The three P2 result or decline states are active only for the local user who is
			// playerOne; any state not listed counts as inactive.
			switch (this.customMatchState) {
			case "P2_DECLINE":
			case "P2_RESULT_CONTINUE":
			case "P2_RESULT_END": 
				return this.playerOne.uid == ServerConnection.Instance.GamesparkUserId;
			case "P1_ISSUED": 
			case "P2_PLAYED":
				return true;
			case "COMPLETE":
			case "DECLINED":
				return false;
			}

			return false;
		}

	}




	[Serializable]
	public class PlayerData
	{
		public string uid;
		public string displayName;
		public string fbId;
		public string twId;
		public string profilePicture;
		public int totalXP;
		public int totalStars;
		public int totalDiscs;
		public int disksWithoutBonus;
		public bool isHighScore;
		public int earnedCoins;
		public int earnedXP;
		public bool LeveledUP;
		public int[] challengeValues;
		public int lastPlayedTrack;
		public string lastPlayedBundleID;
		public List<PlayerTrackData> trackData;
		public float avgAnswerTime;
		public bool postedOnFacebook;
		public bool postedOnTwitter;

		/// <summary>
		/// Disks beyond those earned without bonus, floored at 0, e.g. 12 total with 9 without
		/// bonus gives 3.
		/// </summary>
		public int ComboDisks {
			get {
				return Mathf.Max(this.totalDiscs - this.disksWithoutBonus, 0);
			}
		}
		
		public bool IsMoozzo {
			get { return IsMoozzoUid(this.uid); }
		}
		
		/// <summary>
		/// Plain string equality against the fixed MoozzoUid constant.
		/// </summary>
		public static bool IsMoozzoUid(string uid) {
			return uid == MoozzoUid;
		}
		
		private static PlayerData _moozzo = null;
		
		/// <summary>
		/// Built on first access and cached in a static field, so every caller shares one instance
		/// and sees changes made to it.
		/// </summary>
		public static PlayerData Moozzo {
			get {
				if (_moozzo == null) {
					_moozzo = new PlayerData() {
						uid = MoozzoUid,
						fbId = null,
						twId = null,
						displayName = MoozzoDisplayName,
						profilePicture = MoozzoProfilePicture,
						avgAnswerTime = 0f,
						disksWithoutBonus = 0,
						earnedCoins = 0,
						isHighScore = false,
						lastPlayedTrack = 0,
						postedOnFacebook = false,
						postedOnTwitter = false,
						totalDiscs = 7354,
						totalStars = 0,
						trackData = new List<PlayerTrackData>()
					};
				}
				return _moozzo;
			}
		}
		
		public const string MoozzoUid = "577e4d9b1dd4d55b3f19e74c";
		public const string MoozzoDisplayName = "Moozzo";
		public const string MoozzoProfilePicture = "moozzo_avatar";
	}





	/// <summary>
	/// Per-track result of one player, listed in PlayerData.trackData.
	/// </summary>
	[Serializable]
	public class PlayerTrackData
	{
		public string trackId;
		public bool isPlayed;
		public int discsEarned;
		public float answerTime;
	}





	[Serializable]
	public class GameQuiz
	{
		public List<TrackData> Answers;
		public int RightTrackIndex;

		/// <summary>
		/// Answers must be non-null; an index below 0 or at or past Count, such as -1, returns null
		/// instead of throwing.
		/// </summary>
		public TrackData RightAnswer {
			get {
				if (this.RightTrackIndex < 0 || this.RightTrackIndex >= this.Answers.Count) {
					return null;
				}
				
				return this.Answers [this.RightTrackIndex];
			}
		}
	}

}
