// Stand-in for UnityEngine (Unity 4.6 API): Object — identity, names, the destroyed-object-equals-null rule,
// Instantiate, Destroy and DontDestroyOnLoad.
using System;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;

        internal int m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, o);
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        /// <summary>A live copy: a GameObject (or a component's GameObject) is copied with its whole hierarchy.</summary>
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The thing you want to instantiate is null.");
            return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The thing you want to instantiate is null.");
            return Cloner.Instantiate(original, true, position, rotation);
        }

        // A shallow copy with a fresh identity, for objects that are neither GameObjects nor components (materials, ...).
        internal virtual Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            return copy;
        }

        /// <summary>Destroyed at the end of the current frame (after LateUpdate).</summary>
        public static void Destroy(Object obj)
        {
            Engine.DestroyDeferred(obj);
        }

        public static void DestroyObject(Object obj)
        {
            Engine.DestroyDeferred(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        // Every live object of type T, scene and assets, inactive ones included (Resources.FindObjectsOfTypeAll).
        internal static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.FindObjectsOfTypeAll<T>();
        }

        // The first active scene object of the type (a GameObject or a component on one), or null.
        public static Object FindObjectOfType(Type type)
        {
            return Engine.FindObjectOfType(type);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.Root.gameObject.m_DontDestroyOnLoad = true;
        }
    }
}
