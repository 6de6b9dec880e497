/*
 * Controls one song pack card. Init finds the card's container by name under a parent and hooks
 * the cover button, and SetData must follow to supply the bundle whose name and art are shown.
 * Pressing the cover raises EvCoverButtonPressed with that bundle's id.
 */
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
using System;
using UnityEngine.Events;

public class TestPackSongsPack : MonoBehaviour
  {
    private UIContainer container;
    private UIContainer particles;

    private UIButton Cover;
    private UIImage Lock;

    private UITextbox textboxName;

    private MusicBundle bundle;

    public event Action<string> EvCoverButtonPressed;

    /// <summary>
    /// Reads from the bundle given to SetData.
    /// </summary>
    public string BundleID { get { return bundle.bundleId; } }

    public void Init(UIContainer parent, string name)
    {
      container = parent.GetContainer(name);     
      particles = container.GetContainer("Particles");
      textboxName = container.GetElement<UITextbox>("TRACK DESCRIPTION");
      Cover = container.GetElement<UIButton>("COVER");
      Cover.AddListener(OnCoverButtonPressed);
    }

    public void SetData(MusicBundle bundleData)
    {
      bundle = bundleData;

      if(UILocalisation.Instance.Enabled)
      {
        textboxName.SetLocalisationKey(bundle.bundleId);
        textboxName.Localise();
      }
      else
      {
        textboxName.SetText(bundle.Name);
      }

      // Art is requested only for a non-empty path; without one, the cover keeps its current
      // image.
      if(bundle.packArt != default(string) && bundle.packArt != string.Empty)
      {
        MELLENIAContentProvider.Instance.LoadTexture(bundleData.packArt, SetupSprite);
      }
    }

    private void SetupSprite(string key, Texture2D texture)
    {
      // A null texture is ignored, so the cover keeps its current image.
      if (texture == null)
      {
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

    private void OnCoverButtonPressed()
    {
      if (EvCoverButtonPressed != null)
      {
        EvCoverButtonPressed(bundle.bundleId);
      }
    }

    public void EnableDisableParticles(bool enabled)
    {
      particles.ShowHide(enabled);
    }
  }
