// Stand-in for the Unity engine (Object, GameObject, Component, Transform), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        internal bool destroyQueued;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        // Unity's null rule: a destroyed object compares equal to null.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = copy.destroyQueued = false;
            return copy;
        }

        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);

        public static T FindObjectOfType<T>() where T : Object => Engine.FindObjectsOfType(typeof(T)).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjectsOfType(typeof(T)).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        Transform transformRef;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, false) { }

        internal GameObject(string name, bool asset, bool rect)
        {
            this.name = name;
            isAsset = asset;
            transformRef = rect ? new RectTransform() : new Transform();
            transformRef.go = this;
            components.Add(transformRef);
            Engine.Register(this);
        }

        public Transform transform => transformRef;
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed) return false;
                for (Transform t = transformRef; t != null; t = t.parentRef)
                    if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            Engine.HierarchyActiveChanged(this, was);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject Find(string name) => Engine.Find(name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // In this stub, asking for a Transform returns the existing one; Unity refuses a
            // second Transform, logs an error and returns null.
            if (componentType == typeof(Transform)) return transformRef;
            if (componentType == typeof(RectTransform))
            {
                if (!(transformRef is RectTransform)) ReplaceTransform(new RectTransform());
                return transformRef;
            }
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (required.m_Type0 != null && GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.go = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        void ReplaceTransform(Transform next)
        {
            Transform old = transformRef;
            next.go = this;
            next.localPosition = old.localPosition;
            next.localRotation = old.localRotation;
            next.localScale = old.localScale;
            next.children.AddRange(old.children);
            foreach (Transform c in old.children) c.parentRef = next;
            next.parentRef = old.parentRef;
            if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = next;
            components[components.IndexOf(old)] = next;
            transformRef = next;
        }

        internal IEnumerable<Component> Live => components.Where(c => !c.destroyed);

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in Subtree(includeInactive))
            {
                T t = g.GetComponent<T>();
                if (t != null) return t;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Subtree(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (!t.go.activeInHierarchy && !isAsset) continue;
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // This object and its descendants, depth first; children switched off (and their branches) only when asked.
        // As in Unity, the object itself is always searched, and an inactive parent does not hide its active children
        // (views look their widgets up while still hidden).
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            var stack = new Stack<Transform>();
            stack.Push(transformRef);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.go.destroyed || (!includeInactive && t != transformRef && !t.go.activeSelfFlag)) continue;
                yield return t.go;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        internal Vector3 localPositionValue;

        public virtual Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        public Transform parent
        {
            get => parentRef;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null) t = t.parentRef;
                return t;
            }
        }

        public Quaternion rotation
        {
            get => parentRef == null ? localRotation : parentRef.rotation * localRotation;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }

        public Vector3 lossyScale => parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale);

        public Vector3 position
        {
            get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentRef) return;
            for (Transform t = parent; t != null; t = t.parentRef)
                if (t == this) return;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool was = go.activeInHierarchy;
            parentRef?.children.Remove(this);
            parentRef = parent;
            parent?.children.Add(this);
            go.isAsset = parent != null && parent.go.isAsset;
            foreach (GameObject g in go.Subtree(true)) g.isAsset = go.isAsset;
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : worldScale.x / ps.x, ps.y == 0 ? 0 : worldScale.y / ps.y, ps.z == 0 ? 0 : worldScale.z / ps.z);
            }
            Engine.HierarchyActiveChanged(go, was);
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here; Unity
        /// throws a UnityException instead.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub; Unity reorders the root objects of
            // its scene.
            if (parentRef == null) return;
            List<Transform> list = parentRef.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        // A name, or a '/'-separated path of names, below this transform (direct children first).
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                current = current.children.FirstOrDefault(c => !c.go.destroyed && c.go.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        // Unity keeps the anchored position and derives the local position from the anchors and the parent's rect.
        public override Vector3 localPosition
        {
            get
            {
                Vector2 a = anchoredPosition + AnchorReference;
                return new Vector3(a.x, a.y, localPositionValue.z);
            }
            set
            {
                anchoredPosition = (Vector2)value - AnchorReference;
                localPositionValue.z = value.z;
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(parentRef is RectTransform p)) return Vector2.zero;
                Rect r = p.rect;
                Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector2(r.xMin + r.width * anchor.x, r.yMin + r.height * anchor.y);
            }
        }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        Vector2 ParentSize => parentRef is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                // A root canvas covers the screen.
                if (!(parentRef is RectTransform) && go.GetComponent<Canvas>() != null)
                    return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
                Vector2 ps = ParentSize;
                float w = sizeDelta.x + ps.x * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + ps.y * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // An array with fewer than four slots throws here when the corners are written; Unity
            // logs an error and returns without touching the array.
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
