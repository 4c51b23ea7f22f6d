// Stands in for UnityEngine.SceneManagement: scenes are built from a table the host registers (SceneTable); a load or an
// unload takes effect at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal string name;
        internal bool loaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    // The host's table of scenes and prefabs: what Unity would read from the project's scene and prefab files.
    public static class SceneTable
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();

        public static void Clear()
        {
            scenes.Clear();
            prefabs.Clear();
        }

        // build creates the scene's root objects (Blank.Root) and sets what the scene file would hold.
        public static void Scene(string name, Action build)
        {
            scenes[name] = build;
        }

        // build returns the prefab's root object (made with Blank.Root while no scene is being built).
        public static void Prefab(string resourcePath, Func<GameObject> build)
        {
            prefabs[resourcePath] = build;
        }

        internal static Action FindScene(string name)
        {
            Action build;
            return scenes.TryGetValue(name, out build) ? build : null;
        }

        internal static Func<GameObject> FindPrefab(string path)
        {
            Func<GameObject> build;
            return prefabs.TryGetValue(path, out build) ? build : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name
        {
            get { return data == null ? null : data.name; }
        }

        public bool isLoaded
        {
            get { return data != null && data.loaded; }
        }

        public int rootCount
        {
            get { return data == null ? 0 : data.roots.Count; }
        }

        public bool IsValid()
        {
            return data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            return data == null ? new GameObject[0] : data.roots.ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<Action> pending = new List<Action>();
        private static readonly Stack<SceneData> creating = new Stack<SceneData>();
        internal static SceneData DontDestroy = new SceneData { name = "DontDestroyOnLoad", loaded = true };

        public static UnityAction<Scene> sceneUnloaded;
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData Active
        {
            get { return loaded.FirstOrDefault(); }
        }

        // Where a new GameObject goes: the scene being built, else the active scene; null while a prefab is built.
        internal static SceneData Creating
        {
            get { return creating.Count > 0 ? creating.Peek() : Active; }
        }

        internal static void PushCreating(SceneData scene)
        {
            creating.Push(scene);
        }

        internal static void PopCreating()
        {
            creating.Pop();
        }

        internal static IEnumerable<SceneData> All()
        {
            return loaded.Concat(new[] { DontDestroy }).ToList();
        }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            creating.Clear();
            DontDestroy = new SceneData { name = "DontDestroyOnLoad", loaded = true };
            sceneUnloaded = null;
            sceneLoaded = null;
            loaded.Add(new SceneData { name = "Boot", loaded = true });
        }

        public static int sceneCount
        {
            get { return loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Active);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(loaded.FirstOrDefault(s => s.name == name));
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(loaded[index]);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Action build = SceneTable.FindScene(sceneName);
            if (build == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pending.Add(() => Load(sceneName, build, mode));
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = loaded.FirstOrDefault(s => s.name == sceneName && s.loaded);
            if (scene == null)
            {
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            pending.Add(() =>
            {
                Unload(scene);
                op.isDone = true;
            });
            return op;
        }

        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                Action next = pending[0];
                pending.RemoveAt(0);
                Engine.Guard(next);
            }
        }

        private static void Load(string name, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in loaded.ToList())
                {
                    Unload(old);
                }
            }
            SceneData scene = new SceneData { name = name };
            loaded.Add(scene);
            Engine.Suspend();
            creating.Push(scene);
            try
            {
                build();
            }
            finally
            {
                creating.Pop();
                scene.loaded = true;
                Engine.Resume(scene.roots);
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(new Scene(scene), mode);
            }
        }

        private static void Unload(SceneData scene)
        {
            if (!loaded.Contains(scene))
            {
                return;
            }
            foreach (GameObject root in scene.roots.ToList())
            {
                Engine.DestroyNow(root);
            }
            scene.loaded = false;
            loaded.Remove(scene);
            if (sceneUnloaded != null)
            {
                sceneUnloaded(new Scene(scene));
            }
        }
    }
}
