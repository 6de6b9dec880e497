/*
 * One playlist cover on a chart screen, showing a bundle's name and cover art and reporting cover
 * presses with the bundle's id. It also tweens its own size between the prefab size and an
 * enlarged size, and toggles a particle container. Init has to run before SetData, and SetData
 * before presses or BundleID are used.
 */
using UnityEngine;
using System;
using DG.Tweening;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.Utils;

public class MyChartsPlaylist : MonoBehaviour
{
    #region Member Variables

    private UIContainer container, particles;
	
	private UIButton Cover;

    private UIImage Lock;

	private UITextbox textboxName;

    private MusicBundle bundle;

    private RectTransform rTransform;

    private Vector2 DefaultSize, ScaledSize = new Vector2(490, 550);

    #endregion

    #region Public Events

    public event Action<string> EvCoverButtonPressed;

    #endregion

    #region Public Properties

    public string BundleID { get { return bundle.bundleId; } }

    #endregion

    #region Overridden Methods

    public void Init(UIContainer parent, string name)
	{
        rTransform = GetComponent<RectTransform>();
        // The prefab's size is captured before any scaling so SetOriginalSize can tween back to it
        // over 0.8 s.
        DefaultSize = rTransform.sizeDelta;

        container = parent.GetContainer(name);
        particles = container.GetContainer("Particles");
        textboxName = container.GetElement<UITextbox>("TRACK DESCRIPTION");
        Cover = container.GetElement<UIButton>("COVER");
        Cover.AddListener(() => {
            if (EvCoverButtonPressed != null) {
                OnCoverButtonPressed();
            }
        });
	}

	public void SetData(MusicBundle bundleData)
	{
        bundle = bundleData;
        // With localisation on, the bundle id doubles as the localisation key; otherwise the
        // bundle's plain name is shown.
        if (UnitySingleton<UILocalisation>.Instance.Enabled)
        {
            textboxName.SetLocalisationKey(bundle.bundleId);
            textboxName.Localise();
        }
        else
        {
            textboxName.SetText(bundle.Name);
        }

        // Cover art loads asynchronously. With no art, or if the load yields no texture, the cover
        // keeps the image it already had.
        if (bundle.packArt != null && bundle.packArt != string.Empty)
        {
            MELLENIAContentProvider.Instance.LoadTexture(bundleData.packArt, SetupSprite);
        }
    }

    /// <summary>
    /// Returns the enlarged width, 490, whatever the current size.
    /// </summary>
    public float GetScaleWidth()
    {
        return ScaledSize.x;
    }

    public void SetOriginalSize()
    {
        rTransform.DOSizeDelta(DefaultSize, 0.8f);
    }

    public void ScaleUp()
    {
        rTransform.DOSizeDelta(ScaledSize, 0.8f);
    }

    private void SetupSprite(string key, Texture2D texture)
    {
        if (texture == null) {
            return;
        }

        Cover.Image.SetImage(texture);
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

    #endregion

    #region Private Methods

    private void OnCoverButtonPressed()
    {
        if (EvCoverButtonPressed != null)
        {
            EvCoverButtonPressed(bundle.bundleId);
        }
    }

    public void EnableDisableParticles(bool enabled) {
        particles.ShowHide(enabled);
    }

    #endregion
}
