/*
 * Holds one profile picture entry: its image, id, scale values, centre transform and language
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfilePictureItem
{
	public RawImage Image;
	public float OffScreenScaleFactor;
	public float ScaleEdge;
	public Transform CenterObject;
	public string Id;
    public TextMeshProUGUI language;
}
