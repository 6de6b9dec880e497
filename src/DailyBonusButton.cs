/*
 * Shows today's daily bonus coin and XP amounts on a button, lights one of two notification
 * markers according to the bonus module's state, and opens the matching bonus screen when pressed.
 * Each time the object is enabled, it reads both rewards from DailyBonusesModule. It works out a
 * premium XP share from the bottle XP factor and adds that share only while the premium shield is
 * active. It then hides the whole button during the tutorial or on any campaign difficulty other
 * than Normal.
 */
using UnityEngine;
using TMPro;
using MELLENIA.DailyBonuses;
using MELLENIA.GUI;
using MELLENIA.Levels;

public class DailyBonusButton : MonoBehaviour
{

    public TMP_Text CoinText;

    public TMP_Text XPText;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private GameObject notifyGO;

    [SerializeField]
    private GameObject notifyGREENGO;

    [SerializeField]
    private GameObject routineToken;

    private void OnEnable()
    {

        int coin = DailyBonusesModule.Instance.GetTodaysCoinReward();
        int xp = DailyBonusesModule.Instance.GetTodaysXPReward();

        int adjXP = CalculatePremiumXPReward(xp);

        // Values above 10000 are shown in thousands with one decimal, e.g. 12345 gives 12.345,
        // printed as "12.3K"; exactly 10000 stays "10000".
        CoinText.text = (coin > 10000) ? ((coin / 1000.0f).ToString("F1") + "K") : coin.ToString();

        // The canvas group starts invisible and ignores clicks, and both markers are cleared so
        // that the state checks below turn on at most one of them.
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        notifyGO.SetActive(false);
        notifyGREENGO.SetActive(false);

        if (MELLENIA.PlayerProfile.PlayerProfile.Instance.IsPremiumShieldActive)
        {
            // Example: xp 100 with an XP factor of 0.25 gives adjXP 100*100/125 = 80, so 180 is
            // shown.
            xp += adjXP;
        }

        XPText.text = xp.ToString();

        if (DailyBonusesModule.Instance.CurrentState == DailBonusState.HaveBonus)
        {
            notifyGO.SetActive(true);
        }

        // In the BonusLost state, the green marker replaces the other one.
        if (DailyBonusesModule.Instance.CurrentState == DailBonusState.BonusLost)
        {
            notifyGREENGO.SetActive(true);
            notifyGO.SetActive(false);
        }

        if (MELLENIA.PlayerProfile.PlayerProfile.Instance.TutorialPassed == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        // The difficulty check runs last and only when the tutorial check has not turned the
        // button off.
        if (BattleManager.Instance.CurrentCampaignDifficulty != BattleManager.E_DifficultyType.Normal)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only HaveBonus and BonusLost open a screen; in BonusReceived a press does nothing.
    /// </summary>
    public void OnButtonPressed()
    {
        if (DailyBonusesModule.Instance.CurrentState == DailBonusState.HaveBonus)
        {
            GUISystem.Instance.ChangeScreenTo("DailyBonusNotification", "FadeInMid");
        }
        if (DailyBonusesModule.Instance.CurrentState == DailBonusState.BonusLost)
        {
            GUISystem.Instance.ChangeScreenTo("DailyBonusNotification2", "FadeInMid");
        }
    }

    /// <summary>
    /// Returns xp scaled by 100/(100+percent), where the factor is first truncated to whole percent
    /// (0.257 becomes 25). The logged "Division" is integer division, so it shows 0 whenever xp is
    /// below sum.
    /// </summary>
    int CalculatePremiumXPReward(int xp)
    {
        int value = (int)(BottleReward.Instance.GetXpFactor() * 100);
        int sum = (100 + value);
        Debug.Log("XP:" + xp + " Value:" + value + " Sum:" + sum + " Division" + xp / sum);
        return ((int)((float)xp * 100 / (100 + value)));
    }
}
