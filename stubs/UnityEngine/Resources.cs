// Stands in for Unity's Resources folder and for the contents of scenes and prefabs, which are not here: text assets
// come from src/Resources, prefabs and scene objects are blank placeholders whose serialized references get filled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = text;
        }

        public string text
        {
            get { return content; }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset()
        {
            cache.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            Object found;
            if (cache.TryGetValue(key, out found) && !Object.IsNull(found))
            {
                return found;
            }
            found = Create(path, type);
            if (found != null)
            {
                cache[key] = found;
            }
            return found;
        }

        private static Object Create(string path, Type type)
        {
            if (type == typeof(TextAsset))
            {
                string file = Path.Combine(Root, path + ".txt");
                return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = BuildPrefab(path);
                if (prefab == null)
                {
                    return null;
                }
                return type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            return asset;
        }

        private static GameObject BuildPrefab(string path)
        {
            Func<GameObject> build = SceneTable.FindPrefab(path);
            if (build == null)
            {
                Type type = Blank.FindType(Path.GetFileName(path));
                if (type == null)
                {
                    return null;
                }
                build = () => Blank.Root(type).gameObject;
            }
            return Blank.Prefab(build);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }

    // Blank placeholders for what scene and prefab files would hold: a root object carrying a component, and every
    // serialized reference left unset filled with a child object, a blank asset, an empty array or "".
    public static class Blank
    {
        private const int MaxDepth = 4;
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static T Root<T>() where T : Component
        {
            return (T)Root(typeof(T));
        }

        // A root object carrying type (and the other components named), with type's references filled.
        public static Component Root(Type type, params Type[] others)
        {
            GameObject go = new GameObject(type.Name);
            Component c = Engine.AddComponent(go, type, true);
            foreach (Type other in others)
            {
                Engine.AddComponent(go, other, true);
            }
            Fill(c, 0);
            return c;
        }

        // A child object of parent carrying T, filled like the parent's own references.
        public static T Child<T>(Component parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            Component c = typeof(T) == typeof(Transform) ? go.transform : Engine.AddComponent(go, typeof(T), true);
            Fill(c, 1);
            return (T)c;
        }

        // count children of parent carrying T, for a serialized array whose length a job relies on.
        public static T[] Children<T>(Component parent, string name, int count) where T : Component
        {
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = Child<T>(parent, name + " " + i);
            }
            return items;
        }

        // Builds a prefab: the objects created by build belong to no scene and get no messages until instantiated.
        public static GameObject Prefab(Func<GameObject> build)
        {
            SceneManager.PushCreating(null);
            Engine.Suspend();
            try
            {
                return build();
            }
            finally
            {
                SceneManager.PopCreating();
                Engine.Resume(new GameObject[0]);
            }
        }

        public static Type FindType(string name)
        {
            Type found;
            if (!types.TryGetValue(name, out found))
            {
                found = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
                types[name] = found;
            }
            return found;
        }

        public static void Fill(Component c, int depth)
        {
            foreach (FieldInfo f in Engine.Fields(c.GetType(), false))
            {
                object value = f.GetValue(c);
                object filled = FillValue(c, f.Name, f.FieldType, value, depth);
                if (!ReferenceEquals(filled, value))
                {
                    f.SetValue(c, filled);
                }
            }
        }

        private static object FillValue(Component owner, string name, Type type, object value, int depth)
        {
            if (type == typeof(string))
            {
                return value ?? "";
            }
            if (type.IsArray)
            {
                return value ?? Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return value ?? Activator.CreateInstance(type);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return value ?? Activator.CreateInstance(type, true);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (!Object.IsNull(value as Object))
                {
                    return value;
                }
                if (type == typeof(GameObject))
                {
                    return depth < MaxDepth ? NewChild(owner, name).gameObject : null;
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    if (type.IsAbstract || depth >= MaxDepth)
                    {
                        return null;
                    }
                    GameObject child = NewChild(owner, name);
                    if (type == typeof(Transform))
                    {
                        return child.transform;
                    }
                    Component added = Engine.AddComponent(child, type, true);
                    Fill(added, depth + 1);
                    return added;
                }
                if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    return null;
                }
                Object asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && depth < MaxDepth)
            {
                object instance = value ?? Activator.CreateInstance(type, true);
                foreach (FieldInfo f in instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (Engine.IsSerialized(f))
                    {
                        object v = f.GetValue(instance);
                        object filled = FillValue(owner, f.Name, f.FieldType, v, depth + 1);
                        if (!ReferenceEquals(v, filled))
                        {
                            f.SetValue(instance, filled);
                        }
                    }
                }
                return instance;
            }
            return value;
        }

        private static GameObject NewChild(Component owner, string name)
        {
            GameObject child = new GameObject(name);
            if (owner.transform is RectTransform)
            {
                Engine.AddComponent(child, typeof(RectTransform), false);
            }
            child.transform.SetParent(owner.transform, false);
            return child;
        }
    }
}
