/*
 * Supplies a TextMeshPro VertexGradient, which starts with all four corners white, for reflective
 * assignment to the named property.
 */
using System;
using TMPro;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
[GuiStyleItemDescription("Vertex Gradient")]
public class GuiVertexGradientPropertyStyleItem : GuiPropertyStyleItem
{
    [SerializeField]
    VertexGradient _value = new VertexGradient(Color.white);

    protected override object GetValue()
    {
        return _value;
    }
}

}
