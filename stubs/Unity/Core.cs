// Stands in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform, ScriptableObject. Lifetime (waking, messages, destruction) lives in Player.cs,
// deep copies for Instantiate in Cloner.cs, coroutines in Coroutines.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. Compares equal to null once destroyed.</summary>
    public class Object
    {
        private static int s_NextInstanceId;

        internal readonly int m_InstanceID;
        internal string m_Name;
        internal volatile bool m_Destroyed;
        internal bool m_DestroyQueued;

        public Object()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
        }

        public virtual string name
        {
            get => m_Name ?? string.Empty;
            set => m_Name = value;
        }

        /// <summary>Called once when the object is destroyed (after messages), to free what it holds.</summary>
        internal virtual void OnDestroyedInternal() { }

        /// <summary>A deep copy (see Cloner) placed under parent with the original's local pose.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);

        /// <summary>Destroys at the end of the current frame when called during a frame, at once otherwise.</summary>
        public static void Destroy(Object obj) => Player.Destroy(obj);

        /// <summary>The first component (or object) of that type on an active object of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object => (T)Player.FindFirst(typeof(T));

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = ReferenceEquals(lhs, null) || lhs.m_Destroyed;
            bool rhsNull = ReferenceEquals(rhs, null) || rhs.m_Destroyed;
            if (lhsNull && rhsNull) return true;
            if (lhsNull || rhsNull) return false;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            if (other == null) return m_Destroyed;
            return false;
        }

        public override int GetHashCode() => m_InstanceID;
    }

    /// <summary>A scene object: a name, an active flag, a tag and a list of components (its Transform first).</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>Set on the root of a prefab (Player.MarkAsPrefab) and on a copy being built: such a hierarchy does not wake and is not found.</summary>
        internal bool m_IsPrefabAsset;
        private string m_Tag = "Untagged";

        public GameObject(string name) : this(name, true) { }

        /// <summary>With the given components added (typeof(RectTransform) makes the transform a RectTransform).</summary>
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            if (components == null) return;
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool withTransform)
        {
            m_Name = name;
            if (withTransform) AttachComponent(new Transform());
            Player.RegisterGameObject(this);
        }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf) return false;
                var p = m_Transform?.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>"Untagged" unless set; Camera.main looks for "MainCamera".</summary>
        public string tag
        {
            get => m_Tag;
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>Sends OnEnable/OnDisable (and Awake the first time) as the object enters or leaves the live scene.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasLive = Player.IsLive(this);
            m_ActiveSelf = value;
            Player.OnLiveChanged(this, wasLive);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Transform t) m_Transform = t;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component; after Player.Load a behaviour on a live object wakes at once (Awake, OnEnable).</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException($"AddComponent: {componentType} is not a concrete Component");
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform)) return MakeRectTransform();

            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            Player.OnComponentAdded(c);
            return c;
        }

        /// <summary>Turns the plain Transform into a RectTransform, keeping its pose, parent and children.</summary>
        private RectTransform MakeRectTransform()
        {
            if (m_Transform is RectTransform existing) return existing;
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                if (i >= 0) old.m_Parent.m_Children[i] = rt;
            }
            foreach (var child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            m_Components[m_Components.IndexOf(old)] = rt;
            old.m_Destroyed = true;
            m_Transform = rt;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
            return list.ToArray();
        }

        /// <summary>Depth first, this object first; inactive objects only when asked.</summary>
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in m_Transform.m_Children.ToArray())
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> results, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
            foreach (var child in m_Transform.m_Children.ToArray())
                child.gameObject.CollectInChildren(results, includeInactive);
        }

        /// <summary>This object, then its parents; active ones only.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    /// <summary>Something attached to a GameObject; the queries forward to it.</summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        /// <summary>The GameObject's name.</summary>
        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => m_GameObject != null ? m_GameObject.GetComponent<T>() : default;
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>Switching a woken behaviour of a live object sends OnEnable/OnDisable.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Player.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy
            && !Player.IsPrefabAsset(m_GameObject);
    }

    /// <summary>Script base: receives messages by name (private ones too) and runs coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_EnableSent;
        internal bool m_Started;

        /// <summary>Runs the routine to its first yield now (on the frame loop's thread; from another thread it starts at the next frame).</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

        /// <summary>Starts the method of that name (any visibility) that returns an IEnumerator.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            var routine = Messages.CallForEnumerator(this, methodName);
            if (routine == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started: no such method on {GetType().Name}");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
    }

    /// <summary>Position, rotation and scale in a parent/child tree; world values are computed through the parents.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        public Transform parent
        {
            get => m_Parent;
        }

        internal Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            set => m_LocalRotation = Quaternion.Normalize(value);
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : Quaternion.Normalize(m_Parent.rotation * m_LocalRotation);
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        /// <summary>World rotation as Euler angles in degrees, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        internal Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward => rotation * Vector3.forward;

        internal Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        internal Matrix4x4 worldToLocalMatrix => Matrix4x4.Inverse(localToWorldMatrix);

        /// <summary>Moves this transform under parent (null: to the root), last among its children.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!ReferenceEquals(parent, null) && parent.m_Destroyed) parent = null;
            if (ReferenceEquals(parent, m_Parent)) return;
            for (var p = parent; p != null; p = p.m_Parent)
            {
                if (p == this)
                {
                    Debug.LogError($"Cannot make {name} a child of its own descendant {parent.name}");
                    return;
                }
            }

            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasLive = m_GameObject != null && Player.IsLive(m_GameObject);

            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);

            if (worldPositionStays)
            {
                if (parent == null)
                {
                    m_LocalPosition = worldPos;
                    m_LocalRotation = worldRot;
                    m_LocalScale = worldScale;
                }
                else
                {
                    m_LocalPosition = parent.worldToLocalMatrix.MultiplyPoint3x4(worldPos);
                    m_LocalRotation = Quaternion.Normalize(Quaternion.Inverse(parent.rotation) * worldRot);
                    Vector3 ps = parent.lossyScale;
                    m_LocalScale = new Vector3(
                        ps.x != 0f ? worldScale.x / ps.x : worldScale.x,
                        ps.y != 0f ? worldScale.y / ps.y : worldScale.y,
                        ps.z != 0f ? worldScale.z / ps.z : worldScale.z);
                }
            }
            if (m_GameObject != null) Player.OnLiveChanged(m_GameObject, wasLive);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return m_Children[index];
        }

        /// <summary>A descendant by path of names ("A/B"), inactive ones included.</summary>
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException(nameof(n));
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var child in current.m_Children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetAsLastSibling()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        /// <summary>Enumerates a snapshot of the children, so destroying or moving them while looping is safe.</summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }

    /// <summary>A Transform with a UI rectangle computed from anchors, pivot, anchored position and size delta.</summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        /// <summary>Position of the pivot relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y) - AnchorReferenceOffset();
            set
            {
                Vector2 p = value + AnchorReferenceOffset();
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        /// <summary>Lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        /// <summary>Upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>The rectangle in local space: the parent's size between the anchors plus sizeDelta, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = m_Parent is RectTransform prt ? prt.rect.size : Vector2.zero;
                Vector2 s = Vector2.Scale(size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y);
            }
        }

        private Vector2 AnchorReferenceOffset()
        {
            if (!(m_Parent is RectTransform prt)) return Vector2.zero;
            Rect pr = prt.rect;
            Vector2 anchorRef = new Vector2(
                Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return new Vector2(pr.x + anchorRef.x * pr.width, pr.y + anchorRef.y * pr.height);
        }
    }

    /// <summary>A data object that is not attached to a GameObject (input action assets are ones).</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
