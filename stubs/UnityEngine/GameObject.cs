// Stand-in for UnityEngine (Unity 4.6 API): GameObject — components, activation, lookup by name and tag, messages,
// and the 4.x component shortcuts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // An asset (prefab) is not in the scene: its components get no messages and Find does not see it.
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        // Set while Destroy runs its OnDisable/OnDestroy calls, so nothing in the hierarchy is enabled again.
        internal bool m_Dying;
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            Engine.Register(this);
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public int layer
        {
            get { return m_Layer; }
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.RefreshHierarchy(this);
        }

        // Unity 4.x shortcuts. The code dereferences most of them unchecked (`go.renderer.material.color = ...`) and
        // no prefabs exist here, so a missing component is added on demand (a plain one) instead of returning null.
        // Code that checks for null (LodScript, ShaderUpdaterHelper, SceneRenderMgr) then finds it present.
        public Renderer renderer { get { return GetComponent<Renderer>() ?? AddComponent<MeshRenderer>(); } }
        public Animation animation { get { return GetComponent<Animation>() ?? AddComponent<Animation>(); } }
        public Light light { get { return GetComponent<Light>() ?? AddComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>() ?? AddComponent<ParticleSystem>(); } }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T && !c.m_Destroyed) return (T)(object)c;
            }
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        /// <summary>Depth-first from this object, active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            return FindInChildren<T>(this);
        }

        static T FindInChildren<T>(GameObject go)
        {
            T found = go.GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (!child.m_GameObject.m_ActiveSelf) continue;
                found = FindInChildren<T>(child.m_GameObject);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy) CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (Component c in go.m_Components)
            {
                if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf) CollectInChildren(child.m_GameObject, includeInactive, list);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and first any that its RequireComponent attributes name); on an active scene object
        /// it gets Awake and OnEnable at once.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type req = rc.m_Type0;
                if (req != null && req != componentType && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            Serialization.InitFields(c);
            m_Components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public static GameObject Find(string name)
        {
            return Engine.Find(name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.m_Tag == tag && go.activeInHierarchy) list.Add(go);
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, null, options);
        }

        /// <summary>Animation sampling is not simulated.</summary>
        public void SampleAnimation(AnimationClip clip, float time)
        {
        }

        /// <summary>A GameObject named after the primitive, with a MeshFilter, a MeshRenderer and a collider (all plain).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }
    }
}
