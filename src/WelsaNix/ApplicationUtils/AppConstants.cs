/*
 * Holds static app-wide flags. DevelopmentMode is a constant true on platforms other than Android;
 * on Android it follows a flag that CheckAndroid sets asynchronously.
 */
using UnityEngine;

namespace WelsaNix.ApplicationUtils
{
    public abstract class AppConstants
    {
        protected AppConstants()
        {
        }

        public static bool IsAmazoneUndeground = false;
        private const bool development_mode = true;
        /// <summary>
        /// Stays false, so Android reports release mode, until CheckAndroid's coroutine finds a
        /// non-empty debug file and the callback sets it.
        /// </summary>
        private static bool development_android_mode = false;

        public static bool DevelopmentMode
        {
            get
            {
                return Application.platform == RuntimePlatform.Android ? development_android_mode : development_mode;
            }
        }

        /// <summary>
        /// The result arrives only after the coroutine finishes on the given MonoBehaviour, so
        /// DevelopmentMode reads false before then.
        /// </summary>
        public static void CheckAndroid(MonoBehaviour beh)
        {
            beh.StartCoroutine(AppFilesManager.ICheckDevelopmentModeAndroid(CheckCallback));
        }

        private static System.Action<bool> checkCallbackAction;

        private static void CheckCallback(bool result)
        {
            Debug.Log("CheckAndoidCallback complet: " + result);
            development_android_mode = result;
        }
    }
}
