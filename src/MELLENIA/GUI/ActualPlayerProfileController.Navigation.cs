/*
 * Each handler navigates, with animation, to another view. My Profile and Edit Name both go to
 * NewProfile. Friends and Battle both open BattleCarouselView and differ only in the
 * BattleCarouselTarget value, 0 or 3.
 */
using System.Collections.Generic;

namespace MELLENIA.GUI
{
    /// <summary>
    /// The profile's navigation buttons: each opens the screen that now carries that part of the
    /// profile.
    /// </summary>
    public partial class ActualPlayerProfileController
    {
        void OnButtonMyProfilePressed()
        {
            GUISystem.Instance.NavigateAnim(ViewsList.NewProfile);
        }

        void OnButtonFriendsPressed()
        {
            GUISystem.Instance.NavigateAnim("BattleCarouselView", new Dictionary<string, object> { { GUIParams.BattleCarouselTarget, 0 } });
        }

        void OnButtonEditNamePressed()
        {
            GUISystem.Instance.NavigateAnim(ViewsList.NewProfile);
        }

        void OnButtonChartPressed()
        {
            var param = new Dictionary<string, object>();
            // MyCharts gets a bundleId only when the profile has a last played bundle; otherwise
            // it gets an empty dictionary, not null.
            var bundleId = PlayerProfile.PlayerProfile.Instance.LastPlayedBundleID;
            if (!string.IsNullOrEmpty(bundleId))
            {
                param.Add("bundleId", bundleId);
            }
            GUISystem.Instance.NavigateAnim("MyCharts", param);
        }

        void OnButtonBattlePressed()
        {
            GUISystem.Instance.NavigateAnim("BattleCarouselView", new Dictionary<string, object> { { GUIParams.BattleCarouselTarget, 3 } });
        }

        void OnButtonMyMusicPressed()
        {
            GUISystem.Instance.NavigateAnim(ViewsList.MyMusic);
        }
    }
}
