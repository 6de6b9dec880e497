/*
 * Supplies a Texture, which the base class assigns by reflection to the property named in the
 * path.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Texture")]
public class GuiTexturePropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Texture _value;

    protected override object GetValue()
    {
        return _value;
    }
}

}
