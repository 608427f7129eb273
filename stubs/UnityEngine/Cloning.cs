// Stand-in for UnityEngine (Unity 4.6 API): Instantiate's deep copy and the serializer's default values for
// script fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What Unity's serializer does to script components: which fields it keeps (public or [SerializeField], not static,
    /// readonly or [NonSerialized], of a serializable type) and that such fields are never null (strings "", arrays and
    /// Lists empty, AnimationCurves and [Serializable] classes new), both on AddComponent and on Instantiate.
    /// </summary>
    internal static class Serialization
    {
        const BindingFlags DeclaredInstance = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxDepth = 7;

        // Unity's own classes (and the stand-ins for them) are not scripts.
        internal static bool IsEngineType(Type t)
        {
            return t == typeof(object) || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal));
        }

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are what Unity's serializer reads, not formatter use.
        static bool NotSerialized(FieldInfo f) { return f.IsNotSerialized; }

        static bool IsMarkedSerializable(Type t) { return t.IsSerializable; }
#pragma warning restore SYSLIB0050

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || NotSerialized(f)) return false;
            if (f.IsPublic) return true;
            foreach (CustomAttributeData a in f.CustomAttributes)
            {
                if (a.AttributeType.Name == "SerializeField") return true;
            }
            return false;
        }

        internal static bool IsSerializableType(Type t, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t) || t == typeof(AnimationCurve)) return true;
            if (t.IsValueType) return IsEngineType(t) || IsMarkedSerializable(t);
            if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return !element && IsSerializableType(t.GetGenericArguments()[0], true);
            }
            return IsPlainSerializableClass(t);
        }

        static bool IsPlainSerializableClass(Type t)
        {
            return t.IsClass && !typeof(Object).IsAssignableFrom(t) && IsMarkedSerializable(t) && !t.IsAbstract && !t.IsGenericType && !IsEngineType(t)
                && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)
                && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(DeclaredInstance & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null;
        }

        internal static IEnumerable<FieldInfo> Fields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(DeclaredInstance)) yield return f;
            }
        }

        static Type ScriptStop(Type t)
        {
            while (t != null && !IsEngineType(t)) t = t.BaseType;
            return t;
        }

        /// <summary>Fills the null serialized fields of a script component with Unity's defaults.</summary>
        internal static void InitFields(Component c)
        {
            Type t = c.GetType();
            if (IsEngineType(t)) return;
            InitFields(c, ScriptStop(t), 0);
        }

        static void InitFields(object obj, Type stopAt, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType(), stopAt))
            {
                if (f.FieldType.IsValueType || !IsSerialized(f) || !IsSerializableType(f.FieldType)) continue;
                if (f.GetValue(obj) != null) continue;
                object v = DefaultValue(f.FieldType, depth);
                if (v != null) f.SetValue(obj, v);
            }
        }

        static object DefaultValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t == typeof(AnimationCurve)) return new AnimationCurve();
            if (depth < MaxDepth && IsPlainSerializableClass(t))
            {
                object o = Activator.CreateInstance(t, true);
                InitFields(o, typeof(object), depth + 1);
                return o;
            }
            return null;
        }

        static readonly object Skip = new object();

        /// <summary>Copies the fields Unity would copy from src to dst (same type). Script classes keep their serialized
        /// fields; Unity's own components (the stand-ins) keep every field of a serializable type. References to objects
        /// inside the copied hierarchy are remapped to their copies.</summary>
        internal static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            Type type = src.GetType();
            Type stop = type;
            while (stop != null && stop != typeof(MonoBehaviour) && stop != typeof(Behaviour) && stop != typeof(Component)) stop = stop.BaseType;
            foreach (FieldInfo f in Fields(type, stop))
            {
                bool script = !IsEngineType(f.DeclaringType);
                if (f.IsStatic || f.IsLiteral || NotSerialized(f)) continue;
                if (script && !IsSerialized(f)) continue;
                if (!IsSerializableType(f.FieldType)) continue;
                object v = CloneValue(f.GetValue(src), map, 0);
                if (v != Skip) f.SetValue(dst, v);
            }
            if (src is Behaviour) ((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
            InitFields(dst);
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return v;
            Object o = v as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            AnimationCurve curve = v as AnimationCurve;
            if (curve != null)
            {
                AnimationCurve copy = new AnimationCurve();
                copy.keys = curve.keys;
                copy.preWrapMode = curve.preWrapMode;
                copy.postWrapMode = curve.postWrapMode;
                return copy;
            }
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CloneValue(a.GetValue(i), map, depth);
                    copy.SetValue(e == Skip ? null : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)v;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    object e = CloneValue(item, map, depth);
                    copy.Add(e == Skip ? null : e);
                }
                return copy;
            }
            if (depth < MaxDepth && IsPlainSerializableClass(t))
            {
                object copy = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in Fields(t, typeof(object)))
                {
                    if (!IsSerialized(f) || !IsSerializableType(f.FieldType)) continue;
                    object e = CloneValue(f.GetValue(v), map, depth + 1);
                    if (e != Skip) f.SetValue(copy, e);
                }
                return copy;
            }
            return Skip;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            GameObject srcRoot = original as GameObject;
            Component srcComponent = original as Component;
            if (srcComponent != null) srcRoot = srcComponent.m_GameObject;
            if (srcRoot == null)
            {
                Object copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = Build(srcRoot, null, map, sources);
            // Field values are copied once every object of the copy exists, so references inside it can be remapped.
            foreach (Component src in sources) Serialization.CopyFields(src, (Component)map[src], map);
            root.name = srcRoot.name + "(Clone)";
            if (place)
            {
                root.m_Transform.localPosition = position;
                root.m_Transform.localRotation = rotation;
            }
            // Then it joins the scene and gets Awake/OnEnable like any new object.
            Engine.MakeScene(root);
            Engine.RefreshHierarchy(root);
            return srcComponent != null ? map[srcComponent] : root;
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject dst = new GameObject(src.name, true);
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.m_Transform.localPosition = src.m_Transform.localPosition;
            dst.m_Transform.localRotation = src.m_Transform.localRotation;
            dst.m_Transform.localScale = src.m_Transform.localScale;
            if (parent != null)
            {
                dst.m_Transform.m_Parent = parent;
                parent.m_Children.Add(dst.m_Transform);
            }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = dst;
                dst.m_Components.Add(copy);
                map[c] = copy;
                sources.Add(c);
            }
            foreach (Transform child in src.m_Transform.m_Children) Build(child.m_GameObject, dst.m_Transform, map, sources);
            return dst;
        }
    }
}
