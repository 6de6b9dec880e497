/*
 * Holds the wire names for analytics events and their parameter keys, which callers pass to
 * AnalyticsManager as the event type and as dictionary keys. DeltaDNA and the backend receive the
 * string values, not the field names. Renaming a field stays internal, but editing a value changes
 * what both services record and splits the data across two names.
 */
using UnityEngine;

namespace MELLENIA.Analytics
{
    /// <summary>
    /// Fields are static strings rather than constants, so they can't serve as switch case labels.
    /// AnalyticsManager compares them with == against the event type.
    /// </summary>
    public static class EventsList
    {
        /// <summary>
        /// Most names have the mellenia_ prefix; challenge events use snake_case after it.
        /// </summary>
        public static string transaction = "mellenia_transaction";
        public static string level_up = "mellenia_level_up";
        public static string unlock_bundle = "mellenia_unlock_bundle";
        public static string start_challenge = "mellenia_start_challenge";
        /// <summary>
        /// finished_challenge and quit_challenge are the two events that make TrackEvent flush its
        /// held gameplay events to the backend first.
        /// </summary>
        public static string finished_challenge = "mellenia_finished_challenge";
        public static string restart_challenge = "mellenia_restart_challenge";
        public static string accept_challenge = "mellenia_accept_challenge";
        public static string decline_challenge = "mellenia_decline_challenge";
        public static string quit_challenge = "mellenia_quit_challenge";
        public static string tutorial_coin_reward = "mellenia_tutorial_coin_reward";

        /// <summary>
        /// This group mixes camelCase and snake_case after the prefix.
        /// </summary>
        public static string gameplay_started = "mellenia_gameplayStarted";
        public static string buy_little_energy = "mellenia_buyEnergyLittle";
        public static string buy_large_energy = "mellenia_buyEnergyLarge";
        public static string try_Watch_video_energy = "mellenia_tryWatchVideoEnergy";
        public static string not_enough_energy = "mellenia_noEnergy";
        public static string open_shop = "mellenia_openShop";
        /// <summary>
        /// Sent by TrackTransaction straight to the backend, with packId, good and amount
        /// parameters.
        /// </summary>
        public static string complete_purchase = "mellenia_completePurchase";
        public static string gameplay_ended = "mellenia_gameplayEnded";
        public static string gameplay_combo = "mellenia_gameplayCombo";
        public static string add_coins = "mellenia_addCoins";
        public static string h2h_result = "mellenia_h2hResult";
        public static string watch_videoForCoins = "mellenia_watch_videoForCoins";
        public static string tutorialStep_started = "mellenia_tutorialStepStarted";
        public static string tutorialSkip = "mellenia_tutorialSkip";
        public static string main_menu_solo = "mellenia_main_menu_solo";
        public static string main_menu_achievements = "mellenia_main_menu_achievements";
        public static string results_mainmenu = "mellenia_results_mainmenu";
        public static string h2h_facebook = "mellenia_h2h_facebook";
        public static string h2h_random = "mellenia_h2h_random";
        public static string h2h_random_accept = "mellenia_h2h_random_accept";
        public static string mygames_challenge_resuls = "mellenia_mygames_challenge_resuls";

        /// <summary>
        /// These button event names carry no mellenia_ prefix.
        /// </summary>
        public static string buttonBackTapped = "buttonBackTapped";
        public static string unlockMusicButtonTapped = "unlockMusicButtonTapped";
        public static string buyCoinsButtonTapped = "buyCoinsButtonTapped";
        public static string earnCoinsButtonTapped = "earnCoinsButtonTapped";



    }

    /// <summary>
    /// Parameter keys. AnalyticsManager adds city, country, date, appVersion and deviceModel itself
    /// when the caller leaves them out. It also adds the literal keys sessionDuration and store,
    /// which are not listed here.
    /// </summary>
    public static class EventParametersList
    {
        public static string action = "action";
        /// <summary>
        /// Kept when the caller supplies it; otherwise TrackEvent fills it with the GameSparks user
        /// id, or "undefined" when that is empty.
        /// </summary>
        public static string playerId = "playerId";
        public static string city = "city";
        public static string country = "country";
        public static string date = "date";
        public static string appVersion = "appVersion";
        public static string deviceModel = "deviceModel";

        /// <summary>
        /// Keys from trackId down are never filled automatically; each caller must set them.
        /// </summary>
        public static string trackId = "trackId";
        public static string mNetTrackId = "mNetTrackId";
        public static string duration = "duration";
        public static string leaderboardFilter = "leaderboardFilter";
        public static string isMultiplayer = "isMultiplayer";
        public static string bundleId = "bundleId";
        public static string bundleLevel = "bundleLevel";
        public static string isRandom = "isRandom";
        public static string questionId = "questionId";
        public static string selectedTrackId = "selectedTrackId";
        public static string isRight = "isRight";
        public static string playedTracksCount = "playedTracksCount";
        public static string isMaster = "isMaster";
        public static string price ="price";
        /// <summary>
        /// In TrackTransaction, packId, good and amount hold a virtual good's short code, name and
        /// first-currency cost.
        /// </summary>
        public static string packId = "packId";
        public static string good = "good";
        public static string amount = "amount";
        public static string bundlesCount ="bundlesCount";
        public static string message ="message";
        public static string window = "window";
        public static string sourceWindow = "sourceWindow";
        public static string selectedAvatar = "selectedAvatar";
        public static string network = "network";
        public static string starsCount = "starsCount";
        public static string comboLevel = "comboLevel";
        /// <summary>
        /// The field name and the key differ: events receive isFast.
        /// </summary>
        public static string isFastCombo = "isFast";
        public static string count = "count";
        public static string isWin = "isWin";
        public static string stepId = "stepId";
        public static string blockId = "blockId";
        public static string UIName = "UIName";
        public static string PowerupName = "PowerupName";
        public static string haveBonus = "haveBonus";
        public static string day = "day";
        public static string questType = "questType";
        public static string rewardType = "rewardType";
        public static string rewardCount = "rewardCount";
        public static string source = "source";
        public static string offer = "offer";


    }
}
