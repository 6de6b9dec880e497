/*
 * Wraps a Button on the same object and plays a configured click sound. Init must run before
 * AddListener or Enabled, because it looks up the Button. Init registers PlaySound first, so the
 * sound accompanies every click ahead of listeners added later. It also initializes an optional
 * UIImage on the object and a UITextbox among its children.
 */
using MELLENIA.Callbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MELLENIA.Utils;

public class UIButton : UIElement
{
    #region exposed
    [SerializeField]
    bool noSound;

    /// <summary>
    /// Chooses which sound effect a click plays. noSound mutes the button regardless of this
    /// choice.
    /// </summary>
    enum ButtonSound { Default, PlaySFX, PlayUnlock, CorrectSound, IncorrectSound}
    [SerializeField]
    ButtonSound soundType;
    #endregion

    Button _button = null;
    public UIImage Image { get; private set; }
    public UITextbox Textbox { get; private set; }

    public Color ImageColor
    {
        // Requires a UIImage on the same object. Image stays null without one.
        get { return Image.Color; }
        set { Image.Color = value; }
    }

    public bool Enabled
    {
        get{ return _button.enabled; }
        set { _button.enabled = value; }
    }

    public override void Init()
    {
        base.Init();

        _button = GetComponent<Button>();
        AddListener(PlaySound);

        Image = GetComponent<UIImage>();
        if (Image != null)
            Image.Init();

        Textbox = GetComponentInChildren<UITextbox>();
        if (Textbox != null)
            Textbox.Init();
    }

    public void AddListener(UnityAction action)
    {
        _button.onClick.AddListener(action);
    }

    public void PlaySound()
    {
        if(noSound)
        {
            return;
        }

        switch (soundType)
        {
            case ButtonSound.Default:
                // Each case plays its effect at full volume, 1.0.
                UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonGenericPress, 1.0f);
                break;
            case ButtonSound.PlaySFX:
                UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonPlayPress, 1.0f);
                break;
            case ButtonSound.PlayUnlock:
                UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonUnlockPress, 1.0f);
                break;
            case ButtonSound.CorrectSound:
                UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonCorrectPress, 1.0f);
                break;
            case ButtonSound.IncorrectSound:
                UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonIncorrectPress, 1.0f);
                break;
        }
    }
}
