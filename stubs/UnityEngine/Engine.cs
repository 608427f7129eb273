// Stand-in for UnityEngine (Unity 4.6 API): the engine core behind Host — the scene registry, lifecycle messages
// found by reflection, the coroutine scheduler, SendMessage, deferred destruction and the frame order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class Messages
        {
            /// <summary>
            /// Unity also sends FixedUpdate, physics, collision and trigger messages and rendering
            /// callbacks; this stub looks up none of them, so such methods are never called.
            /// </summary>
            public MethodInfo Awake, Start, Update, LateUpdate, OnGUI, OnEnable, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationPause;
        }

        const BindingFlags DeclaredInstance = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Every GameObject, scene and asset, in creation order; destroyed ones are dropped at the end of a frame.
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        // The scene's MonoBehaviours in the order they were added: the order of Start, Update and LateUpdate.
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly Dictionary<Type, Messages> s_MessageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_Objects)
            {
                if (!go.m_Destroyed && !go.m_IsAsset) list.Add(go);
            }
            return list;
        }

        /// <summary>Components of type T (or GameObjects when T is GameObject) on every live object, scene and assets,
        /// inactive ones included (for Resources.FindObjectsOfTypeAll).</summary>
        internal static T[] FindObjectsOfTypeAll<T>()
        {
            // Unity's Resources.FindObjectsOfTypeAll also returns loaded assets that are not
            // GameObjects or components, such as materials, meshes and textures; this stub walks
            // only GameObjects and their components, so a search for any other type gives an empty
            // array.
            List<T> list = new List<T>();
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed) continue;
                if (go is T) list.Add((T)(object)go);
                foreach (Component c in go.m_Components)
                {
                    if (c is T) list.Add((T)(object)c);
                }
            }
            return list.ToArray();
        }

        /// <summary>The first active scene object of the type (a GameObject or a component on one), or null; it looks
        /// through the scene in place, since singletons ask this every time they are not there.</summary>
        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed || go.m_IsAsset || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c)) return c;
                }
            }
            return null;
        }

        internal static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in s_Objects)
                {
                    if (!go.m_Destroyed && !go.m_IsAsset && go.name == name && go.activeInHierarchy) return go;
                }
                return null;
            }
            // A path: the last name, with its parents named in order; a leading '/' means the first is a root.
            bool rooted = name.StartsWith("/");
            List<string> parts = new List<string>();
            foreach (string p in name.Split('/'))
            {
                if (p.Length > 0) parts.Add(p);
            }
            if (parts.Count == 0) return null;
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed || go.m_IsAsset || go.name != parts[parts.Count - 1] || !go.activeInHierarchy) continue;
                Transform t = go.m_Transform.m_Parent;
                bool match = true;
                for (int i = parts.Count - 2; i >= 0 && match; i--)
                {
                    if (t == null || t.name != parts[i]) match = false;
                    else t = t.m_Parent;
                }
                if (match && (!rooted || t == null)) return go;
            }
            return null;
        }

        // ---- lifecycle ----

        internal static Messages GetMessages(MonoBehaviour mb)
        {
            if (mb.m_Messages != null) return mb.m_Messages;
            Type type = mb.GetType();
            Messages m;
            if (!s_MessageCache.TryGetValue(type, out m))
            {
                m = new Messages();
                m.Awake = FindMessage(type, "Awake", 0);
                m.Start = FindMessage(type, "Start", 0);
                m.Update = FindMessage(type, "Update", 0);
                m.LateUpdate = FindMessage(type, "LateUpdate", 0);
                m.OnGUI = FindMessage(type, "OnGUI", 0);
                m.OnEnable = FindMessage(type, "OnEnable", 0);
                m.OnDisable = FindMessage(type, "OnDisable", 0);
                m.OnDestroy = FindMessage(type, "OnDestroy", 0);
                m.OnApplicationQuit = FindMessage(type, "OnApplicationQuit", 0);
                m.OnApplicationPause = FindMessage(type, "OnApplicationPause", 1);
                s_MessageCache[type] = m;
            }
            mb.m_Messages = m;
            return m;
        }

        // The most-derived declaration wins, whatever its access.
        static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(DeclaredInstance))
                {
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && !mi.IsAbstract && mi.GetParameters().Length == parameterCount) return mi;
                }
            }
            return null;
        }

        /// <summary>A method called by name (SendMessage, StartCoroutine(string)) with 0 or 1 parameter, any access; the
        /// most-derived class declaring one wins; with a value the 1-parameter form is preferred, without it the 0-parameter.</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool hasValue)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + hasValue;
            MethodInfo found;
            if (s_MethodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo zero = null, one = null;
                foreach (MethodInfo mi in t.GetMethods(DeclaredInstance))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition || mi.IsAbstract) continue;
                    int n = mi.GetParameters().Length;
                    if (n == 0 && zero == null) zero = mi;
                    else if (n == 1 && one == null) one = mi;
                }
                found = hasValue ? (one ?? zero) : (zero ?? one);
            }
            s_MethodCache[key] = found;
            return found;
        }

        internal static object Call(MonoBehaviour mb, MethodInfo mi, object[] args = null)
        {
            if (mi == null) return null;
            try
            {
                return mi.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || c.m_GameObject.m_IsAsset) return;
            s_Behaviours.Add(mb);
            Refresh(mb);
        }

        /// <summary>Brings one behaviour's messages up to date with its state: Awake once when its object is first active,
        /// OnEnable/OnDisable when "enabled on an active object" changes, coroutines stopped when the object is inactive.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            GameObject go = mb.m_GameObject;
            Messages m = GetMessages(mb);
            bool active = IsLive(go);
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, m.Awake);
                if (mb.m_Destroyed) return;
                active = IsLive(go);
            }
            bool enable = active && mb.m_Enabled;
            if (enable != mb.m_OnEnabled)
            {
                mb.m_OnEnabled = enable;
                Call(mb, enable ? m.OnEnable : m.OnDisable);
            }
            if (!active) StopCoroutines(mb, c => true);
        }

        static bool IsLive(GameObject go)
        {
            return !go.m_IsAsset && !go.m_Destroyed && !go.m_Dying && go.activeInHierarchy;
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (go.m_IsAsset) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Refresh(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) RefreshHierarchy(child.m_GameObject);
        }

        internal static void ParentChanged(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (t.m_Parent != null && t.m_Parent.m_GameObject.m_IsAsset && !go.m_IsAsset)
            {
                // Parented under an asset (a placeholder prefab being built): it becomes part of the asset.
                MakeAsset(go);
                return;
            }
            RefreshHierarchy(go);
        }

        static void MakeAsset(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                if (mb.m_OnEnabled)
                {
                    mb.m_OnEnabled = false;
                    Call(mb, GetMessages(mb).OnDisable);
                }
                StopCoroutines(mb, x => true);
                s_Behaviours.Remove(mb);
            }
            go.m_IsAsset = true;
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) MakeAsset(child.m_GameObject);
        }

        // A freshly cloned hierarchy joins the scene (its messages are sent by the RefreshHierarchy that follows).
        internal static void MakeScene(GameObject go)
        {
            go.m_IsAsset = false;
            foreach (Component c in go.m_Components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) s_Behaviours.Add(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children) MakeScene(child.m_GameObject);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsLive(owner.m_GameObject) || owner.m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            c.m_MethodName = methodName;
            s_Coroutines.Add(c);
            owner.m_RunningCoroutines++;
            Advance(c);
            return c;
        }

        // Runs the coroutine up to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                bool more;
                try
                {
                    more = c.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object y = c.m_Routine.Current;
                c.m_YieldFrame = Time.frameCount;
                if (y is IEnumerator)
                {
                    y = IsLive(c.m_Owner.m_GameObject) ? StartCoroutine(c.m_Owner, (IEnumerator)y, null) : null;
                }
                c.m_Wait = y;
                if (y is WaitForSeconds) c.m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                Coroutine inner = y as Coroutine;
                if (inner != null)
                {
                    if (inner.m_Done) continue;
                    inner.m_Waiters.Add(c);
                }
                return;
            }
        }

        // Ran to its end: whoever waits on it goes on at once.
        static void Finish(Coroutine c)
        {
            MarkDone(c);
            Coroutine[] waiters = c.m_Waiters.ToArray();
            c.m_Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (!w.m_Done && w.m_Wait == c) Advance(w);
            }
        }

        // Stopped: whoever waits on it goes on next frame.
        static void Stop(Coroutine c)
        {
            MarkDone(c);
            foreach (Coroutine w in c.m_Waiters)
            {
                if (!w.m_Done && w.m_Wait == c) w.m_Wait = null;
            }
            c.m_Waiters.Clear();
        }

        static void MarkDone(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Owner.m_RunningCoroutines--;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            if (owner.m_RunningCoroutines <= 0) return;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == (object)owner && !c.m_Done && match(c)) Stop(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.m_Wait;
            if (Time.frameCount <= c.m_YieldFrame) return false;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= c.m_ResumeTime;
            if (w is WaitForEndOfFrame || w is Coroutine) return false;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            return true;
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!IsLive(c.m_Owner.m_GameObject) || c.m_Owner.m_Destroyed)
                {
                    Stop(c);
                    continue;
                }
                if (Ready(c)) Advance(c);
            }
        }

        static void ResumeEndOfFrame()
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (!c.m_Done && c.m_Wait is WaitForEndOfFrame) Advance(c);
            }
        }

        // ---- messages ----

        internal static void SendMessage(GameObject go, string methodName, object value, SendMessageOptions options)
        {
            if (!IsLive(go)) return;
            bool received = false;
            foreach (Component comp in go.m_Components.ToArray())
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                MethodInfo mi = FindMethod(mb.GetType(), methodName, value != null);
                if (mi == null) continue;
                received = true;
                object[] args = null;
                ParameterInfo[] ps = mi.GetParameters();
                if (ps.Length == 1)
                {
                    object arg = value;
                    if (arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
                    args = new[] { arg };
                }
                Call(mb, mi, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- destruction ----

        internal static void DestroyDeferred(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed || obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Transform)
            {
                obj.m_DestroyPending = false;
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) SendDestroyMessages(mb);
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void SendDestroyMessages(MonoBehaviour mb)
        {
            Messages m = GetMessages(mb);
            if (mb.m_OnEnabled)
            {
                mb.m_OnEnabled = false;
                Call(mb, m.OnDisable);
            }
            StopCoroutines(mb, c => true);
            if (mb.m_Awoken) Call(mb, m.OnDestroy);
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) Collect(child.m_GameObject, list);
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.m_Dying) return;
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all) go.m_Dying = true;
            // OnDisable for the whole hierarchy first, then OnDestroy.
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    if (mb.m_OnEnabled)
                    {
                        mb.m_OnEnabled = false;
                        Call(mb, GetMessages(mb).OnDisable);
                    }
                    StopCoroutines(mb, x => true);
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Awoken && !mb.m_Destroyed) Call(mb, GetMessages(mb).OnDestroy);
                }
            }
            Transform parent = root.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.m_Transform);
                root.m_Transform.m_Parent = null;
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100 && s_PendingDestroy.Count > 0; pass++)
            {
                Object[] list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in list)
                {
                    o.m_DestroyPending = false;
                    DestroyNow(o);
                }
            }
        }

        static void Compact()
        {
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        /// <summary>Destroys the scene's root objects at once (keeping those marked DontDestroyOnLoad if asked), as
        /// loading a level does.</summary>
        internal static void UnloadScene(bool keepDontDestroyOnLoad)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (go.m_Transform.m_Parent == null && !(keepDontDestroyOnLoad && go.m_DontDestroyOnLoad)) DestroyGameObject(go);
            }
            Compact();
        }

        internal static void Reset()
        {
            // What the unloading scene makes (a singleton an OnDisable asks for once its own is gone) goes with it.
            for (int pass = 0; pass < 100 && SceneObjects().Count > 0; pass++) UnloadScene(false);
            foreach (Object o in s_PendingDestroy) o.m_DestroyPending = false;
            s_PendingDestroy.Clear();
            s_Behaviours.RemoveAll(mb => !mb.m_GameObject.m_IsAsset);
            foreach (Coroutine c in s_Coroutines) MarkDone(c);
            s_Coroutines.Clear();
        }

        // ---- the frame ----

        internal static void RunFrame(float deltaTime)
        {
            // Unity's frame also runs FixedUpdate steps, physics, animation and rendering; none of
            // these happen in this stub's frame.
            Time.BeginFrame(deltaTime);
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_OnEnabled || mb.m_Destroyed) continue;
                mb.m_Started = true;
                MethodInfo start = GetMessages(mb).Start;
                object result = Call(mb, start);
                IEnumerator routine = result as IEnumerator;
                if (routine != null && IsLive(mb.m_GameObject)) StartCoroutine(mb, routine, "Start");
            }
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed) Call(mb, GetMessages(mb).Update);
            }
            ResumeCoroutines();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed) Call(mb, GetMessages(mb).LateUpdate);
            }
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                // Unity calls OnGUI several times per frame, once for each GUI event such as
                // layout and repaint; this stub calls it once per frame, after LateUpdate.
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed) Call(mb, GetMessages(mb).OnGUI);
            }
            GUI.s_Pressed = null;
            // WaitForEndOfFrame resumes here, after OnGUI with nothing rendered; in Unity it
            // resumes after every camera and the GUI have been rendered, just before the frame is
            // shown.
            ResumeEndOfFrame();
            ProcessDestroys();
            Compact();
        }

        internal static void SendToAll(Func<Messages, MethodInfo> message, object[] args)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && IsLive(mb.m_GameObject)) Call(mb, message(GetMessages(mb)), args);
            }
        }
    }
}
