/*
 * Holds one bundle stats row's UI references, bought data and id. CurrentRank is privately
 * settable and is never assigned here, so it stays 0.
 */
using UnityEngine;
using MELLENIA.PlayerProfile;
using UnityEngine.UI;
using TMPro;
using MELLENIA.GUI;

public class ProfileBundlesItem
{
	public RawImage Image;
	public TextMeshProUGUI highestScore;
	public TextMeshProUGUI wonValue;
	public TextMeshProUGUI lostValue;
	public TextMeshProUGUI starsLevel1;
	public TextMeshProUGUI starsLevel2;
	public TextMeshProUGUI starsLevel3;
	public Image winProgressbar;
	public Image looseProgressbar;

	public long CurrentRank { get; private set; }

	public BoughtBundleData data;
	public string bundleId;
	public GameObject WaitingStatsRoot;
}
