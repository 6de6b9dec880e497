/*
 * Runs one client's side of a real-time two-player quiz match over a GameSparks RT connection. The
 * match-found constructor registers the connection callbacks and connects. SetGameData then takes
 * the match data, builds both players' records and combo controllers, and starts loading the audio
 * tracks; once all are loaded it sends CONTENT_DOWNLOADED. From then on, incoming packets drive
 * the match through the countdown, each round's start, each round's end with per-player scores,
 * and the game's end, and each step is raised to listeners as an event. Per-round state lives in
 * LocalPlayer and OtherPlayer, whose track lists are indexed by the round number last set by
 * ROUND_STARTED.
 */
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.Utils;
using GameSparks.Api.Messages;
using GameSparks.Core;
using GameSparks.RT;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLENIA.RTPVP
{
    public class RTPVPGameplay
    {
        private const string TAG = "RT_GP";

        public event Action EvOnRoomCreated;
        public event Action EvOnDataReceived;
        /// <summary>
        /// Raised after each loaded track with the number loaded so far and the total number to
        /// load.
        /// </summary>
        public event Action<int, int> EvOnTrackLoaded;
        public event Action EvShowCountdown;
        public event Action<int> EvStartRound;
        /// <summary>
        /// Carries the local player's round result, which is null when the local player didn't
        /// answer, and the local running disc total.
        /// </summary>
        public event Action<RTPVPRoundResult, int> EvEndRound;
        public event Action EvEndGame;

        public ComboController ComboControllerLocal { get; private set; }
        public ComboController ComboControllerOther { get; private set; }
        public string MatchId { get; private set; }
        public RTPVPGameData GameData { get; private set; }
        public PlayerData LocalPlayer { get; private set; }
        public PlayerData OtherPlayer { get; private set; }

        /// <summary>
        /// Picks a level object of the current bundle by GameData.bundleLevel: 1 gives level1, 2
        /// gives level2, and any other value gives level3. GameData must already be set.
        /// </summary>
        public MusicBundleLevel CurrentMusicBundleLevel
        {
            get
            {
                var bundle = MELLENIAContentProvider.Instance.GetBundle(GameData.bundleId);
                return GameData.bundleLevel == 1 ? bundle.level1 :
                   GameData.bundleLevel == 2 ? bundle.level2 :
                     bundle.level3;
            }
        }


        /// <summary>
        /// Holds the clips for the match, keyed by download code; its Count is read as loading
        /// progress.
        /// </summary>
        private readonly AssetsContainer<AudioClip> _tracksContainer = new AssetsContainer<AudioClip>();

        private GameSparksRTUnity _RTConnection;
        /// <summary>
        /// Round index from the last ROUND_STARTED packet; it indexes both players' trackData.
        /// </summary>
        private int _currentRound;
        /// <summary>
        /// True on the side that started the game; only that side sends INIT_ROOM.
        /// </summary>
        private bool _isMaster;
        private string _roomName;

        private RTPVPRoundResult _roundResult;

        /// <summary>
        /// Sets up state only: it neither configures nor connects the RT session, so no handlers
        /// are attached through this constructor.
        /// </summary>
        public RTPVPGameplay(bool isMaster, string roomName)
        {
            _isMaster = isMaster;
            _roomName = roomName;
            _RTConnection = GameSparksRTUnity.Instance;
        }

        public RTPVPGameplay(MatchFoundMessage obj, bool isMaster, string roomName)
        {
            _isMaster = isMaster;
            _roomName = roomName;
            MatchId = obj.MatchId;

            _RTConnection = GameSparksRTUnity.Instance;

            // Handlers are registered before Connect is called, so the connect, disconnect,
            // room-created and packet callbacks all route into this instance.
            _RTConnection.Configure(obj,
                OnPlayerConnect,
                OnPlayerDisconnect,
                OnRoomCreated,
                OnPacketReceived);

            _RTConnection.Connect();
        }

        /// <summary>
        /// Must run before round packets are handled, since they read GameData, LocalPlayer and the
        /// combo controllers. On the master side, the room name is sent as INIT_ROOM before
        /// anything else. Then both players' records are built, listeners are told the data is in,
        /// and track loading starts.
        /// </summary>
        public void SetGameData(RTPVPGameData data)
        {
            LogData("set game data");

            if (_isMaster)
            {
                SendPacket(_roomName, OpCodes.INIT_ROOM);
            }

            GameData = data;

            // Both controllers start from the same bundle level, one per player, and each gets one
            // CheckPoints call per ROUND_ENDED.
            ComboControllerLocal = new ComboController(data.bundleLevel);
            ComboControllerOther = new ComboController(data.bundleLevel);

            UpdatePlayersData();
            FireOnDataReceived();
            InitLoadTracks();
        }

        public void Disconnect()
        {
            if (_RTConnection != null)
            {
                _RTConnection.Disconnect();
            }
        }

        /// <summary>
        /// Clears all match state, disconnects and releases the loaded tracks; afterwards the
        /// instance holds no connection.
        /// </summary>
        public void Dispose()
        {
            MatchId = null;
            GameData = null;
            LocalPlayer = null;
            OtherPlayer = null;

            _RTConnection.Disconnect();
            _RTConnection = null;

            _currentRound = 0;
            _isMaster = false;
            _roomName = null;
            _roundResult = null;

            _tracksContainer.Dispose();
        }

        /// <summary>
        /// Sends the chosen track index to the server; the scoring comes back later in ROUND_ENDED,
        /// not from this call.
        /// </summary>
        public void OnPlayerAnswered(int trackIndex)
        {
            SendPacket(trackIndex, OpCodes.PLAYER_ANSWERED);
        }

        /// <summary>
        /// Coins are a win bonus plus a share of discs. Only a strict win earns the bonus, which is
        /// the bundle's pvpReward or 5 if the bundle can't be found; a tie earns none. The share is
        /// totalDiscs times GameCoinsPercentage, rounded down. Example: 40 discs against 30, with
        /// pvpReward 10 and a percentage of 0.1, gives 10 + floor(4.0) = 14.
        /// </summary>
        public int GetWonCoins()
        {
            int pvpReward = 0;

            if (LocalPlayer.totalDiscs > OtherPlayer.totalDiscs)
            {
                var bundle = MELLENIAContentProvider.Instance.GetBundle(GameData.bundleId);
                if (bundle == null)
                {
                    pvpReward = 5;
                }
                else
                {
                    pvpReward = bundle.pvpReward;
                }
            }

            int gameReward = Mathf.FloorToInt(LocalPlayer.totalDiscs * AppConstants.Instance.GameCoinsPercentage);
            return pvpReward + gameReward;
        }

        /// <summary>
        /// Picks the local player from GameData.playerData by matching the profile's user id, and
        /// takes the other player as the first entry with a different id. A missing player gets a
        /// record filled from the profile or from placeholder values. Empty track lists are filled
        /// with one blank entry per quiz round, so round indices can be written straight into them.
        /// </summary>
        private void UpdatePlayersData()
        {
            if (GameData.playerData != null)
            {
                LocalPlayer = GameData.playerData.Find(u => u.uid == PlayerProfile.PlayerProfile.Instance.UserId);
                OtherPlayer = GameData.playerData.Find(u => u.uid != PlayerProfile.PlayerProfile.Instance.UserId);
            }

            if (LocalPlayer == null)
            {
                LocalPlayer = new PlayerData();
                LocalPlayer.uid = PlayerProfile.PlayerProfile.Instance.UserId;
                LocalPlayer.displayName = PlayerProfile.PlayerProfile.Instance.DisplayName;
                LocalPlayer.fbId = PlayerProfile.PlayerProfile.Instance.FbId;
                LocalPlayer.profilePicture = PlayerProfile.PlayerProfile.Instance.ProfilePicture;
            }
            if (OtherPlayer == null)
            {
                OtherPlayer = new PlayerData();
                OtherPlayer.uid = "---------";
                OtherPlayer.displayName = "othr player";
                OtherPlayer.fbId = string.Empty;
                OtherPlayer.profilePicture = string.Empty;
            }

            if (LocalPlayer.trackData == null || LocalPlayer.trackData.Count == 0)
            {
                LocalPlayer.trackData = new List<PlayerTrackData>();
                for (int i = 0; i < GameData.quiz.Count; i++)
                {
                    LocalPlayer.trackData.Add(new PlayerTrackData
                    {
                        answerTime = 0f,
                        discsEarned = 0,
                        isPlayed = false,
                        trackId = string.Empty
                    });
                }
            }

            if (OtherPlayer.trackData == null || OtherPlayer.trackData.Count == 0)
            {
                OtherPlayer.trackData = new List<PlayerTrackData>();
                for (int i = 0; i < GameData.quiz.Count; i++)
                {
                    OtherPlayer.trackData.Add(new PlayerTrackData
                    {
                        answerTime = 0f,
                        discsEarned = 0,
                        isPlayed = false,
                        trackId = string.Empty
                    });
                }
            }
        }

        /// <summary>
        /// Dispatches on the packet's opcode. When a payload is used, it sits in slot 2 of the
        /// data, the same slot SendPacket writes.
        /// </summary>
        private void OnPacketReceived(RTPacket message)
        {
            LogData("\t -> RECEIVED: " + message.OpCode + "\n");

            switch (message.OpCode)
            {
                case OpCodes.SHOW_COWNTDOWN:
                    FireOnPlayIntro();
                    break;

                // Sets the current round before listeners see it, then clears the previous round's
                // result.
                case OpCodes.ROUND_STARTED:
                    int rndIndex = message.Data.GetInt(2).Value;
                    _currentRound = rndIndex;
                    FireStartRound(_currentRound);
                    _roundResult = null;
                    break;

                // The payload is a JSON object keyed by user id. Each entry holds that player's
                // clearScore, comboScore, score and answerDuration, and sometimes answered.
                case OpCodes.ROUND_ENDED:
                    string serverData = message.Data.GetString(2);

                    LogData(serverData);

                    var obj = MiniJSON.Json.Deserialize(serverData) as Dictionary<string, object>;

                    if (obj.ContainsKey(LocalPlayer.uid))
                    {
                        var localResult = obj[LocalPlayer.uid] as Dictionary<string, object>;
                        int localClearScore = Convert.ToInt32(localResult["clearScore"]);
                        int localComboScore = Convert.ToInt32(localResult["comboScore"]);
                        int localScore = Convert.ToInt32(localResult["score"]);
                        // answerDuration is scaled by 0.001, so 1500 becomes 1.5.
                        float localAnswerTime = Convert.ToSingle(localResult["answerDuration"]) * 0.001f;

                        // A result without an answered key counts as answered.
                        bool answered = true;
                        if (localResult.ContainsKey("answered"))
                        {
                            answered = Convert.ToBoolean(localResult["answered"]);
                        }

                        LocalPlayer.trackData[_currentRound].discsEarned = localScore;
                        LocalPlayer.trackData[_currentRound].answerTime = localAnswerTime;
                        LocalPlayer.trackData[_currentRound].isPlayed = answered;
                        // Totals accumulate across rounds, and stars are recomputed from the new
                        // total.
                        LocalPlayer.totalDiscs += localScore;
                        LocalPlayer.disksWithoutBonus += localClearScore;

                        LocalPlayer.totalStars = GetStarsForDiscsAmount(LocalPlayer.totalDiscs);

                        // The combo controller recomputes the round's points from the clear score
                        // and the answer time. A disagreement with the server's score is only
                        // logged, and the server's score is the one kept.
                        int points = ComboControllerLocal.CheckPoints(localClearScore > 0, localAnswerTime, localClearScore);

                        if (points != localScore)
                        {
                            Debug.LogErrorFormat("Invalid server combo: {0} | clearDisk: {1} | disks: {2}", localComboScore, localClearScore, localScore);
                        }
                    }
                    else
                    {
                        // A player missing from the payload scores zero for the round and is
                        // marked unplayed; answerTime and totals stay as they were. The controller
                        // still gets a no-clear call, so each controller sees one call per round.
                        LocalPlayer.trackData[_currentRound].discsEarned = 0;
                        LocalPlayer.trackData[_currentRound].isPlayed = false;

                        ComboControllerLocal.CheckPoints(false, 0f, 0);
                    }

                    // Same handling as for the local player, applied to the other player's record
                    // and controller.
                    if (obj.ContainsKey(OtherPlayer.uid))
                    {
                        var otherResult = obj[OtherPlayer.uid] as Dictionary<string, object>;
                        int otherClearScore = Convert.ToInt32(otherResult["clearScore"]);
                        int otherComboScore = Convert.ToInt32(otherResult["comboScore"]);
                        int otherScore = Convert.ToInt32(otherResult["score"]);
                        float otherAnswerTime = Convert.ToSingle(otherResult["answerDuration"]) * 0.001f;

                        bool answered = true;
                        if (otherResult.ContainsKey("answered"))
                        {
                            answered = Convert.ToBoolean(otherResult["answered"]);
                        }

                        OtherPlayer.trackData[_currentRound].discsEarned = otherScore;
                        OtherPlayer.trackData[_currentRound].answerTime = otherAnswerTime;
                        OtherPlayer.trackData[_currentRound].isPlayed = answered;
                        OtherPlayer.totalDiscs += otherScore;
                        OtherPlayer.disksWithoutBonus += otherClearScore;

                        OtherPlayer.totalStars = GetStarsForDiscsAmount(OtherPlayer.totalDiscs);

                        int points = ComboControllerOther.CheckPoints(otherClearScore > 0, otherAnswerTime, otherClearScore);
                        if (points != otherScore)
                        {
                            Debug.LogErrorFormat("Invalid server combo: {0} | clearDisk: {1} | disks: {2}", otherComboScore, otherClearScore, otherScore);
                        }
                    }
                    else
                    {
                        OtherPlayer.trackData[_currentRound].discsEarned = 0;
                        OtherPlayer.trackData[_currentRound].isPlayed = false;
                        ComboControllerOther.CheckPoints(false, 0f, 0);
                    }

                    // Only the local player's result for this round is reported to the UI; a round it
                    // didn't answer reports none.
                    _roundResult = !LocalPlayer.trackData[_currentRound].isPlayed ? null : new RTPVPRoundResult()
                    {
                        score = LocalPlayer.trackData[_currentRound].discsEarned,
                        answerDuration = LocalPlayer.trackData[_currentRound].answerTime
                    };
                    FireEndRound();
                    break;
                // ROUND_RESULT packets are accepted and ignored.
                case OpCodes.ROUND_RESULT:
                    break;

                // The payload is optional. When a player's all_results list is present, it
                // overwrites each round's discsEarned and replaces totalDiscs with their sum; for
                // example, [3, 0, 5] sets 8. totalStars is not recomputed here and keeps its value
                // from the last ROUND_ENDED. Coins and game completion are applied in every case.
                case OpCodes.GAME_ENDED:
                    if (message.Data != null && message.Data.GetString(2) != null)
                    {
                        string roundEndData = message.Data.GetString(2);
                        var detailsObj = MiniJSON.Json.Deserialize(roundEndData) as Dictionary<string, object>;

                        if (detailsObj.ContainsKey(LocalPlayer.uid))
                        {
                            var playerResult = detailsObj[LocalPlayer.uid] as Dictionary<string, object>;
                            if (playerResult.ContainsKey("all_results"))
                            {
                                var discsPerRound = playerResult["all_results"] as List<object>;
                                if (discsPerRound != null)
                                {
                                    int total = 0;
                                    for (int i = 0; i < discsPerRound.Count; i++)
                                    {
                                        int discs = Convert.ToInt32(discsPerRound[i]);
                                        // Index i must be within trackData, which holds one entry
                                        // per quiz round.
                                        LocalPlayer.trackData[i].discsEarned = discs;
                                        total += discs;
                                    }

                                    LocalPlayer.totalDiscs = total;
                                }
                            }
                        }

                        if (detailsObj.ContainsKey(OtherPlayer.uid))
                        {
                            var playerResult = detailsObj[OtherPlayer.uid] as Dictionary<string, object>;
                            if (playerResult.ContainsKey("all_results"))
                            {
                                var discsPerRound = playerResult["all_results"] as List<object>;
                                if (discsPerRound != null)
                                {
                                    int total = 0;
                                    for (int i = 0; i < discsPerRound.Count; i++)
                                    {
                                        int discs = Convert.ToInt32(discsPerRound[i]);
                                        OtherPlayer.trackData[i].discsEarned = discs;

                                        total += discs;
                                    }

                                    OtherPlayer.totalDiscs = total;
                                }
                            }
                        }
                    }

                    FireGameEnded();
                    break;

                default:
                    LogData("\t -> UNHANDLED PACKET: " + message.OpCode + "\n");
                    break;
            }
        }

        /// <summary>
        /// The room-created flag is not read; listeners are told in every case.
        /// </summary>
        private void OnRoomCreated(bool obj)
        {
            FireOnRoomCreated();
        }

        private void OnPlayerDisconnect(int obj)
        {
            LogData("OnPlayerDisconnect" + obj);
        }

        private void OnPlayerConnect(int obj)
        {
            LogData("OnPlayerConnect" + obj);
        }

        /// <summary>
        /// Returns 0 when the bundle is unknown; otherwise the bundle converts discs to stars for
        /// the current level.
        /// </summary>
        public int GetStarsForDiscsAmount(int discs)
        {
            var bundle = MELLENIAContentProvider.Instance.GetBundle(GameData.bundleId);
            if (bundle == null)
            {
                return 0;
            }

            int stars = bundle.CalculateStarsForDiscs(discs, GameData.bundleLevel);
            return stars;
        }

        /// <summary>
        /// Releases any loaded clip whose code isn't in this match's list, then requests every
        /// listed code; each completed load goes to OnTrackLoaded.
        /// </summary>
        private void InitLoadTracks()
        {
            var trackIds = GameData.downloadableCodes;

            _tracksContainer.Unload(trackId =>
            {
                return !trackIds.Contains(trackId);
            });

            foreach (var trackId in trackIds)
            {
                _tracksContainer.LoadAsset(trackId, OnTrackLoaded);
            }
        }

        /// <summary>
        /// Reports progress after each load, and sends CONTENT_DOWNLOADED once the container holds
        /// at least as many clips as there are listed codes. With 3 codes, listeners see 1/3, 2/3
        /// and then 3/3, followed by the packet.
        /// </summary>
        private void OnTrackLoaded(string key, AudioClip ac)
        {
            int loaded = _tracksContainer.Count;

            FireOnTracksLoaded(loaded, GameData.downloadableCodes.Count);

            if (loaded >= GameData.downloadableCodes.Count)
            {
                OnTracksLoaded();
            }
        }

        private void OnTracksLoaded()
        {
            // The string is only a payload; the opcode is what tells the server this client has
            // its tracks.
            SendPacket("dataLoaded", OpCodes.CONTENT_DOWNLOADED);
        }

        private void FireOnRoomCreated()
        {
            if (EvOnRoomCreated != null)
            {
                EvOnRoomCreated();
            }
        }

        private void FireOnDataReceived()
        {
            if (EvOnDataReceived != null)
            {
                EvOnDataReceived();
            }
        }

        private void FireOnTracksLoaded(int loaded, int total)
        {
            if (EvOnTrackLoaded != null)
            {
                EvOnTrackLoaded(loaded, total);
            }
        }

        private void FireOnPlayIntro()
        {
            if (EvShowCountdown != null)
            {
                EvShowCountdown();
            }
        }

        private void FireStartRound(int round)
        {
            if (EvStartRound != null)
            {
                EvStartRound(round);
            }
        }

        private void FireEndRound()
        {
            if (EvEndRound != null)
            {
                EvEndRound(_roundResult, LocalPlayer.totalDiscs);
            }
        }

        /// <summary>
        /// Applies the match outcome to the profile before listeners hear of the end: coins from
        /// GetWonCoins, a game-finished record whose first argument is also true on a tie, and
        /// stars for the bundle level. A new best star count also triggers SendUpdateBoughtBundle.
        /// </summary>
        private void FireGameEnded()
        {
            var bundle = MELLENIAContentProvider.Instance.GetBundle(GameData.bundleId);

            int wonCoins = GetWonCoins();
            PlayerProfile.PlayerProfile.Instance.AdjustCoins(wonCoins, "h2h");

            PlayerProfile.PlayerProfile.Instance.OnGameFinished(LocalPlayer.totalDiscs >= OtherPlayer.totalDiscs, GameData.bundleId);

            bool newBest = PlayerProfile.PlayerProfile.Instance.SetStars(bundle.bundleId, GameData.bundleLevel, LocalPlayer.totalStars);
            if (newBest)
            {
                PlayerProfile.PlayerProfile.Instance.SendUpdateBoughtBundle(bundle.bundleId, null);
            }

            if (EvEndGame != null)
            {
                EvEndGame();
            }
        }

        /// <summary>
        /// Every packet uses reliable delivery, so a dropped packet is resent.
        /// </summary>
        private void SendPacket(string text, int code)
        {
            LogData("\t <- SENT: " + code + "\n" + text + "\n");

            // The text goes into slot 2, the slot OnPacketReceived reads. The RTData is disposed
            // when the block ends.
            using (RTData data = RTData.Get())
            {
                data.SetString(2, text);
                _RTConnection.SendData(code, GameSparksRT.DeliveryIntent.RELIABLE, data);
            }
        }

        /// <summary>
        /// Int form of SendPacket, used for the answered track index, with the same slot and
        /// delivery.
        /// </summary>
        private void SendPacket(int val, int code)
        {
            LogData("\t <- SENT: " + code + "\n" + val + "\n");

            using (RTData data = RTData.Get())
            {
                data.SetInt(2, val);
                _RTConnection.SendData(code, GameSparksRT.DeliveryIntent.RELIABLE, data);
            }
        }

        /// <summary>
        /// Prefixes each message with TAG in brackets. Every call in this class uses the default,
        /// so only Debug.Log is reached.
        /// </summary>
        private void LogData(string text, bool isError = false)
        {
            if (isError)
            {
                Debug.LogError("[" + TAG + "] " + text);
            }
            else
            {
                Debug.Log("[" + TAG + "] " + text);
            }
        }
    }


    /// <summary>
    /// Match data from the server: quiz sizes each player's track list, downloadableCodes drives
    /// track loading, and bundleId with bundleLevel selects the bundle, the level and the star
    /// rules.
    /// </summary>
    [Serializable]
    public class RTPVPGameData
    {
        public List<RTPVPGameQuiz> quiz;
        public List<string> invitees;
        public List<string> downloadableCodes;
        public List<PlayerData> playerData;

        public string bundleId;
        public int bundleLevel;
        public float duration;
    }

    [Serializable]
    public class RTPVPGameQuiz
    {
        public int round;
        public List<RTPVPGameTrack> tracks;
    }

    [Serializable]
    public class RTPVPGameTrack
    {
        public string author;
        public string name;
        public string shortCode;
        public string albumArtworkCode;
        public int offset;
        public int index;
    }

    /// <summary>
    /// The local player's result for one round, built in ROUND_ENDED only when that round was
    /// answered.
    /// </summary>
    [Serializable]
    public class RTPVPRoundResult
    {
        public int score;
        public float answerDuration;
    }

    /// <summary>
    /// Opcodes shared with the server. This client sends INIT_ROOM, CONTENT_DOWNLOADED and
    /// PLAYER_ANSWERED, and handles SHOW_COWNTDOWN, ROUND_STARTED, ROUND_ENDED, ROUND_RESULT and
    /// GAME_ENDED; any other code is logged as unhandled.
    /// </summary>
    class OpCodes
    {
        public const int CONTENT_DOWNLOADED = 110;
        public const int INIT_ROOM = 100;

        public const int SHOW_COWNTDOWN = 111;

        public const int PLAYER_ANSWERED = 200;

        public const int ROUND_STARTED = 121;
        public const int ROUND_ENDED = 123;
        public const int ROUND_RESULT = 201;
        public const int GAME_ENDED = 131;
    }
}
