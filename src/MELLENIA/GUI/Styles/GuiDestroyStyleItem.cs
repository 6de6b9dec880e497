/*
 * Removes a descendant found by the path lookup under the styled object. Disabled items do
 * nothing, and an unresolved path only logs a warning.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[SerializeField]
[GuiStyleItemDescription("Destroy")]
public class GuiDestroyStyleItem : GuiStyleItem
{
    [SerializeField]
    string _path;
    [SerializeField]
    bool _enabled = true;

    public override void Apply(GameObject target)
    {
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
        // Unity's Destroy is deferred, so the object still exists until the end of the current
        // frame.
        UnityEngine.Object.Destroy(transform.gameObject);
    }
}

}
