/*
 * Supplies a Vector2, zero by default, which is boxed and assigned by reflection to the property
 * named in the path.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Vector2")]
public class GuiVector2PropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Vector2 _value = Vector2.zero;

    protected override object GetValue()
    {
        return _value;
    }
}

}
