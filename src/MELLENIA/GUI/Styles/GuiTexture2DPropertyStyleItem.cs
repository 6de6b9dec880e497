/*
 * Writes a Texture2D, then keeps an AspectRatioFitter on the same GameObject matched to the
 * texture's pixel shape.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Texture2D")]
public class GuiTexture2DPropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Texture2D _value;

    protected override object GetValue()
    {
        return _value;
    }

    protected override void ApplyInternal(UnityEngine.Object target, string propertyName)
    {
        if (target == null)
            throw new ArgumentNullException("target");
        if (string.IsNullOrEmpty(propertyName))
            throw new ArgumentException("propertyName is null or empty");
        base.ApplyInternal(target, propertyName);
        // The target may be the GameObject itself or a component; either way, the fitter is looked
        // up on the owning GameObject.
        var targetGameObject = target as GameObject;
        if (targetGameObject == null) {
            var component = target as Component;
            if (component != null)
                targetGameObject = component.gameObject;
        }
        if (targetGameObject != null) {
            var aspectFitter = targetGameObject.GetComponent<AspectRatioFitter>();
            if (aspectFitter != null) {
                // A null texture gives 1; otherwise pixel width over height is divided in float,
                // so 512 by 256 gives 2.
                var newAspectRatio = 1f;
                if (_value != null) {
                    var size = new Vector2(_value.width, _value.height);
                    newAspectRatio = size.x / size.y;
                }
                aspectFitter.aspectRatio = newAspectRatio;
            }
        }
    }
}

}
