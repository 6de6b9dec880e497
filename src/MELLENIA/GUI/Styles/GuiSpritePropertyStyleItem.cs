/*
 * Writes a Sprite, then keeps an AspectRatioFitter on the same GameObject in step with the
 * sprite's shape.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Sprite")]
public class GuiSpritePropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Sprite _value;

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
                // A cleared sprite falls back to 1; otherwise the ratio is width over height of
                // the sprite rect, so 256 by 128 gives 2.
                var newAspectRatio = 1f;
                if (_value != null) {
                    var size = _value.rect.size;
                    newAspectRatio = size.x / size.y;
                }
                aspectFitter.aspectRatio = newAspectRatio;
            }
        }
    }
}

}
