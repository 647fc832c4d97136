// Stands in for the engine's Object.Instantiate: a deep copy of a GameObject hierarchy and all its fields;
// references inside the copied hierarchy are re-pointed to the copies, references outside it are kept.
#pragma warning disable SYSLIB0050 // the engine's rules are written in terms of [Serializable] and [NonSerialized]
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> s_Plain = new ConcurrentDictionary<Type, bool>();

        /// <summary>The engine's own bookkeeping classes: their fields are set up by the copy itself, not copied.</summary>
        private static readonly HashSet<Type> s_EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
        };

        /// <summary>Copies the original's whole GameObject (for a component, returns that component of the copy).</summary>
        internal static Object Instantiate(Object original, Transform parent)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, map);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, map);
                    return (Object)map[c];
                default:
                    // Only a GameObject or a Component can be copied here, and anything else
                    // throws NotSupportedException, unlike Unity, whose Instantiate also copies
                    // other objects such as a ScriptableObject.
                    throw new NotSupportedException($"Instantiate of a {original.GetType().Name} is not supported by the stand-in");
            }
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var pairs = new List<(Component from, Component to)>();

            // 1) objects and transforms, in tree order; the copy counts as an asset (does not wake) until it is complete
            var root = CreateObjects(original, map, pairs);
            root.m_IsPrefabAsset = true;
            // 2) the other components
            foreach (var (go, copyGo) in EnumerateObjects(original, map))
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c is Transform || c.m_Destroyed) continue;
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copyGo.AttachComponent(cc);
                    map[c] = cc;
                    pairs.Add((c, cc));
                }
            }
            // 3) fields, with references re-pointed
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, from.GetType(), map);
                if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
            }
            foreach (var (_, to) in pairs) Player.OnComponentCloned(to);

            // 4) place it
            var src = original.transform;
            var t = root.transform;
            root.m_Name = original.name + "(Clone)";
            if (parent != null)
            {
                t.SetParent(parent, false); // wakes the copy when the parent is live
            }
            else
            {
                t.m_LocalPosition = src.position;
                t.m_LocalRotation = src.rotation;
                t.m_LocalScale = src.lossyScale;
            }
            // 5) wake it
            root.m_IsPrefabAsset = false;
            if (parent == null && Player.IsLive(root)) Player.Activate(root);
            return root;
        }

        private static GameObject CreateObjects(GameObject original, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(original.m_Name, false);
            copy.m_ActiveSelf = original.m_ActiveSelf;
            copy.tag = original.tag;
            map[original] = copy;

            var src = original.transform;
            Transform t = src is RectTransform ? new RectTransform() : new Transform();
            copy.AttachComponent(t);
            t.m_LocalPosition = src.m_LocalPosition;
            t.m_LocalRotation = src.m_LocalRotation;
            t.m_LocalScale = src.m_LocalScale;
            map[src] = t;
            if (src is RectTransform) pairs.Add((src, t)); // its own fields (anchors, pivot, size) are copied like any component's

            foreach (var child in src.m_Children)
            {
                if (child.m_Destroyed || child.gameObject.m_Destroyed) continue;
                var childCopy = CreateObjects(child.gameObject, map, pairs);
                childCopy.transform.m_Parent = t;
                t.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        private static IEnumerable<(GameObject, GameObject)> EnumerateObjects(GameObject original, Dictionary<object, object> map)
        {
            if (!map.TryGetValue(original, out var copy)) yield break;
            yield return (original, (GameObject)copy);
            foreach (var child in original.transform.m_Children.ToArray())
                foreach (var pair in EnumerateObjects(child.gameObject, map))
                    yield return pair;
        }

        // ------------------------------------------------------------------ field copying
        private static FieldInfo[] FieldsOf(Type type) => s_Fields.GetOrAdd(type, t =>
        {
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
            {
                if (s_EngineBases.Contains(x)) continue;
                foreach (var f in x.GetFields(InstanceFields))
                    if (!f.IsLiteral) list.Add(f);
            }
            return list.ToArray();
        });

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            // Every non-constant instance field below the engine's own base classes is copied,
            // including private fields without [SerializeField], [NonSerialized] fields,
            // dictionaries and fields holding non-serializable objects. Unity's Instantiate copies
            // only serialized fields and leaves the others at the values the constructor and field
            // initializers give.
            foreach (var f in FieldsOf(type))
            {
                object value = f.GetValue(from);
                f.SetValue(to, CopyValue(value, f.FieldType, map));
            }
        }

        /// <summary>Value types without references and immutable types are taken as they are.</summary>
        private static bool IsPlain(Type t) => s_Plain.GetOrAdd(t, type =>
        {
            if (type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof(string) || type == typeof(decimal)
                || type == typeof(IntPtr) || type == typeof(UIntPtr) || type == typeof(DateTime) || type == typeof(TimeSpan)
                || type == typeof(Guid) || type == typeof(DateTimeOffset))
                return true;
            if (!type.IsValueType) return false;
            return !(bool)typeof(RuntimeHelpers).GetMethod(nameof(RuntimeHelpers.IsReferenceOrContainsReferences))
                .MakeGenericMethod(type).Invoke(null, null);
        });

        private static bool IsFrameworkType(Type t)
        {
            string asm = t.Assembly.GetName().Name ?? "";
            return asm == "mscorlib" || asm == "netstandard" || asm.StartsWith("System", StringComparison.Ordinal)
                || asm.StartsWith("Microsoft", StringComparison.Ordinal) || asm.StartsWith("Newtonsoft", StringComparison.Ordinal);
        }

        private static bool IsCompilerGenerated(Type t) => t.IsDefined(typeof(CompilerGeneratedAttribute), false);

        /// <summary>Serializable classes of the project and the stand-ins, and closures, are copied deeply.</summary>
        private static bool IsDeepCopiedClass(Type t)
        {
            if (IsFrameworkType(t)) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // events always get their own listener list, as each copy's button has its own
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 || IsCompilerGenerated(t);
        }

        private static object CopyValue(object value, Type declared, Dictionary<object, object> map)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (IsPlain(type)) return value;

            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            if (map.TryGetValue(value, out var done)) return done;

            // A delegate is carried over to the copy here, re-pointed when its target lies inside
            // the copied hierarchy. Unity does not serialize delegates or C# events, so its copy
            // starts without these listeners.
            if (value is Delegate d) return CopyDelegate(d, map);

            if (type.IsArray)
            {
                var arr = (Array)value;
                if (arr.Rank != 1)
                {
                    var clone = (Array)arr.Clone();
                    map[value] = clone;
                    return clone;
                }
                var elem = type.GetElementType();
                var copy = Array.CreateInstance(elem, arr.Length);
                map[value] = copy;
                if (IsPlain(elem)) Array.Copy(arr, copy, arr.Length);
                else for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), elem, map), i);
                return copy;
            }

            if (type.IsValueType)
            {
                // struct with references: copy field by field
                object boxed = RuntimeHelpers.GetUninitializedObject(type);
                for (var x = type; x != null && x != typeof(ValueType); x = x.BaseType)
                    foreach (var f in x.GetFields(InstanceFields))
                        f.SetValue(boxed, CopyValue(f.GetValue(value), f.FieldType, map));
                return boxed;
            }

            if (type.IsGenericType)
            {
                var def = type.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(HashSet<>) || def == typeof(Queue<>) || def == typeof(LinkedList<>))
                    return CopyEnumerable(value, type, map, reverse: false);
                if (def == typeof(Stack<>))
                    return CopyEnumerable(value, type, map, reverse: true);
                if (def == typeof(Dictionary<,>) || def == typeof(SortedDictionary<,>) || def == typeof(SortedList<,>))
                    return CopyDictionary((IDictionary)value, type, map);
            }

            if (type == typeof(object))
            {
                var o = new object();
                map[value] = o;
                return o;
            }

            if (IsDeepCopiedClass(type))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                for (var x = type; x != null && x != typeof(object); x = x.BaseType)
                {
                    if (IsFrameworkType(x))
                    {
                        // a project class over a framework collection: copy the framework part through its own fields
                        foreach (var f in x.GetFields(InstanceFields))
                            f.SetValue(copy, CopyFrameworkInternals(f.GetValue(value), map));
                        continue;
                    }
                    foreach (var f in x.GetFields(InstanceFields))
                        f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map));
                }
                return copy;
            }

            // anything else (framework services, tasks, threads, non-serializable project classes) is shared
            return value;
        }

        /// <summary>Inside a framework base class: arrays and nested nodes are copied, plain values kept.</summary>
        private static object CopyFrameworkInternals(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (IsPlain(type)) return value;
            if (value is Object || value is Delegate || type.IsArray || type.IsValueType) return CopyValue(value, type, map);
            if (map.TryGetValue(value, out var done)) return done;
            if (IsFrameworkType(type) && type.Namespace == "System.Collections.Generic" && !(value is IComparer) && !IsComparer(type))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                for (var x = type; x != null && x != typeof(object); x = x.BaseType)
                    foreach (var f in x.GetFields(InstanceFields))
                        f.SetValue(copy, CopyFrameworkInternals(f.GetValue(value), map));
                return copy;
            }
            return CopyValue(value, type, map);
        }

        private static bool IsComparer(Type t)
        {
            foreach (var i in t.GetInterfaces())
            {
                if (i == typeof(IComparer) || i == typeof(IEqualityComparer)) return true;
                if (i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(IComparer<>) || i.GetGenericTypeDefinition() == typeof(IEqualityComparer<>))) return true;
            }
            return false;
        }

        private static object CopyEnumerable(object value, Type type, Dictionary<object, object> map, bool reverse)
        {
            var copy = Activator.CreateInstance(type);
            map[value] = copy;
            var elem = type.GetGenericArguments()[0];
            var items = new List<object>();
            foreach (var item in (IEnumerable)value) items.Add(CopyValue(item, elem, map));
            if (reverse) items.Reverse();
            string add = type.GetGenericTypeDefinition() == typeof(Queue<>) ? "Enqueue"
                : type.GetGenericTypeDefinition() == typeof(Stack<>) ? "Push"
                : type.GetGenericTypeDefinition() == typeof(LinkedList<>) ? "AddLast" : "Add";
            var m = type.GetMethod(add, new[] { elem });
            foreach (var item in items) m.Invoke(copy, new[] { item });
            return copy;
        }

        private static object CopyDictionary(IDictionary value, Type type, Dictionary<object, object> map)
        {
            var copy = (IDictionary)Activator.CreateInstance(type);
            map[value] = copy;
            var args = type.GetGenericArguments();
            foreach (DictionaryEntry e in value)
                copy[CopyValue(e.Key, args[0], map)] = CopyValue(e.Value, args[1], map);
            return copy;
        }

        /// <summary>A listener whose target is inside the copy (an object or a closure over one) points at the copy.</summary>
        private static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            var list = d.GetInvocationList();
            if (list.Length > 1)
            {
                Delegate combined = null;
                bool changed = false;
                foreach (var part in list)
                {
                    var p = CopyDelegate(part, map);
                    changed |= !ReferenceEquals(p, part);
                    combined = Delegate.Combine(combined, p);
                }
                return changed ? combined : d;
            }
            var target = d.Target;
            if (target == null) return d;
            object newTarget = CopyValue(target, target.GetType(), map);
            if (ReferenceEquals(newTarget, target)) return d;
            try
            {
                return Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
            }
            catch (ArgumentException)
            {
                return d;
            }
        }
    }
}
