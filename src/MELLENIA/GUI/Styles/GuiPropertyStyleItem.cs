/*
 * Base for style items that set one property by reflection, either on the styled object or on one
 * of its components. Apply splits the path at its last dot into a component path and a property
 * name, and resolves the owner of the property. ApplyInternal then looks up the public property
 * and writes the value that the subclass returns from GetValue.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{

[Serializable]
public abstract class GuiPropertyStyleItem : GuiStyleItem
{
    /// <summary>
    /// Each subclass returns the value to write; its runtime type must fit the property, or
    /// reflection's SetValue throws.
    /// </summary>
    protected abstract object GetValue();

    [SerializeField]
    string _path;
    [SerializeField]
    bool _enabled = true;

    protected GuiPropertyStyleItem()
    {
    }

    protected virtual void ApplyInternal(UnityEngine.Object target, string propertyName)
    {
        if (target == null)
            throw new ArgumentNullException("target");
        if (string.IsNullOrEmpty(propertyName)) {
            throw new InvalidOperationException("propertyName is null or empty");
        }
        var type = target.GetType();
        var info = type.GetProperty(propertyName);
        if (info == null) {
            Debug.LogWarningFormat("'{0}' property is not found by path '{1}'", propertyName, _path);
            return;
        }
        info.SetValue(target, GetValue(), null);
    }

    public override void Apply(GameObject target)
    {
        if (target == null)
            throw new ArgumentNullException("target");
        if (string.IsNullOrEmpty(_path)) {
            throw new InvalidOperationException("path is null or empty");
        }
        if (!_enabled)
            return;
        UnityEngine.Object targetComponent = target;
        string propertyName = _path;
        // Example: 'Icon/Image.sprite' gives property 'sprite' and component path 'Icon/Image'; a
        // path with no dot, such as 'name', targets the GameObject itself.
        var index = _path.LastIndexOf('.');
        if (index >= 0) {
            propertyName = _path.Substring(index + 1);
            var componentPath = _path.Substring(0, index);
            targetComponent = GuiStyleUtility.FindTargetComponent(target, componentPath);
        }
        if (targetComponent == null) {
            Debug.LogWarningFormat("Target component is not found by path '{0}'", _path);
            return;
        }
        ApplyInternal(targetComponent, propertyName);
    }
}

}
