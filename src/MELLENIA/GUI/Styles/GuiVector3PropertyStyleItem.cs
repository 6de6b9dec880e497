/*
 * Supplies a Vector3, zero by default, which is boxed and assigned by reflection to the property
 * named in the path.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Vector3")]
public class GuiVector3PropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    Vector3 _value = Vector3.zero;

    protected override object GetValue()
    {
        return _value;
    }
}

}
