/*
 * Finds a descendant of the styled object through the path lookup and switches it on or off.
 * Disabled items leave the hierarchy untouched, and a path that resolves to nothing only logs a
 * warning.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[SerializeField]
[GuiStyleItemDescription("Activate")]
public class GuiActivateStyleItem : GuiStyleItem
{
    [SerializeField]
    string _path;
    [SerializeField]
    bool _enabled = true;
    [SerializeField]
    bool _active = true;

    public override void Apply(GameObject target)
    {
        // A null target throws before the enabled flag is read, so even a disabled item rejects
        // it.
        if (target == null)
            throw new ArgumentNullException("target");
        if (!_enabled)
            return;
        var transform = target.transform;
        transform = GuiStyleUtility.FindTargetObject(transform, _path);
        if (transform == null) {
            Debug.LogWarningFormat("Target object is not found by path '{0}'", _path);
            return;
        }
        transform.gameObject.SetActive(_active);
    }
}

}
