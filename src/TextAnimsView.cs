/*
 * Background view. Each UpdateGui call fades the FadeLayer's CanvasGroup out over 0.6 seconds,
 * swaps the image to a different randomly chosen sprite from BGImages, and fades the layer back
 * in.
 */
using System.Collections;
using System.Collections.Generic;
using MELLENIA.GUI;
using DG.Tweening;
using UnityEngine;
using Image = UnityEngine.UI.Image;
using TMPro;
using UnityEngine.Events;

public class TextAnimsView : GuiBaseView
{
    #region Variables

	

	UIContainer FadeLayer;

	UIImage BGImage;

	int currentIMG;

	public Sprite[] BGImages;

	Image GradientImage;

	bool playRGB = true;

	float FadeTime = 6f;
	#endregion

    public override void OnInit()
    {
		container = GetComponent<UIContainer>();
		container.Initialise();

		GradientImage = GetComponent<Image>();

		FadeLayer = container.GetContainer("FadeLayer");
		BGImage = FadeLayer.GetElement<UIImage>("BGImage");
    }

	public override void UpdateGui(Dictionary<string, object> param = null)
	{		
		StartCoroutine(PlayAnim());

	}
	public override void ShowGui(Dictionary<string, object> param = null)
	{
		if (!container)
		{
			BGImage.SetImage(BGImages[0]);
			gameObject.SetActive(true);
		}
		else
		{
			container.Show();
		}
	}

	public override void HideGui()
	{
		if (!container)
		{
			gameObject.SetActive(false);
		}
		else
		{
			container.Hide();
		}
	}

	

	/// <summary>
	/// The integer Random.Range excludes 4, so the index is 0 to 3 and BGImages needs at least four
	/// sprites. The inner loop rerolls until the index differs from currentIMG.
	/// </summary>
	IEnumerator PlayAnim()
	{
		Tween FadeOut = FadeLayer.GetComponent<CanvasGroup>().DOFade(0,0.6f);
		yield return FadeOut.WaitForCompletion();
		int Rand = Random.Range(0,4);
		if(Rand == currentIMG)
		{
			while(Rand == currentIMG)
			{
				Rand = Random.Range(0,4);
			}
		}
		currentIMG = Rand;
		BGImage.SetImage(BGImages[currentIMG]);
		Tween FadeIn = FadeLayer.GetComponent<CanvasGroup>().DOFade(1,0.6f);
		yield return FadeIn.WaitForCompletion();
	}
}
