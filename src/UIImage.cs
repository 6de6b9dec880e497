/*
 * Wraps either an Image or a RawImage on the same object, both fetched in Init, and routes colour,
 * fill and picture changes to whichever one is present. Init must run before any other member is
 * used, because both references stay empty until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImage : UIElement
{
    private Image _image;
    private RawImage _rawImage;

    /// <summary>
    /// A RawImage takes priority, so when both components exist, Color and ClearImage act on the
    /// RawImage.
    /// </summary>
    public bool IsRawImage => _rawImage != null;
    public Color Color
    {
        get
        {
            return IsRawImage ? _rawImage.color : _image.color;
        }
        set
        {
            if (IsRawImage) _rawImage.color = value;
            else _image.color = value;
        }
    }
    public float? FillAmount
    {
        get
        {
            // A RawImage has no fill amount, so null means unsupported, and assigning null does
            // nothing.
            if (IsRawImage)
                return null;
            return _image.fillAmount;
        }
        set
        {
            if (IsRawImage || value == null)
                return;
            _image.fillAmount = value.Value;
        }
    }

    public override void Init()
    {
        base.Init();

        _image = GetComponent<Image>();
        _rawImage = GetComponent<RawImage>();
    }

    public void SetImage(Sprite sprite)
    {
        _image.sprite = sprite;
    }
    public void SetImage(Texture2D texture)
    {
        _rawImage.texture = texture;
    }
    public void ClearImage()
    {
        if (IsRawImage)
            _rawImage.texture = null;
        else
            _image.sprite = null;
    }

    public void SetImageCallback(string key, Texture2D texture)
    {
        // A null texture only logs the key and leaves the current image unchanged.
        if (texture == null)
        {
            Debug.LogErrorFormat("Could not set image of object '{0}' to key '{1}'.", gameObject.name, key);
            return;
        }

        SetImage(texture);
    }
}
