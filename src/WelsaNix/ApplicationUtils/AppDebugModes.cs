/*
 * Groups logging switches by subsystem. Every getter returns a constant false, so diagnostic code
 * guarded by one of these checks, such as the COMMON checks in AppFilesManager, never runs until
 * its getter is changed.
 */
namespace WelsaNix.ApplicationUtils
{
    public abstract class AppDebugModes
    {
        /// <summary>
        /// Abstract with a protected constructor, so the class is never instantiated directly; all
        /// its members are static.
        /// </summary>
        protected AppDebugModes()
        {
        }

        /// <summary>
        /// Each property is read-only with no backing field, so its value cannot change at runtime;
        /// editing the getter is the only way to turn a category on.
        /// </summary>
        public static bool APP_SETTINGS { get { return false; } }

        public static bool APP_PLAYER_PREFS { get { return false; } }

        public static bool OPTIMIZATION { get { return false; } }

        public static bool COMMON { get { return false; } }

        public static bool SINGLETON { get { return false; } }

        public static bool GAMEDATA { get { return false; } }

        public static bool LEADERBOARD { get { return false; } }

        public static bool ADVERTISEMENTS { get { return false; } }

        public static bool ACHIEVEMENTS { get { return false; } }

        public static bool ANALYTICS { get { return false; } }

        public static bool PUSH_NOTIFICATIONS { get { return false; } }

        public static bool IN_APP_PURCHASES { get { return false; } }

        public static bool REQUESTS { get { return false; } }

        public static bool REQUEST_QUEUE { get { return false; } }

        public static bool CONNECTION_MANAGER { get { return false; } }

        public static bool BUNDLES { get { return false; } }

        public static bool GUI { get { return false; } }

        public static bool SOUNDS { get { return false; } }

        public static bool LOCALIZATION { get { return false; } }

        public static bool SPLASH_LOADING { get { return false; } }

        public static bool PLAYERS { get { return false; } }

        public static bool FACEBOOK { get { return false; } }

        public static bool GAMECENTER { get { return false; } }

        public static bool MATCH3 { get { return false; } }

        public static bool NAVIGATIOIN_REQUEST { get { return false; } }
    }
}
