// Stand-in for UnityEngine (Unity 4.6 API): Resources (text assets from the host's resources folder, blank prefab
// placeholders, blank art), TextAsset, AssetBundle and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;

        internal TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(data), true).ReadToEnd(); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class Resources
    {
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes" };

        // A blank placeholder fills the component fields of its component, of the components made for them, and of the
        // ones made for those, and stops there: as deep as a prefab's widgets go, e.g. a form's keyboard whose label carries
        // its text component, or a form's scroll list whose item carries its root widget.
        const int fillDepth = 3;

        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> behaviours = new Dictionary<string, Type>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (cache.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            asset = LoadAsset(path, systemTypeInstance);
            if (asset != null)
                cache[path] = asset;
            return asset;
        }

        /// <summary>Unity's built-in resources (the Arial font) are not shipped: a blank object of the type asked for.</summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            string key = "builtin:" + path;
            Object asset;
            if (!cache.TryGetValue(key, out asset) || asset == null || !type.IsInstanceOfType(asset))
                cache[key] = asset = Blank(type, Path.GetFileNameWithoutExtension(path));
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.FindObjectsOfTypeAll<T>();
        }

        static Object LoadAsset(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string extension in textExtensions)
                {
                    string file = Path.Combine(Host.ResourcesFolder, path + extension);
                    if (File.Exists(file))
                        return new TextAsset(name, File.ReadAllBytes(file));
                }
            }
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                // An exact entry wins over the family rule.
                string entry = Host.PrefabComponents.ContainsKey(name) || Host.PrefabContent.ContainsKey(name) || Host.PrefabFamily == null
                    ? name : Host.PrefabFamily(path) ?? name;
                GameObject prefab = AddListedComponents(Placeholder(name), entry);
                Action<GameObject> content;
                if (Host.PrefabContent.TryGetValue(entry, out content))
                    content(prefab);
                return prefab;
            }
            return Blank(type, name);
        }

        /// <summary>Missing art (Texture2D, Material, Font, AudioClip, Shader, ...): a blank object of that type.</summary>
        static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || typeof(TextAsset).IsAssignableFrom(type))
                return null;
            Object art = (Object) Activator.CreateInstance(type, true);
            art.name = name;
            return art;
        }

        /// <summary>
        /// A blank prefab named after the path's last part, carrying the game's MonoBehaviour of that name (a version suffix
        /// such as ".1" dropped) where there is one; otherwise it is missing art (a model, a material holder) and carries a
        /// blank MeshRenderer.
        /// </summary>
        static GameObject Placeholder(string name)
        {
            GameObject asset = Host.NewAsset(name);
            Type behaviour = FindBehaviour(Regex.Replace(name, @"\.\d+$", ""));
            if (behaviour != null)
                FillFields(asset.AddComponent(behaviour), asset, 0);
            else
                asset.AddComponent<MeshRenderer>();
            return asset;
        }

        /// <summary>
        /// Like a blank prefab: each null serialized field (public, or [SerializeField]; not [HideInInspector], which the
        /// inspector cannot wire) whose type is a component gets a blank child named after the field carrying that
        /// component; a serialized field of an art type (text, material, texture, ...) gets blank art. Lists and arrays
        /// stay empty.
        /// </summary>
        static void FillFields(Component component, GameObject owner, int depth)
        {
            if (depth >= fillDepth)
                return;
            for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (IsArt(fieldType) && Serialization.IsSerialized(field) && field.GetValue(component) as Object == null)
                    {
                        field.SetValue(component, fieldType == typeof(TextAsset) ? new TextAsset(field.Name, new byte[0]) : Blank(fieldType, field.Name));
                        continue;
                    }
                    if (!typeof(Component).IsAssignableFrom(fieldType) || fieldType.IsAbstract || fieldType.ContainsGenericParameters
                        || fieldType == typeof(Component) || fieldType == typeof(Behaviour) || fieldType == typeof(MonoBehaviour))
                        continue;
                    if (!Serialization.IsSerialized(field) || field.IsDefined(typeof(HideInInspector), true))
                        continue;
                    if (field.GetValue(component) as Object != null)
                        continue;
                    GameObject child = Host.NewAsset(field.Name);
                    child.transform.parent = owner.transform;
                    Component value = fieldType == typeof(Transform) ? child.transform : child.AddComponent(fieldType);
                    field.SetValue(component, value);
                    if (value is MonoBehaviour)
                        FillFields(value, child, depth + 1);
                }
            }
        }

        // An asset a prefab refers to (text, material, texture, mesh, sound, font): not a component or a GameObject. Only
        // the kinds a blank can be made of (a constructor without arguments; TextAsset is made from no bytes).
        static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type)
                && type != typeof(GameObject) && type != typeof(Object) && type.Assembly == typeof(Object).Assembly
                && (type == typeof(TextAsset) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        /// <summary>The components Host.PrefabComponents lists for this prefab name, added blank and filled as the
        /// placeholder's own script is.</summary>
        static GameObject AddListedComponents(GameObject asset, string name)
        {
            string[] listed;
            if (Host.PrefabComponents.TryGetValue(name, out listed))
            {
                foreach (string component in listed)
                {
                    Type type = typeof(Object).Assembly.GetType("UnityEngine." + component) ?? typeof(Object).Assembly.GetType(component)
                        ?? FindBehaviour(component);
                    if (type != null && asset.GetComponent(type) == null)
                        FillFields(asset.AddComponent(type), asset, 0);
                }
            }
            return asset;
        }

        static Type FindBehaviour(string name)
        {
            Type found;
            if (behaviours.TryGetValue(name, out found))
                return found;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == typeof(Object).Assembly || assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type == null || type.Name != name || type.IsAbstract || type.ContainsGenericParameters
                        || !typeof(MonoBehaviour).IsAssignableFrom(type))
                        continue;
                    // The game's own global-namespace class wins over a namesake elsewhere.
                    if (found == null || (type.Namespace == null && assembly.GetName().Name == "Game"))
                        found = type;
                }
            }
            behaviours[name] = found;
            return found;
        }
    }

    public class AssetBundle : Object
    {
        AssetBundle()
        {
        }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest();
        }

        public Object Load(string name)
        {
            return null;
        }

        public Object Load(string name, Type type)
        {
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    /// <summary>Finished at once, with no bundle: there are no asset bundles on the host.</summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }

    public sealed class Caching
    {
        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }
}
