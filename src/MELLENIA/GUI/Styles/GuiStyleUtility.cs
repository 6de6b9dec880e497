/*
 * Resolves dotted path strings to objects and components under a root, for locating style targets.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	public static class GuiStyleUtility
	{
		/// <summary>
		/// Matches the whole path against the keys of GuiStyleElementPath components on the root
		/// and its descendants, inactive ones included. Returns the first match, or null if none
		/// matches.
		/// </summary>
		public static Transform FindTargetObjectByPredefinedPath(Transform transform, string path)
		{
			if (transform == null)
			{
				throw new ArgumentNullException("transform");
			}

			if (string.IsNullOrEmpty(path))
			{
				return transform;
			}

			GuiStyleElementPath[] pathComponents = transform.GetComponentsInChildren<GuiStyleElementPath>(true);
			foreach (GuiStyleElementPath pathComponent in pathComponents)
			{
				if (pathComponent.Path == path)
				{
					return pathComponent.transform;
				}
			}

			return null;
		}

		/// <summary>
		/// Walks one name per dot segment: "Panel.Title" takes the first child named Panel, then
		/// its first child named Title. Only the first same-named sibling is tried, and an empty
		/// remainder returns the current transform.
		/// </summary>
		public static Transform FindTargetObjectByTreePath(Transform transform, string path)
		{
			if (transform == null)
			{
				throw new ArgumentNullException("transform");
			}

			if (string.IsNullOrEmpty(path))
			{
				return transform;
			}

			int dotIndex = path.IndexOf('.');
			if (dotIndex < 0)
			{
				dotIndex = path.Length;
			}

			string name = path.Substring(0, dotIndex);
			path = dotIndex > path.Length - 1 ? String.Empty : path.Substring(dotIndex + 1);

			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				if (child.name == name)
				{
					return FindTargetObjectByTreePath(child, path);
				}
			}

			return null;
		}

		public static Transform FindTargetObject(Transform transform, string path)
		{
			Transform target = FindTargetObjectByPredefinedPath(transform, path);
			return target ?? FindTargetObjectByTreePath(transform, path);
		}

		/// <summary>
		/// The text after the last dot is the component's short type name and the rest is the
		/// object path. For example, "Panel.Title.Text" searches object "Panel.Title" for a
		/// component whose type name is Text. With no dot the root itself is searched, and
		/// namespaces are not compared.
		/// </summary>
		public static Component FindTargetComponent(GameObject obj, string path)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("path is null or empty");
			}

			Transform objTransform = obj.transform;

			string targetComponentType = path;
			int lastDotPos = path.LastIndexOf('.');
			if (lastDotPos >= 0)
			{
				targetComponentType = path.Substring(lastDotPos + 1);
				string targetObjectPath = path.Substring(0, lastDotPos);
				objTransform = FindTargetObject(objTransform, targetObjectPath);
			}

			if (objTransform == null)
			{
				return null;
			}

			Component[] components = objTransform.GetComponents<Component>();
			foreach (Component component in components)
			{
				Type type = component.GetType();
				if (type.Name == targetComponentType)
				{
					return component;
				}
			}

			return null;
		}
	}
}
