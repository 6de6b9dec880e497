/*
 * Shows one challenge of a music bundle across three medal tiers, with a shared detail area and
 * three tier buttons. OnInit caches every UI element once, and UpdateGui must run after it.
 * UpdateGui reads a bundle id and a challenge type from its parameters, looks up the bundle and
 * the player's bought-bundle record, then picks the challenge by bundle difficulty and type and
 * reads the stored progress. It colours and wires the tier buttons with a normal or an elite
 * palette, chosen by the type index, and opens the first tier the player has not yet reached. Each
 * Show method then redraws the shared area for its tier from the cached challenge and progress
 * fields.
 */
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class ChallengeView : GuiBaseView
{
	/// <summary>
	/// Groups the cached UI parts of one tier button, so each tier can be coloured and switched as
	/// a unit.
	/// </summary>
	private struct Button
	{
		/// <summary>
		/// The tier's container, from which the other five parts are looked up by name.
		/// </summary>
		public UIContainer container;
		public UIButton button;
		/// <summary>
		/// Shown only on the tier whose details are on screen; each Show method shows one indicator
		/// and hides the other two.
		/// </summary>
		public UIImage indicator;

		public UIImage circle;
		public UIImage carona;
		public UIImage icon;
	}

	/// <summary>
	/// Indexed by the integer value of ChallengeType, so it needs an entry for every type that can
	/// be passed in.
	/// </summary>
	public Sprite[] challengeIcons;

	/// <summary>
	/// Builds the container names Level1 to Level3 from the one-based button index.
	/// </summary>
	private const string buttonFormat = "Level{0}";
	private const string XPrewardFormat = "{0} XP";

	private UIContainer challengeArea;
	private UIContainer rewardArea;

	private UIImage icon;
	private UIImage carona;
	private UIImage progressBar;

	private UITextbox title;
	private UITextbox description;
	private UITextbox progressText;
	private UITextbox outofText;
	private UITextbox xpReward;

	private Button[] levelButtons;

	/// <summary>
	/// Each tier has a solid colour and a partly transparent copy with the same RGB; the copy tints
	/// the carona images, and the solid one tints circles, icons, the bar and the progress text.
	/// </summary>
	private Color BronzeColourAlpha = new Color(0.9529412f, 0.5294118f, 0.282353f, 0.4392157f);
	private Color BronzeColour = new Color(0.9529412f, 0.5294118f, 0.282353f);

	private Color SilverColourAlpha = new Color(0.4901961f, 0.7686275f, 0.9921569f, 0.4392157f);
	private Color SilverColour = new Color(0.4901961f, 0.7686275f, 0.9921569f);

	private Color GoldColourAlpha = new Color(1f, 0.7254902f, 0f, 0.4392157f);
	private Color GoldColour = new Color(1f, 0.7254902f, 0f);

	/// <summary>
	/// The elite palette is greys that get darker from bronze to gold, used in place of the metal
	/// colours for elite challenges.
	/// </summary>
	private Color EliteBronzeAlpha = new Color(0.2745098f, 0.2745098f, 0.2745098f, 0.4392157f);
	private Color EliteBronze = new Color(0.2745098f, 0.2745098f, 0.2745098f);

	private Color EliteSilverAlpha = new Color(0.1792453f, 0.1792453f, 0.1792453f, 0.4392157f);
	private Color EliteSilver = new Color(0.1792453f, 0.1792453f, 0.1792453f);

	private Color EliteGoldAlpha = new Color(0.06603771f, 0.06603771f, 0.06603771f, 0.4392157f);
	private Color EliteGold = new Color(0.06603771f, 0.06603771f, 0.06603771f);

	/// <summary>
	/// Set from the "bundleId" parameter; UpdateGui needs it and boughtBundleData whenever a
	/// "Challenge" parameter is handled, so the id must come in the same call or an earlier one.
	/// </summary>
	private MusicBundle bundleData;
	private BoughtBundleData boughtBundleData;

	/// <summary>
	/// The player's stored value for the current challenge type, compared against each medal
	/// target.
	/// </summary>
	private int progress;
	private Challenge challenge;

	/// <summary>
	/// Caches the view's elements by name; the names must match the scene hierarchy, since every
	/// later method uses these fields directly.
	/// </summary>
	public override void OnInit()
	{
		container = GetComponent<UIContainer>();
		container.Initialise();

		// The icon, carona, bar and progress texts sit inside ChallengeArea, while the title and
		// description are looked up on the root container.
		challengeArea = container.GetContainer("ChallengeArea");

		icon = challengeArea.GetElement<UIImage>("Icon");
		carona = challengeArea.GetElement<UIImage>("Carona");
		progressBar = challengeArea.GetElement<UIImage>("ProgressBar");

		title = container.GetElement<UITextbox>("Title");
		description = container.GetElement<UITextbox>("ChallengeDescription");
		progressText = challengeArea.GetElement<UITextbox>("ProgressText");
		outofText = challengeArea.GetElement<UITextbox>("OutOfText");

		rewardArea = container.GetContainer("RewardArea");
		xpReward = rewardArea.GetElement<UITextbox>("XPReward");

		// Always three tiers, bronze, silver and gold, at indexes 0, 1 and 2; the Show methods and
		// the switch statements rely on this order.
		levelButtons = new Button[3];
		for (int i = 0; i < levelButtons.Length; i++)
		{
			levelButtons[i].container = container.GetContainer(string.Format(buttonFormat, (i + 1)));
			levelButtons[i].button = levelButtons[i].container.GetElement<UIButton>("Button");
			levelButtons[i].carona = levelButtons[i].container.GetElement<UIImage>("Carona");
			levelButtons[i].circle = levelButtons[i].container.GetElement<UIImage>("Circle");
			levelButtons[i].icon = levelButtons[i].container.GetElement<UIImage>("Icon");
			levelButtons[i].indicator = levelButtons[i].container.GetElement<UIImage>("Indicator");
		}
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// Updates the bundle lookups only when an id is given, so later calls can send just a
		// challenge type and reuse the stored bundle.
		if (param != null && param.ContainsKey("bundleId") )
		{
			string bundleID = param["bundleId"] as string;
			bundleData = MELLENIAContentProvider.Instance.GetAllowedBundlesList().Find(b => b.bundleId == bundleID);
			boughtBundleData = PlayerProfile.Instance.BoughtMusicBundles.Find(b => b.bundleId == bundleID);
		}

		if (param != null && param.ContainsKey("Challenge"))
		{
			ChallengeType currentType = (ChallengeType)param["Challenge"];

			// The same icon sprite goes on the detail area and all three buttons; only their tint
			// differs by tier.
			icon.SetImage(challengeIcons[(int)currentType]);

			for(int i = 0; i < levelButtons.Length; i++)
			{
				levelButtons[i].icon.SetImage(challengeIcons[(int)currentType]);
			}

			// The challenge table is indexed first by bundle difficulty, then by type, and
			// progress comes from the bought bundle's per-type values at the same type index.
			challenge = ChallengesManager.Instance.challenges[(int)bundleData.difficulty][(int)currentType];
			progress = boughtBundleData.challengeValues[(int)currentType];

			// Type indexes below 12 use the normal bronze, silver and gold palette, and all higher
			// indexes use the elite palette and handlers.
			if((int)currentType < 12)
			{
				for (int i = 0; i < levelButtons.Length; i++)
				{
					switch(i)
					{
					case 0:
						levelButtons[i].carona.Color = BronzeColourAlpha;
						levelButtons[i].circle.Color = BronzeColour;

						levelButtons[i].icon.Color = BronzeColour;

						// AddListener is called each time this branch runs, with the tier's Show
						// method as the handler.
						levelButtons[i].button.AddListener(ShowBronze);
						break;
					case 1:
						levelButtons[i].carona.Color = SilverColourAlpha;
						levelButtons[i].circle.Color = SilverColour;

						levelButtons[i].icon.Color = SilverColour;

						levelButtons[i].button.AddListener(ShowSilver);
						break;
					case 2:
						levelButtons[i].carona.Color = GoldColourAlpha;
						levelButtons[i].circle.Color = GoldColour;

						levelButtons[i].icon.Color = GoldColour;

						levelButtons[i].button.AddListener(ShowGold);
						break;
					}
				}

				// Opens the lowest tier not yet reached; for example, with bronze 10 and silver
				// 25, progress 9 opens bronze, 10 to 24 opens silver, and 25 or more opens gold.
				if(progress < challenge.bronzeMedal.target)
				{
					ShowBronze();
				}
				else if(progress >= challenge.bronzeMedal.target && progress < challenge.silverMedal.target)
				{
					ShowSilver();
				}
				else if(progress >= challenge.silverMedal.target)
				{
					ShowGold();
				}
			}
			else
			{

				// Mirrors the normal branch with the elite colours and the elite Show handlers,
				// using the same tier thresholds.
				for (int i = 0; i < levelButtons.Length; i++)
				{
					switch(i)
					{
					case 0:
						levelButtons[i].carona.Color = EliteBronzeAlpha;
						levelButtons[i].circle.Color = EliteBronze;

						levelButtons[i].icon.Color = EliteBronze;

						levelButtons[i].button.AddListener(ShowEliteBronze);
						break;
					case 1:
						levelButtons[i].carona.Color = EliteSilverAlpha;
						levelButtons[i].circle.Color = EliteSilver;

						levelButtons[i].icon.Color = EliteSilver;

						levelButtons[i].button.AddListener(ShowEliteSilver);
						break;
					case 2:
						levelButtons[i].carona.Color = EliteGoldAlpha;
						levelButtons[i].circle.Color = EliteGold;

						levelButtons[i].icon.Color = EliteGold;

						levelButtons[i].button.AddListener(ShowEliteGold);
						break;
					}
				}
				if(progress < challenge.bronzeMedal.target)
				{
					ShowEliteBronze();
				}
				else if(progress >= challenge.bronzeMedal.target && progress < challenge.silverMedal.target)
				{
					ShowEliteSilver();
				}
				else if(progress >= challenge.silverMedal.target)
				{
					ShowEliteGold();
				}
			}
		}
	}

	/// <summary>
	/// When OnInit has not set a container, only activates the GameObject; otherwise it shows the
	/// view and starts the entry animations.
	/// </summary>
	public override void ShowGui(Dictionary<string, object> param = null)
	{
		if (null == container)
		{
			gameObject.SetActive(true);
		}
		else
		{
			container.Show();

			// Starts the bar from empty, so the fill tween from the Show method visibly grows when
			// the view opens.
			progressBar.FillAmount = 0f;

			DefaultStartUpAnim();

			// Tells the TextAnims view to run its default animation alongside this view's startup
			// animation.
			Dictionary<string, object> debug = new Dictionary<string, object>();
			debug.Add("Default",true);
			GUISystem.Instance.UpdateView("TextAnims", debug);
		}
	}

	public override void HideGui()
	{
		DefaultCloseDownAnim();
	}

	/// <summary>
	/// Redraws the detail area for the bronze tier and marks the first button as selected.
	/// </summary>
	void ShowBronze()
	{
		levelButtons[0].indicator.Show();
		levelButtons[1].indicator.Hide();
		levelButtons[2].indicator.Hide();

		// A reached tier shows target over target, fills the bar to 0.75, and hides the XP reward.
		if(progress >= challenge.bronzeMedal.target)
		{
			progressBar.GetComponent<Image>().DOFillAmount(0.75f, 1f);

			progressText.SetText(challenge.bronzeMedal.target.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.bronzeMedal.target.ToString()));

			xpReward.Hide();
		}
		else
		{
			progressText.Show();
			outofText.Show();
			xpReward.Show();

			progressText.SetText(progress.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.bronzeMedal.target.ToString()));
			xpReward.SetText(string.Format(XPrewardFormat, challenge.bronzeMedal.reward));

			// The bar tops out at 0.75 rather than 1, and Mathf.Lerp clamps its factor to 0 to 1;
			// for example, progress 30 of target 50 gives 0.6, so the bar tweens to 0.45 over one
			// second.
			progressBar.GetComponent<Image>().DOFillAmount(Mathf.Lerp(0f, 0.75f, (progress / (float)challenge.bronzeMedal.target)), 1f);
		}



		title.SetLocalisationKey(challenge.title);
		title.Localise();

		// Clears tokens from the previous tier before setting the Amount token to this tier's
		// target and localising the medal description.
		description.ResetLocalisationTokens();
		description.SetLocalisationToken(UILocalisation.TokenType.Amount, challenge.bronzeMedal.target.ToString());
		description.SetLocalisationKey(challenge.bronzeMedal.description);
		description.Localise();

		// Tints the shared area last, so it always matches the tier just drawn, whichever tier was
		// shown before.
		icon.Color = BronzeColour;
		carona.Color = BronzeColourAlpha;
		progressBar.Color = BronzeColour;
		progressText.Color = BronzeColour;
	}

	/// <summary>
	/// Same steps as the bronze view, using the silver medal's target, reward and description and
	/// the second button's indicator.
	/// </summary>
	void ShowSilver()
	{
		levelButtons[0].indicator.Hide();
		levelButtons[1].indicator.Show();
		levelButtons[2].indicator.Hide();

		if(progress >= challenge.silverMedal.target)
		{
			progressBar.GetComponent<Image>().DOFillAmount(0.75f, 1f);

			progressText.SetText(challenge.silverMedal.target.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.silverMedal.target.ToString()));

			xpReward.Hide();
		}
		else
		{
			progressText.Show();
			outofText.Show();
			xpReward.Show();

			progressText.SetText(progress.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.silverMedal.target.ToString()));
			xpReward.SetText(string.Format(XPrewardFormat, challenge.silverMedal.reward));

			progressBar.GetComponent<Image>().DOFillAmount(Mathf.Lerp(0f, 0.75f, (progress / (float)challenge.silverMedal.target)), 1f);
		}

		title.SetLocalisationKey(challenge.title);
		title.Localise();

		description.ResetLocalisationTokens();
		description.SetLocalisationToken(UILocalisation.TokenType.Amount, challenge.silverMedal.target.ToString());
		description.SetLocalisationKey(challenge.silverMedal.description);
		description.Localise();

		icon.Color = SilverColour;
		carona.Color = SilverColourAlpha;
		progressBar.Color = SilverColour;
		progressText.Color = SilverColour;
	}

	/// <summary>
	/// Same steps again for the gold medal and the third button, with the gold colours.
	/// </summary>
	void ShowGold()
	{
		levelButtons[0].indicator.Hide();
		levelButtons[1].indicator.Hide();
		levelButtons[2].indicator.Show();

		if(progress >= challenge.goldMedal.target)
		{
			progressBar.GetComponent<Image>().DOFillAmount(0.75f, 1f);

			progressText.SetText(challenge.goldMedal.target.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.goldMedal.target.ToString()));

			xpReward.Hide();
		}
		else
		{
			progressText.Show();
			outofText.Show();
			xpReward.Show();

			progressText.SetText(progress.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.goldMedal.target.ToString()));
			xpReward.SetText(string.Format(XPrewardFormat, challenge.goldMedal.reward));

			progressBar.GetComponent<Image>().DOFillAmount(Mathf.Lerp(0f, 0.75f, (progress / (float)challenge.goldMedal.target)), 1f);
		}

		title.SetLocalisationKey(challenge.title);
		title.Localise();

		description.ResetLocalisationTokens();
		description.SetLocalisationToken(UILocalisation.TokenType.Amount, challenge.goldMedal.target.ToString());
		description.SetLocalisationKey(challenge.goldMedal.description);
		description.Localise();

		icon.Color = GoldColour;
		carona.Color = GoldColourAlpha;
		progressBar.Color = GoldColour;
		progressText.Color = GoldColour;
	}

	/// <summary>
	/// Elite version of the bronze view: same data and steps, with the dark elite greys and black
	/// progress text.
	/// </summary>
	void ShowEliteBronze()
	{
		levelButtons[0].indicator.Show();
		levelButtons[1].indicator.Hide();
		levelButtons[2].indicator.Hide();

		if(progress >= challenge.bronzeMedal.target)
		{
			progressBar.GetComponent<Image>().DOFillAmount(0.75f, 1f);

			progressText.SetText(challenge.bronzeMedal.target.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.bronzeMedal.target.ToString()));

			xpReward.Hide();
		}
		else
		{
			progressText.Show();
			outofText.Show();
			xpReward.Show();

			progressText.SetText(progress.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.bronzeMedal.target.ToString()));
			xpReward.SetText(string.Format(XPrewardFormat, challenge.bronzeMedal.reward));

			progressBar.GetComponent<Image>().DOFillAmount(Mathf.Lerp(0f, 0.75f, (progress / (float)challenge.bronzeMedal.target)), 1f);
		}

		title.SetLocalisationKey(challenge.title);
		title.Localise();

		description.ResetLocalisationTokens();
		description.SetLocalisationToken(UILocalisation.TokenType.Amount, challenge.bronzeMedal.target.ToString());
		description.SetLocalisationKey(challenge.bronzeMedal.description);
		description.Localise();

		icon.Color = EliteBronze;
		carona.Color = EliteBronzeAlpha;
		progressBar.Color = EliteBronze;
		// Progress text is black in all three elite tiers.
		progressText.Color = new Color(0f,0f,0f);
	}

	/// <summary>
	/// Elite silver view, with the silver medal data and the second indicator.
	/// </summary>
	void ShowEliteSilver()
	{
		levelButtons[0].indicator.Hide();
		levelButtons[1].indicator.Show();
		levelButtons[2].indicator.Hide();

		if(progress >= challenge.silverMedal.target)
		{
			progressBar.GetComponent<Image>().DOFillAmount(0.75f, 1f);

			progressText.SetText(challenge.silverMedal.target.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.silverMedal.target.ToString()));

			xpReward.Hide();
		}
		else
		{
			progressText.Show();
			outofText.Show();
			xpReward.Show();

			progressText.SetText(progress.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.silverMedal.target.ToString()));
			xpReward.SetText(string.Format(XPrewardFormat, challenge.silverMedal.reward));

			progressBar.GetComponent<Image>().DOFillAmount(Mathf.Lerp(0f, 0.75f, (progress / (float)challenge.silverMedal.target)), 1f);
		}

		title.SetLocalisationKey(challenge.title);
		title.Localise();

		description.ResetLocalisationTokens();
		description.SetLocalisationToken(UILocalisation.TokenType.Amount, challenge.silverMedal.target.ToString());
		description.SetLocalisationKey(challenge.silverMedal.description);
		description.Localise();

		icon.Color = EliteSilver;
		carona.Color = EliteSilverAlpha;
		progressBar.Color = EliteSilver;
		progressText.Color = new Color(0,0,0);
	}

	/// <summary>
	/// Elite gold view, with the gold medal data and the third indicator.
	/// </summary>
	void ShowEliteGold()
	{
		levelButtons[0].indicator.Hide();
		levelButtons[1].indicator.Hide();
		levelButtons[2].indicator.Show();

		if(progress >= challenge.goldMedal.target)
		{
			progressBar.GetComponent<Image>().DOFillAmount(0.75f, 1f);

			progressText.SetText(challenge.goldMedal.target.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.goldMedal.target.ToString()));

			xpReward.Hide();
		}
		else
		{
			progressText.Show();
			outofText.Show();
			xpReward.Show();

			progressText.SetText(progress.ToString());
			outofText.SetText(string.Format("/ {0}", challenge.goldMedal.target.ToString()));
			xpReward.SetText(string.Format(XPrewardFormat, challenge.goldMedal.reward));

			progressBar.GetComponent<Image>().DOFillAmount(Mathf.Lerp(0f, 0.75f, (progress / (float)challenge.goldMedal.target)), 1f);
		}

		title.SetLocalisationKey(challenge.title);
		title.Localise();

		description.ResetLocalisationTokens();
		description.SetLocalisationToken(UILocalisation.TokenType.Amount, challenge.goldMedal.target.ToString());
		description.SetLocalisationKey(challenge.goldMedal.description);
		description.Localise();

		icon.Color = EliteGold;
		carona.Color = EliteGoldAlpha;
		progressBar.Color = EliteGold;
		progressText.Color = new Color(0,0,0);
	}
}
