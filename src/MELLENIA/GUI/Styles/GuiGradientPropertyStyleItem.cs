/*
 * Supplies a Gradient for reflective assignment; the field starts as a new Gradient, so it is not
 * null by default.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Gradient")]
public class GuiGradientPropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Gradient _value = new Gradient();

    protected override object GetValue()
    {
        return _value;
    }
}

}
