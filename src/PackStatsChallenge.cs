/*
 * Displays one challenge of a bought bundle as a coloured button and a progress bar. SetData finds
 * the player's progress in the bought-bundle record and the challenge's medal targets by bundle
 * difficulty and challenge type, then picks the medal tier to show. Each Show method sets the
 * bar's fill against that tier's target and colours both the bar and the button. A press raises
 * EvChallengeButtonPressed with the type and bundle id stored by the latest SetData. Init must run
 * first to bind the button, bar and image.
 */
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PackStatsChallenge : MonoBehaviour
{

    /// <summary>
    /// Indexed by the challenge type's integer value, so it needs an entry for every type passed to
    /// SetData.
    /// </summary>
    public Sprite[] challengeIcons;

    private UIContainer container;
    private UIButton ChallengeButton;
    private UIElement xpBarSlider;
    private UIImage carona;
    /// <summary>
    /// BundleID, progress, challenge and challengeType are cached by SetData for the Show methods
    /// and the press handler.
    /// </summary>
    private string BundleID;
    private int progress;
    private Challenge challenge;
    private ChallengeType challengeType;

    /// <summary>
    /// Channels are 0–255 values divided by 255.
    /// </summary>
    private Color BronzeColourAlpha = new Color(243/255f, 135/255f, 72/255f, 112/255f);
    private Color BronzeColour = new Color(243/255f, 135/255f, 72/255f);
    private Color SilverColourAlpha = new Color(125/255f, 196/255f, 253/255f, 112/255f);
    private Color SilverColour = new Color(125/255f, 196/255f, 253/255f);
    private Color GoldColourAlpha = new Color(255/255f, 185/255f, 0, 112/255f);
    private Color GoldColour = new Color(255/255f, 185/255f, 0);
    private Color EliteBronzeAlpha = new Color(70/255f, 70/255f, 70/255f, 112/255f);
    private Color EliteBronze = new Color(70/255f, 70/255f, 70/255f);
    private Color EliteSilverAlpha = new Color(0.1792453f, 0.1792453f, 0.1792453f, 112/255f);
    private Color EliteSilver = new Color(0.1792453f, 0.1792453f, 0.1792453f);
    private Color EliteGoldAlpha = new Color(0.06603771f, 0.06603771f, 0.06603771f, 112/255f);
    private Color EliteGold = new Color(0.06603771f, 0.06603771f, 0.06603771f);

    public event Action<ChallengeType, string> EvChallengeButtonPressed;

    public void Init(UIContainer parentContainer, string name)
    {

        container = parentContainer.GetContainer(name);

        xpBarSlider = container.GetElement<UIElement>("Progress");

        carona = container.GetElement<UIImage>("Carona");

        ChallengeButton = container.GetElement<UIButton>("Button");
        ChallengeButton.AddListener(OnPackButtonPressed);

    }

    public void SetData(MusicBundle b, ChallengeType type)
    {

        BundleID = b.bundleId;
        challengeType = type;

        BoughtBundleData bundle = PlayerProfile.Instance.BoughtMusicBundles.Find(bun => bun.bundleId == BundleID);
        // Targets come from a table indexed first by the bundle's difficulty and then by challenge
        // type; the same type index picks the stored progress value.
        challenge = ChallengesManager.Instance.challenges[(int)b.difficulty][(int)type];
        progress = bundle.challengeValues[(int)type];

        // Types below 12 use the standard palette and the rest use the elite one. Within each
        // palette, progress below the bronze target shows bronze, below silver shows silver, and
        // anything else shows gold: with targets 10 and 20, progress 15 shows silver.
        if ((int)type < 12)
        {
            if (progress < challenge.bronzeMedal.target)
            {
                ShowBronze();
            }
            else if (progress >= challenge.bronzeMedal.target && progress < challenge.silverMedal.target)
            {
                ShowSilver();
            }
            else if (progress >= challenge.silverMedal.target)
            {
                ShowGold();
            }
        }
        else
        {
            if (progress < challenge.bronzeMedal.target)
            {
                ShowEliteBronze();
            }
            else if (progress >= challenge.bronzeMedal.target && progress < challenge.silverMedal.target)
            {
                ShowEliteSilver();
            }
            else if (progress >= challenge.silverMedal.target)
            {
                ShowEliteGold();
            }
        }



        // The icon is picked by type, while the tint set above by the chosen Show method stays on
        // the button image.
        ChallengeButton.Image.SetImage(challengeIcons[(int)type]);

    }

    private void OnPackButtonPressed()
    {
        if (EvChallengeButtonPressed != null)
        {
            EvChallengeButtonPressed(challengeType, BundleID);
        }
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

    private void ShowBronze()
    {
        // Fill is measured against the current tier's own target: progress 3 of a bronze target 10
        // fills 0.3.
        xpBarSlider.GetComponent<Image>().fillAmount = (float) progress / (float) challenge.bronzeMedal.target;
        ChallengeButton.Image.Color = BronzeColour;
        xpBarSlider.GetComponent<Image>().color = BronzeColour;
    }

    private void ShowSilver()
    {
        xpBarSlider.GetComponent<Image>().fillAmount = (float)progress / (float)challenge.silverMedal.target;
        ChallengeButton.Image.Color = SilverColour;
        xpBarSlider.GetComponent<Image>().color = SilverColour;
    }

    private void ShowGold()
    {
        // Reaching the gold target shows a full bar; below it, progress 45 of a target 60 fills
        // 0.75.
        if (progress >= challenge.goldMedal.target)
        {
            xpBarSlider.GetComponent<Image>().fillAmount = 1;
        }
        else
        {
            xpBarSlider.GetComponent<Image>().fillAmount = (float)progress / (float)challenge.goldMedal.target;
        }

        ChallengeButton.Image.Color = GoldColour;
        xpBarSlider.GetComponent<Image>().color = GoldColour;
    }

    private void ShowEliteBronze()
    {
        // Same fill rule as ShowBronze, differing only in colour.
        xpBarSlider.GetComponent<Image>().fillAmount = (float)progress / (float)challenge.bronzeMedal.target;
        ChallengeButton.Image.Color = EliteBronze;
        xpBarSlider.GetComponent<Image>().color = EliteBronze;
    }

    private void ShowEliteSilver()
    {
        xpBarSlider.GetComponent<Image>().fillAmount = (float)progress / (float)challenge.silverMedal.target;
        ChallengeButton.Image.Color = EliteSilver;
        xpBarSlider.GetComponent<Image>().color = EliteSilver;
    }

    private void ShowEliteGold()
    {
        // Mirrors ShowGold with the elite colour.
        if (progress >= challenge.goldMedal.target)
        {
            xpBarSlider.GetComponent<Image>().fillAmount = 1;
        }
        else
        {
            xpBarSlider.GetComponent<Image>().fillAmount = (float)progress / (float)challenge.goldMedal.target;
        }

        ChallengeButton.Image.Color = EliteGold;
        xpBarSlider.GetComponent<Image>().color = EliteGold;
    }
}
