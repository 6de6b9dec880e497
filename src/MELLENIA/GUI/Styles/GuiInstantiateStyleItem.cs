/*
 * Spawns a copy of a prefab as a child of an object found by path under the styled target.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[SerializeField]
[GuiStyleItemDescription("Instantiate")]
public class GuiInstantiateStyleItem : GuiStyleItem
{
    [SerializeField]
    string _path;
    [SerializeField]
    GameObject _prefab;
    [SerializeField]
    bool _enabled = true;

    public override void Apply(GameObject target)
    {
        if (target == null)
            throw new ArgumentNullException("target");
        // The prefab check comes before the enabled flag, so a missing prefab throws even for a
        // disabled item.
        if (_prefab == null) {
            throw new InvalidOperationException("prefab is null");
        }
        if (!_enabled)
            return;
        var transform = target.transform;
        transform = GuiStyleUtility.FindTargetObject(transform, _path);
        if (transform == null) {
            Debug.LogWarningFormat("Target object is not found by path '{0}'", _path);
            return;
        }
        // Passing the found transform as parent makes the new instance its child.
        var result = UnityEngine.Object.Instantiate(_prefab, transform);
    }
}

}
