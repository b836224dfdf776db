// Stand-in for Unity's engine (UnityEngine): the copying behind Object.Instantiate (a GameObject tree with every component, references inside the tree pointed at the clones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineCloner
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (srcGo == null && srcComp != null) srcGo = srcComp.gameObject;
            if (srcGo != null)
            {
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                GameObject root = CloneTree(srcGo, map);
                root.name = srcGo.name + "(Clone)";
                Transform t = root._transform;
                if (parent != null) t.SetParentRaw(parent, false);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null || worldSpace)
                {
                    t.position = srcGo._transform.position;
                    t.rotation = srcGo._transform.rotation;
                    if (parent != null)
                    {
                        Vector3 ls = srcGo._transform.lossyScale, ps = parent.lossyScale;
                        t.localScale = new Vector3(ps.x == 0f ? 0f : ls.x / ps.x, ps.y == 0f ? 0f : ls.y / ps.y, ps.z == 0f ? 0f : ls.z / ps.z);
                    }
                }
                EngineLoop.RefreshActivation(root);
                return srcComp != null ? (Object)map[srcComp] : root;
            }
            Object copy = CloneAsset(original);
            ScriptableObject so = copy as ScriptableObject;
            if (so != null) EngineLoop.ScriptableCreated(so);
            return copy;
        }

        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            Object copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            foreach (FieldInfo f in AllFields(type))
                f.SetValue(copy, Copy(f.GetValue(original), null, map));
            copy._instanceId = Object.NewInstanceId();
            copy._destroyed = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateCopies(src, null, map, pairs);
            // Every instance field declared below the engine base classes is copied, including
            // private and [NonSerialized] ones. Unity's Instantiate copies only serialized fields
            // and leaves the others at the clone's own initial values.
            foreach (KeyValuePair<Component, Component> p in pairs)
                foreach (FieldInfo f in CopiedFields(p.Key.GetType()))
                    f.SetValue(p.Value, Copy(f.GetValue(p.Key), f.GetValue(p.Value), map));
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                MonoBehaviour mb = p.Value as MonoBehaviour;
                if (mb != null) EngineLoop.AddBehaviour(mb);
            }
            return root;
        }

        static GameObject CreateCopies(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, src._transform is RectTransform, false);
            map[src] = go;
            go._activeSelf = src._activeSelf;
            go.layer = src.layer;
            Transform st = src._transform, t = go._transform;
            map[st] = t;
            t.CopyLocal(st);
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component copy = (Component)EngineLoop.CreateScriptInstance(c.GetType());
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st._children)
                if (!child._gameObject._destroyed) CreateCopies(child._gameObject, t, map, pairs);
            return go;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            FieldInfo[] cached;
            lock (_fields)
                if (_fields.TryGetValue(type, out cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            cached = list.ToArray();
            lock (_fields) _fields[type] = cached;
            return cached;
        }

        static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            foreach (FieldInfo f in AllFields(type))
            {
                Type d = f.DeclaringType;
                if (d == typeof(Object) || d == typeof(Component) || d == typeof(MonoBehaviour) || d == typeof(Transform) || d == typeof(RectTransform)) continue;
                yield return f;
            }
        }

        static object Copy(object value, object existing, Dictionary<object, object> map)
        {
            if (value == null) return null;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object || value is string || value is Type || value is MemberInfo) return value;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) return value;
            Delegate del = value as Delegate;
            // A delegate is rebuilt with each target that lies in the cloned tree swapped for its
            // clone. Unity does not serialize delegate fields, so there the clone keeps its own
            // initial value.
            if (del != null) return CopyDelegate(del, map);
            if (type.IsValueType)
            {
                foreach (FieldInfo f in AllFields(type))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                        f.SetValue(value, Copy(f.GetValue(value), null, map));
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                map[value] = copy;
                Type elem = type.GetElementType();
                if (!elem.IsPrimitive && !elem.IsEnum && elem != typeof(string) && array.Rank == 1)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(array.GetValue(i), null, map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value) copy.Add(Copy(item, null, map));
                return copy;
            }
            // Only [Serializable] types from the engine's own assembly are copied member by member
            // here. An object of any other class, including a script's own [Serializable] class,
            // gets the value the clone's field initializer set or, when that is null, the
            // original's very reference. Unity copies serializable script classes by value.
            if (type.Assembly == typeof(Object).Assembly && Attribute.IsDefined(type, typeof(SerializableAttribute), false))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                foreach (FieldInfo f in AllFields(type)) f.SetValue(copy, Copy(f.GetValue(value), null, map));
                return copy;
            }
            return existing ?? value;
        }

        static Delegate CopyDelegate(Delegate del, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate d in del.GetInvocationList())
            {
                object target;
                Delegate one = d;
                if (d.Target != null && map.TryGetValue(d.Target, out target))
                    one = Delegate.CreateDelegate(d.GetType(), target, d.Method, false) ?? d;
                result = Delegate.Combine(result, one);
            }
            return result;
        }
    }
}
