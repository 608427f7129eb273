// Stand-in for UnityEngine (Unity 4.6 API): Component and Behaviour.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.m_Transform; } }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }

        internal override void SetName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetName(value);
        }

        // Unity 4.x shortcuts, added on demand when missing (see GameObject): `camera.cullingMask = ...`,
        // `renderer.material...` and `collider.Raycast(...)` are dereferenced unchecked.
        public Renderer renderer { get { return m_GameObject.renderer; } }
        public Animation animation { get { return m_GameObject.animation; } }
        /// <summary>
        /// In Unity 4.x, camera and collider return null when the object has no such component;
        /// this stub adds one instead, so reading them can change the object.
        /// </summary>
        public Camera camera { get { return GetComponent<Camera>() ?? m_GameObject.AddComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>() ?? m_GameObject.AddComponent<Collider>(); } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            m_GameObject.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            m_GameObject.SendMessage(methodName, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>A MonoBehaviour gets OnEnable/OnDisable when this changes on an active object.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null) Engine.Refresh(mb);
            }
        }
    }
}
