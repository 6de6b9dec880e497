/*
 * Supplies a TextMeshPro font asset, which the base class writes by reflection to the property
 * named in the path.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Font Asset")]
public class GuiFontAssetPropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    TMPro.TMP_FontAsset _value;

    protected override object GetValue()
    {
        return _value;
    }
}

}
