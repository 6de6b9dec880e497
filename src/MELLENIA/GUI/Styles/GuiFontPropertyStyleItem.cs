/*
 * Supplies a legacy Unity Font, which the base class assigns by reflection to the property named
 * in the path.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Font")]
public class GuiFontPropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Font _value;

    protected override object GetValue()
    {
        return _value;
    }
}

}
