/*
 * Runs the store screen. OnInit finds the VIP, energy, coin and featured-pack panels by name,
 * builds three VIP promo tabs from a prefab and wires each button to a public event. UpdateGui
 * then fills the panels from the "bundles", "data" and "energyTimestamp" entries of its parameter
 * dictionary. It also keeps the matched goods and bundles, which the button callbacks later read
 * by index. Update ticks every frame, counting down the coin ad wait and the energy refill. OnInit
 * must run before UpdateGui, because UpdateGui writes into the arrays that OnInit allocates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.PlayerProfile;
using MELLENIA.Purchases;
using MELLENIA.Utils;
using UnityEngine.Video;

public class StoreView : MELLENIA.GUI.GuiBaseView
{
  #region Private fields
  const int NumOfCoinPurchaseTypes = 3;
  const int NumOfEnergyPurchaseTypes = 2;
  const int MaxNumOfPlaylists = 128;
  const string PlaylistNameFormat = "StorePlaylist{0}";
  private const string ValueFormat = "{0}";
  private const string tabNameFormat = "Tab{0}";

  /// <summary>
  /// Pairs a purchase button with its separate cost label; shortCode is copied from the matched
  /// good in UpdateGui.
  /// </summary>
  struct BuyButton
  {
    public UIButton button;
    public UITextbox costTextbox;
    public string shortCode;
  }

  struct ScrollBullets
  {
    public UIContainer container;
    public UIImage fill;
  }

  struct VIPArea
  {
    public UIContainer container;
    public UIContainer content;
    public UIContainer scrollBullets;
    public ScrollBullets[] bullets;
    public HomeVIPPromoTab[] tabs;
  }

  /// <summary>
  /// Widgets of one featured pack card; the star container shows for owned packs, the coin
  /// container for the rest.
  /// </summary>
  struct FeaturedPack
  {
    public UIContainer container;
    public UIContainer coinContainer;
    public UIContainer starContainer;
    public UIButton cover;
    public UITextbox PackName;
    public UITextbox CoinValue;
    public UITextbox starValue;
  }

  struct FeaturedPackArea
  {
    public UIContainer container;
    public UIContainer content;
    public FeaturedPack[] ftPacks;
    public UIButton MoreButton;
  }

  struct CoinArea 
  {
    public UIContainer buttons;
    public UIContainer container;
    public UIContainer CoinAdButton;
    public UIButton AdButton;
    public UITextbox subtitle;
    public UITextbox TimerText;
    public BuyButton[] buyButtons;
  }

  struct EnergyArea
  {
    public UIContainer container;
    public UIContainer buttons;
    public UIContainer energyAdButtonContainer;
    public BuyButton[] buyButtons;
    public UIButton playAdButton;
    public UITextbox timerTextbox;
  }

  #endregion

  #region Public fields

  public HomeVIPPromoTab VIPTabPrefab;
  #endregion

  #region Properties

  public StorePlaylistView storePlaylistPrefab;
  #endregion

  #region Private fields

  #region GUI Element fields

  VIPArea VIP;
  FeaturedPackArea ftPackArea;
  UIContainer content;
  CoinArea coinArea;
  EnergyArea energyArea;

  /// <summary>
  /// When the next energy arrives; Update treats any moment at or after it as full energy.
  /// </summary>
  DateTime _nextEnergyTime;
  /// <summary>
  /// Latched once the maximum label is shown, so Update stops rewriting the energy text until
  /// UpdateEnergyTimestamp recomputes it.
  /// </summary>
  bool _displayingMaxedOut;

  VirtualGood[] goods;

  /// <summary>
  /// 02:00 of the current UTC date, recomputed by CheckBonus as the point it measures the last coin
  /// reward against.
  /// </summary>
  DateTime _edgeDate;
  DateTime timer;

  /// <summary>
  /// False while the coin ad reward is unavailable; only then does Update run the coin countdown.
  /// </summary>
  bool CanGetReward;
  #endregion

  MusicBundle[] bundles;
  #endregion

  #region Action events

  public event Action<MusicBundle, bool, bool> EvPlayAllTabButtonPressed;

  /// <summary>
  /// Raised with the pressed good's currency1Cost, price and shortCode.
  /// </summary>
  public event Action<int, string, string> EvCoinButtonPressed;

  public event Action EvCoinAdButtonPressed;

  /// <summary>
  /// Raised with the energy button index: 0 for the small pack, 1 for the large one, as UpdateGui
  /// labels them.
  /// </summary>
  public event Action<int> EvEnergyButtonPressed;

  public event Action EvPlayAdButtonPressed;

  public event Action<MusicBundle, bool> EvPackButtonPressed;

  public event Action EvMorePacksButtonPressed;

  public event Action EvVIPPromoPressed;

  #endregion

  #region Initialisation

  private void Update()
  {
    if (!this.CanGetReward)
    {
      // When the wait reaches zero, the target moves to the next day's 02:00. UpdateGui then runs
      // without parameters: it re-runs CheckBonus and returns early, since there is no goods list.
      TimeSpan timeDif = this.timer - DateTime.UtcNow;
      if(timeDif.TotalMilliseconds <= 0)
      {
        SetTimer();
        UpdateGui();
      }
      // Hours is only the hour component, so whole days are not shown; 3h 5m 9s left reads
      // 03:05:09.
      coinArea.TimerText.SetText(string.Format("{0:00}:{1:00}:{2:00}", timeDif.Hours, timeDif.Minutes, timeDif.Seconds));
    }

    if(this.energyArea.timerTextbox == null || this._displayingMaxedOut)
    {
      return;
    }

    // Refill time reached: show the maximum label and latch the flag so later frames return at
    // once.
    if(DateTime.UtcNow >= this._nextEnergyTime)
    {
      this._displayingMaxedOut = true;
      
      if(UILocalisation.Instance.Enabled)
      {
        this.energyArea.timerTextbox.SetLocalisationKey("store_energy_max");
        this.energyArea.timerTextbox.Localise();
      }
      else
      {
        this.energyArea.timerTextbox.SetText("MAX");
      }
      return;
    }

    // dif is negative while waiting, so negating its parts gives the time left. With 4m 7s
    // remaining, dif is -4:07 and the label reads 04:07.
    TimeSpan dif = DateTime.UtcNow - this._nextEnergyTime;

    if(UILocalisation.Instance.Enabled)
    {
      this.energyArea.timerTextbox.SetLocalisationKey(string.Empty);
      this.energyArea.timerTextbox.SetText(string.Format("{0:00}:{1:00}", -dif.Minutes, -dif.Seconds));
    }
    else
    {
      this.energyArea.timerTextbox.SetText(string.Format("{0:00}:{1:00}", -dif.Minutes, -dif.Seconds));
    }
  }

  /// <summary>
  /// 02:00 of the next UTC day: at 23:30 UTC that is 2.5 hours away, at 01:00 UTC 25 hours away.
  /// </summary>
  private void SetTimer()
  {   
    timer = DateTime.UtcNow.Date.AddDays(1).AddHours(2);
  }

  #region BaseGuiView Implementation

  public override void OnInit()
  {
    container = GetComponent<UIContainer>();
    container.Initialise();

    content = container.GetContainer("Content");
    VIP.container = content.GetContainer("VIPArea");
    VIP.scrollBullets = VIP.container.GetContainer("ScrollBarBullets");
    VIP.bullets = new ScrollBullets[3];
    for (int i = 0; i < VIP.bullets.Length; i++)
    {
      VIP.bullets[i].container = VIP.scrollBullets.GetContainer(string.Format("Bullet{0}", i + 1));
      VIP.bullets[i].fill = VIP.bullets[i].container.GetElement<UIImage>("Fill");
    }

    // Tabs are created and parented under this container before it is initialised. Each tab's Init
    // then looks itself up by the same Tab{i} name, so this order must hold.
    UIContainer tabs = VIP.content = VIP.container.GetContainer("Tabs");
    VIP.tabs = new HomeVIPPromoTab[3];
    for(int i = 0; i < VIP.tabs.Length; i++)
    {
      var newTab = Instantiate(VIPTabPrefab);
      newTab.name = string.Format(tabNameFormat, i);
      newTab.transform.SetParent(VIP.content.transform);
      // SetParent keeps the world transform by default, which can alter local scale, so the scale
      // is reset.
      newTab.transform.localScale = Vector3.one;

      newTab.EvPlayButtonPressed += OnPlayAllTabButtonPressed;
      newTab.EvPromoAdvertPressed += OnVIPPromoPressed;

      VIP.tabs[i] = newTab;
    }
    tabs.Initialise();

    for(int i = 0; i < VIP.tabs.Length; i++)
    {
      VIP.tabs[i].Init(tabs, string.Format(tabNameFormat, i));
    }

    energyArea.container = content.GetContainer("EnergyPanel");
    energyArea.buttons = energyArea.container.GetContainer("EnergyButtons");
    energyArea.timerTextbox = energyArea.container.GetElement<UITextbox>("EnergyTimeText");
    energyArea.energyAdButtonContainer = energyArea.buttons.GetContainer("EnergyAd");
    energyArea.playAdButton = energyArea.energyAdButtonContainer.GetElement<UIButton>("EnergyAdButton");
    energyArea.playAdButton.AddListener(()=>
    {
      if(EvPlayAdButtonPressed != null)
      {
        EvPlayAdButtonPressed();
      }
    });

    energyArea.buyButtons = new BuyButton[NumOfEnergyPurchaseTypes];
    for(int i = 0; i < NumOfEnergyPurchaseTypes; i++)
    {
      // Copies the counter so each listener keeps its own index instead of sharing i.
      var index = i;
      energyArea.buyButtons[i].costTextbox = energyArea.buttons.GetElement<UITextbox>(string.Format("Cost{0}", i + 1));
      energyArea.buyButtons[i].button = energyArea.buttons.GetElement<UIButton>(string.Format("EnergyButton{0}", i + 1));
      energyArea.buyButtons[i].button.AddListener(()=>
      {
        if(EvEnergyButtonPressed != null)
        {
          EvEnergyButtonPressed(index);
        }
      });
    }

    coinArea.container = content.GetContainer("CoinPanel");
    coinArea.buttons = coinArea.container.GetContainer("CoinButtons");
    coinArea.CoinAdButton = coinArea.buttons.GetContainer("CoinAdButton");
    coinArea.TimerText = coinArea.container.GetElement<UITextbox>("CoinTimeText");
    coinArea.subtitle = coinArea.container.GetElement<UITextbox>("SubTitle");
    coinArea.AdButton = coinArea.CoinAdButton.GetElement<UIButton>("AdButton");
    coinArea.AdButton.AddListener(() =>
    {
      if(EvCoinAdButtonPressed != null)
      {
        EvCoinAdButtonPressed();
      }
    });
    coinArea.buyButtons = new BuyButton[NumOfCoinPurchaseTypes];
    for(int i = 0; i < NumOfCoinPurchaseTypes; i++)
    {
      var index = i;
      coinArea.buyButtons[i].costTextbox = coinArea.buttons.GetElement<UITextbox>(string.Format("Cost{0}", i + 1));
      coinArea.buyButtons[i].button = coinArea.buttons.GetElement<UIButton>(string.Format("CoinButton{0}", i + 1));
      // Goes through OnCoinButtonPressed, so the payload comes from goods at press time.
      coinArea.buyButtons[i].button.AddListener(()=>
      {
        OnCoinButtonPressed(index);
      });
    }

    ftPackArea.container = content.GetContainer("FeaturedPacks");
    ftPackArea.content = ftPackArea.container.GetContainer("Content");
    ftPackArea.ftPacks = new FeaturedPack[2];
    for(int i = 0; i < ftPackArea.ftPacks.Length; i++)
    {
      // FeaturedPack is a struct, so this is a copy. Its fields are filled here and written back
      // at the end of the iteration; without that, the array entries stay empty.
      var ftpack = ftPackArea.ftPacks[i];
      UIContainer ftpackcontainer = ftpack.container = ftPackArea.content.GetContainer(string.Format("FeaturedPack{0}", i + 1));
      ftpack.coinContainer = ftpackcontainer.GetContainer("CoinsContainer");
      ftpack.CoinValue = ftpack.coinContainer.GetElement<UITextbox>("Text");
      ftpack.starContainer = ftpackcontainer.GetContainer("StarsContainer");
      ftpack.starValue = ftpack.starContainer.GetElement<UITextbox>("Text");
      ftpack.cover = ftpackcontainer.GetElement<UIButton>("Cover");
      ftpack.PackName = ftpackcontainer.GetElement<UITextbox>("TrackName");
      var index = i;
      ftpack.cover.AddListener(() =>
      {
        OnPackButtonPressed(index);
      });
      ftPackArea.ftPacks[i] = ftpack;
    }

    ftPackArea.MoreButton = ftPackArea.content.GetElement<UIButton>("MoreButton");
    ftPackArea.MoreButton.AddListener(()=>
    {
      if(EvMorePacksButtonPressed != null)
      {
        EvMorePacksButtonPressed();
      }
    });

    SetTimer();
    goods = new VirtualGood[NumOfCoinPurchaseTypes];
  }

  public override void ShowGui(Dictionary<string, object> param = null)
  {
    // A temporary way to make sure these views display ok
    if (container == null)
    {
      gameObject.SetActive(true);
      return;
    }

    container.Show();
    DefaultStartUpAnim();
  }

  public override void HideGui()
  {
    DefaultCloseDownAnim();
  }

  public override void UpdateGui(Dictionary<string, object> param = null)
  {
    CheckBonus();

    // VIP tabs 0 and 2 show the first two bundles, and the middle tab gets none. Both here and in
    // the featured pack loop, the array needs at least two entries.
    if(param != null && param.ContainsKey("bundles"))
    {
      var bundles = param["bundles"] as MusicBundle[];
      VIP.tabs[0].SetData(bundles[0], PlayerProfile.Instance.IsBoughtBundleActive(bundles[0].bundleId), 0);
      VIP.tabs[1].SetData(null, false, 1);
      VIP.tabs[2].SetData(bundles[1], PlayerProfile.Instance.IsBoughtBundleActive(bundles[1].bundleId), 2);
    }

    List<VirtualGood> items = (param != null && param.ContainsKey("data")) ? param["data"] as List<VirtualGood> : null;
    // Goods tagged powerup are dropped. With no goods left, the rest is skipped, including the
    // energy and featured pack sections.
    if (items != null) items = items.FindAll(vg => vg.tags != "powerup");
    if (items == null || items.Count == 0) return;

    // coinsPack3, coinsPack8 and coinsPack14 bind to buttons 0, 1 and 2.
    goods[0] = items.Find(x => x.shortCode == "coinsPack3");
    goods[1] = items.Find(x => x.shortCode == "coinsPack8");
    goods[2] = items.Find(x => x.shortCode == "coinsPack14");

    for(int i = 0; i < goods.Length; i++)
    {
      coinArea.buyButtons[i].button.Textbox.SetText(goods[i].currency1Cost.ToString());      
      coinArea.buyButtons[i].costTextbox.SetText(goods[i].price);
      coinArea.buyButtons[i].shortCode = goods[i].shortCode;
    }

    coinArea.CoinAdButton.ShowHide(!PlayerProfile.Instance.Subscribed);

    energyArea.buyButtons[0].button.Textbox.SetText(AppConstants.Instance.LittleEnergyCount.ToString());
    energyArea.buyButtons[0].costTextbox.SetText(string.Format("<sprite=0>{0}", AppConstants.Instance.LittleEnergyPrice.ToString()));

    energyArea.buyButtons[1].button.Textbox.SetText(AppConstants.Instance.LargeEnergyCount.ToString());
    energyArea.buyButtons[1].costTextbox.SetText(string.Format("<sprite=0>{0}", AppConstants.Instance.LargeEnergyPrice.ToString()));

    energyArea.energyAdButtonContainer.ShowHide(!PlayerProfile.Instance.Subscribed);
    energyArea.playAdButton.Textbox.SetText(string.Format(ValueFormat, AppConstants.Instance.VideoEnergyCount));

    // param is non-null here because items came from it. The timestamp is Unix seconds as text; if
    // it does not parse, the method returns before the featured packs update.
    if(!PlayerProfile.Instance.Subscribed && param.ContainsKey("energyTimestamp"))
    {
      var energyTimestamp = param["energyTimestamp"] as string;
      int energyTime;
      if(!Int32.TryParse(energyTimestamp, out energyTime))
      {
        return;
      }
      DateTime nextEnergyTime = Converter.DateTimeFormSecondsUnix(energyTime);
      UpdateEnergyTimestamp(nextEnergyTime);
    }
    else if(PlayerProfile.Instance.Subscribed)
    {
      if(UILocalisation.Instance.Enabled)
      {
        energyArea.timerTextbox.SetLocalisationKey("shop_energy_max_energy");
        energyArea.timerTextbox.Localise();
      }
      else
      {
        energyArea.timerTextbox.SetText("MAX");
      }
    }

    if(param != null && param.ContainsKey("bundles"))
    {
      var bundles = param["bundles"] as MusicBundle[];
      this.bundles = bundles;

      // Pack i shows bundles[i]: owned packs show profile stars out of 9, others show the current
      // price.
      for(int i = 0; i < ftPackArea.ftPacks.Length; i++)
      {
        bool owned = PlayerProfile.Instance.IsBoughtBundleActive(bundles[i].bundleId);

        MELLENIAContentProvider.Instance.LoadTexture(bundles[i].packArt, ftPackArea.ftPacks[i].cover.Image.SetImageCallback);
        if(UILocalisation.Instance.Enabled)
        {
          ftPackArea.ftPacks[i].PackName.SetLocalisationKey(bundles[i].bundleId);
          ftPackArea.ftPacks[i].PackName.Localise();
        }
        else
        {
          ftPackArea.ftPacks[i].PackName.SetText(bundles[i].Name);
        }
        ftPackArea.ftPacks[i].starContainer.ShowHide(owned);
        ftPackArea.ftPacks[i].coinContainer.ShowHide(!owned);

        ftPackArea.ftPacks[i].starValue.SetText(string.Format("{0}/9", PlayerProfile.Instance.GetStarCountForBundle(bundles[i].bundleId)));
        ftPackArea.ftPacks[i].CoinValue.SetText(string.Format(ValueFormat, bundles[i].GetCurrentPrice()));
      }
    }
         
  }

  #endregion BaseGuiView Implementation

  #endregion Initialisation

  /// <summary>
  /// If the time has already passed, the maximum label shows at once; otherwise the flag clears and
  /// Update resumes the countdown.
  /// </summary>
  public void UpdateEnergyTimestamp(DateTime nextEnergyTime)
  {
    this._nextEnergyTime = nextEnergyTime;
    this._displayingMaxedOut = DateTime.UtcNow >= this._nextEnergyTime;

    if(this._displayingMaxedOut)
    {
      if(UILocalisation.Instance.Enabled)
      {
        this.energyArea.timerTextbox.SetLocalisationKey("store_energy_max");
        this.energyArea.timerTextbox.Localise();
      }
      else
      {
        this.energyArea.timerTextbox.SetText("MAX");
      }
    }
  }

  #region Button Callbacks

  private void OnCoinButtonPressed(int index)
  {
    if (EvCoinButtonPressed != null)
    { 
      EvCoinButtonPressed(goods[index].currency1Cost, goods[index].price, goods[index].shortCode);
    }
  }

  /// <summary>
  /// index is the featured pack position that UpdateGui filled from bundles[index]; ownership is
  /// checked again at press time.
  /// </summary>
  private void OnPackButtonPressed(int index)
  {
    if(EvPackButtonPressed != null)
    {
      EvPackButtonPressed(bundles[index], PlayerProfile.Instance.IsBoughtBundleActive(bundles[index].bundleId));
    }
  }

  /// <summary>
  /// The reward is available when no last reward time is stored. Otherwise the hours from that
  /// reward to today's 02:00 UTC decide.
  /// </summary>
  private void CheckBonus()
  {
    if(PlayerPrefs.HasKey("last25CoinRewardReceived"))
    {
      DateTime localLastRewardTime = Converter.DateTimeFormSecondsUnix(PlayerPrefs.GetInt("last25CoinRewardReceived"));
      _edgeDate = DateTime.UtcNow.Date.AddHours(2);
      // A reward at 03:00 yesterday gives 23 hours, so the button stays disabled; one at 01:00
      // yesterday gives 25 hours and enables it.
      double timeDif = (_edgeDate - localLastRewardTime).TotalHours;

      if(timeDif < 24)
      {
        Debug.Log("Profile - Not elegible for reward < 24hrs");
        if(UILocalisation.Instance.Enabled)
        {
          coinArea.subtitle.SetLocalisationKey("store_coins_subtitle");
          coinArea.subtitle.Localise();
        }
        else
        {
          coinArea.subtitle.SetText("Next Ad Reward in:");
        }
        coinArea.TimerText.Show();
        coinArea.AdButton.Enabled = false;
        CanGetReward = false;
      }
      else
      {
        if(UILocalisation.Instance.Enabled)
        {
          coinArea.subtitle.SetLocalisationKey("store_coins_adrewardavailable");
          coinArea.subtitle.Localise();
        }
        else
        {
          coinArea.subtitle.SetText("Ad Reward Available!");
        }
        coinArea.TimerText.Hide();
        coinArea.AdButton.Enabled = true;
        CanGetReward = true;
      }
    }
    else
    {
      if(UILocalisation.Instance.Enabled)
      {
        coinArea.subtitle.SetLocalisationKey("store_coins_adrewardavailable");
        coinArea.subtitle.Localise();
      }
      else
      {
        coinArea.subtitle.SetText("Ad Reward Available!");
      }
      coinArea.TimerText.Hide();
      coinArea.AdButton.Enabled = true;
      CanGetReward = true;
    }
  }

  private void OnPlayAllTabButtonPressed(MusicBundle bundle, bool Owned, bool featured)
  {
    if(EvPlayAllTabButtonPressed != null)
    {
      EvPlayAllTabButtonPressed(bundle, Owned, featured);
    }
  }

  private void OnVIPPromoPressed()
  {
    if(EvVIPPromoPressed != null)
    {
      EvVIPPromoPressed();
    }
  }
  #endregion
}
