/*
 * Supplies a string, which the base class assigns by reflection to the property named in the path.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("String")]
public class GuiStringPropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    string _value;

    protected override object GetValue()
    {
        return _value;
    }
}

}
