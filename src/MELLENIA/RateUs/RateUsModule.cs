/*
 * Logs a request to show the rate-us popup and records in the player profile that rating was last
 * requested now.
 */
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;

using UnityEngine;

namespace MELLENIA.RateUs
{
    public class RateUsModule : Singleton<RateUsModule>
    {
        #region Public methods

        public void ShowPopup()
        {
            Debug.Log("Show the system Rate Us popup");
            
            PlayerProfile.PlayerProfile.Instance.UpdateLastRequestedRatingToNow();
        }

        #endregion
    }
}
