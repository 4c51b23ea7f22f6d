// Stands in for Unity's player loop: object lifetime, messages found by reflection, coroutines, Invoke, the frame
// sequence and deep-cloning Instantiate. The host drives it with Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<Component> live = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Tuple<MonoBehaviour, string, float>> invokes = new List<Tuple<MonoBehaviour, string, float>>();
        private static readonly List<Tuple<int, Action>> scheduled = new List<Tuple<int, Action>>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<Tuple<Type, string>, MethodInfo> messageCache = new Dictionary<Tuple<Type, string>, MethodInfo>();
        private static int suspended;

        public static event Action OnUpdate;
        public static event Action OnFixedUpdate;
        public static event Action OnReset;
        public static event Action<Transform> OnTransformChanged;

        // Clears every object, scene, clock and queue: a fresh start for the host and each test.
        public static void Reset()
        {
            foreach (GameObject go in AllGameObjects().ToList())
            {
                if (go.transform.parentTransform == null)
                {
                    DestroyNow(go);
                }
            }
            live.Clear();
            coroutines.Clear();
            invokes.Clear();
            scheduled.Clear();
            destroyQueue.Clear();
            suspended = 0;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Resources.Reset();
            Random.InitState(12345);
            if (OnReset != null)
            {
                OnReset();
            }
        }

        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static void Schedule(int frames, Action action)
        {
            scheduled.Add(Tuple.Create(Time.frameCount + Math.Max(1, frames), action));
        }

        public static void Frame()
        {
            SceneManager.ProcessPending();
            FlushDestroyed();
            Time.Advance(FrameTime);
            RunStarts();
            if (Time.deltaTime > 0f)
            {
                Broadcast("FixedUpdate");
                if (OnFixedUpdate != null)
                {
                    OnFixedUpdate();
                }
                ResumeCoroutines(WaitKind.FixedUpdate);
            }
            Broadcast("Update");
            foreach (Tuple<int, Action> s in scheduled.Where(s => s.Item1 <= Time.frameCount).ToList())
            {
                scheduled.Remove(s);
                Guard(s.Item2);
            }
            ResumeCoroutines(WaitKind.Update);
            foreach (Tuple<MonoBehaviour, string, float> inv in invokes.Where(i => i.Item3 <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (!Object.IsNull(inv.Item1))
                {
                    Send(inv.Item1, inv.Item2);
                }
            }
            if (OnUpdate != null)
            {
                Guard(OnUpdate);
            }
            Broadcast("LateUpdate");
            Broadcast("OnGUI");
            ResumeCoroutines(WaitKind.EndOfFrame);
            FlushDestroyed();
            Input.EndFrame();
        }

        // Destroy takes effect at the end of the frame, and right after scene changes (objects destroyed with their scene).
        private static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> due = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in due)
                {
                    DestroyNow(o);
                }
            }
        }

        // Sends OnApplicationPause(paused) to every live script, as the device does when the app goes to the background.
        public static void Pause(bool paused)
        {
            foreach (Component c in live.ToList())
            {
                if (!c.destroyed && c.go.activeInHierarchy)
                {
                    Send(c, "OnApplicationPause", paused);
                }
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void RunStarts()
        {
            foreach (Component c in live.ToList())
            {
                if (c.enabledState && !c.started && !c.destroyed)
                {
                    c.started = true;
                    object result = Send(c, "Start");
                    if (result is IEnumerator routine && c is MonoBehaviour mb)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (Component c in live.ToList())
            {
                if (c.enabledState && !c.destroyed && c.started)
                {
                    Send(c, message);
                }
            }
        }

        public static object Send(Component c, string message, params object[] args)
        {
            MethodInfo method = FindMessage(c.GetType(), message, args.Length);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        private static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            Tuple<Type, string> key = Tuple.Create(type, message + argCount);
            MethodInfo method;
            if (!messageCache.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount && !m.IsAbstract);
                    if (method != null)
                    {
                        break;
                    }
                }
                messageCache[key] = method;
            }
            return method;
        }

        // ----- creation, activation and destruction -----

        internal static void Place(GameObject go)
        {
            SceneData scene = SceneManager.Creating;
            if (scene == null)
            {
                go.isPrefab = true;
            }
            else
            {
                go.sceneData = scene;
                scene.roots.Add(go);
            }
        }

        internal static Component AddComponent(GameObject go, Type type, bool refresh)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (required != null && go.GetComponent(required) == null)
                    {
                        AddComponent(go, required, false);
                    }
                }
            }
            if (type == typeof(Transform))
            {
                return go.transform;
            }
            if (type == typeof(RectTransform))
            {
                return MakeRect(go);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            if (!go.isPrefab)
            {
                live.Add(c);
                if (refresh && suspended == 0)
                {
                    Refresh(go);
                }
            }
            return c;
        }

        private static RectTransform MakeRect(GameObject go)
        {
            if (go.transformComponent is RectTransform existing)
            {
                return existing;
            }
            Transform old = go.transformComponent;
            RectTransform rect = new RectTransform();
            rect.go = go;
            rect.CopyFrom(old);
            rect.parentTransform = old.parentTransform;
            rect.children.AddRange(old.children);
            foreach (Transform child in rect.children)
            {
                child.parentTransform = rect;
            }
            if (old.parentTransform != null)
            {
                List<Transform> siblings = old.parentTransform.children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            go.components[0] = rect;
            go.transformComponent = rect;
            old.destroyed = true;
            return rect;
        }

        // Brings every script in the hierarchy to the state its activity asks for: Awake, OnEnable or OnDisable.
        internal static void Refresh(GameObject go)
        {
            if (go.isPrefab || suspended > 0 || go.destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToList())
            {
                if (c.destroyed)
                {
                    continue;
                }
                if (active && !c.awoken)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                    if (go.destroyed || !go.activeInHierarchy)
                    {
                        active = go.activeInHierarchy;
                    }
                }
                bool shouldEnable = active && !c.destroyed && (!(c is Behaviour b) || b.enabled);
                if (shouldEnable && !c.enabledState)
                {
                    c.enabledState = true;
                    Send(c, "OnEnable");
                }
                else if (!shouldEnable && c.enabledState)
                {
                    c.enabledState = false;
                    Send(c, "OnDisable");
                }
                if (!active && c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Refresh(child.go);
            }
        }

        internal static void Suspend()
        {
            suspended++;
        }

        internal static void Resume(IEnumerable<GameObject> roots)
        {
            suspended--;
            if (suspended == 0)
            {
                foreach (GameObject go in roots.ToList())
                {
                    Refresh(go);
                }
            }
        }

        internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
        {
            if (t.parentTransform == parent)
            {
                return;
            }
            Vector3 pos = t.position;
            Quaternion rot = t.rotation;
            Vector3 scale = t.lossyScale;
            GameObject go = t.go;
            if (t.parentTransform != null)
            {
                t.parentTransform.children.Remove(t);
            }
            else if (go.sceneData != null)
            {
                go.sceneData.roots.Remove(go);
            }
            t.parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(t);
                SetScene(go, parent.root.go.sceneData, parent.root.go.isPrefab);
            }
            else
            {
                SceneData scene = go.isPrefab ? null : (go.sceneData ?? SceneManager.Creating);
                SetScene(go, scene, go.isPrefab);
                if (scene != null)
                {
                    scene.roots.Add(go);
                }
            }
            if (worldPositionStays)
            {
                t.position = pos;
                t.rotation = rot;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                t.localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
            }
            Refresh(go);
            TransformChanged(t);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        private static void SetScene(GameObject go, SceneData scene, bool prefab)
        {
            go.sceneData = scene;
            foreach (Transform child in go.transform.children)
            {
                SetScene(child.go, scene, prefab);
            }
        }

        internal static void TransformChanged(Transform t)
        {
            if (OnTransformChanged != null && !t.go.isPrefab)
            {
                OnTransformChanged(t);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : (target as Component)?.gameObject;
            if (go == null || go.isPrefab)
            {
                return;
            }
            go = go.transform.root.gameObject;
            go.sceneData?.roots.Remove(go);
            SetScene(go, SceneManager.DontDestroy, false);
            SceneManager.DontDestroy.roots.Add(go);
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (immediate || !(obj is GameObject || obj is Component))
            {
                DestroyNow(obj);
            }
            else if (!destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                CollectTree(go, all);
                foreach (Component c in all.SelectMany(g => g.components).ToList())
                {
                    if (c.enabledState)
                    {
                        c.enabledState = false;
                        Send(c, "OnDisable");
                    }
                }
                foreach (Component c in all.SelectMany(g => g.components).ToList())
                {
                    if (c.awoken)
                    {
                        Send(c, "OnDestroy");
                    }
                }
                if (go.transform.parentTransform != null)
                {
                    go.transform.parentTransform.children.Remove(go.transform);
                    go.transform.parentTransform = null;
                }
                go.sceneData?.roots.Remove(go);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components)
                    {
                        Forget(c);
                    }
                    g.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    DestroyNow(c.go);
                    return;
                }
                if (c.enabledState)
                {
                    c.enabledState = false;
                    Send(c, "OnDisable");
                }
                if (c.awoken)
                {
                    Send(c, "OnDestroy");
                }
                c.go.components.Remove(c);
                Forget(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            live.Remove(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                invokes.RemoveAll(i => i.Item1 == (object)mb);
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children)
            {
                CollectTree(child.go, all);
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (SceneData scene in SceneManager.All())
            {
                foreach (GameObject root in scene.roots.ToList())
                {
                    CollectTree(root, all);
                }
            }
            return all;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ----- coroutines and Invoke -----

        private enum WaitKind { Update, FixedUpdate, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToList())
            {
                StopCoroutine(co);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(Tuple.Create(owner, method, Time.time + delay));
        }

        private static void ResumeCoroutines(WaitKind phase)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || !Ready(co, phase))
                {
                    continue;
                }
                Step(co);
            }
        }

        private static bool Ready(Coroutine co, WaitKind phase)
        {
            object wait = co.waiting;
            if (wait is WaitForFixedUpdate)
            {
                return phase == WaitKind.FixedUpdate;
            }
            if (wait is WaitForEndOfFrame)
            {
                return phase == WaitKind.EndOfFrame;
            }
            if (phase != WaitKind.Update || co.startFrame == Time.frameCount)
            {
                return false;
            }
            if (wait is WaitForSeconds seconds)
            {
                return Time.time >= co.waitStart + seconds.seconds - 0.0001f;
            }
            if (wait is CustomYieldInstruction custom)
            {
                return !custom.keepWaiting;
            }
            if (wait is Coroutine other)
            {
                return other.done;
            }
            if (wait is AsyncOperation op)
            {
                return op.isDone;
            }
            return true;
        }

        private static void Step(Coroutine co)
        {
            co.startFrame = Time.frameCount;
            while (true)
            {
                if (Object.IsNull(co.owner))
                {
                    StopCoroutine(co);
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(co);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        StopCoroutine(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waiting = current;
                co.waitStart = Time.time;
                return;
            }
        }

        // ----- Instantiate: a deep copy of the object tree, references inside the tree pointing at the copies -----

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), original.GetType(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            SceneData target = parent != null ? parent.root.go.sceneData : SceneManager.Creating;
            Suspend();
            GameObject clone;
            try
            {
                SceneManager.PushCreating(target);
                clone = CloneTree(source, map);
                SceneManager.PopCreating();
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map, c.GetType(), IsStubType(c.GetType()));
                    }
                }
                clone.name = source.name + "(Clone)";
                if (parent != null)
                {
                    SetParent(clone.transform, parent, worldPositionStays);
                }
            }
            finally
            {
                suspended--;
            }
            Refresh(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.active = source.active;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            foreach (Component c in source.components.ToList())
            {
                if (c.destroyed)
                {
                    continue;
                }
                if (c is Transform t)
                {
                    Transform ct = t is RectTransform ? MakeRect(clone) : clone.transform;
                    ct.CopyFrom(t);
                    map[t] = ct;
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.components.Add(copy);
                if (!clone.isPrefab)
                {
                    live.Add(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children.ToList())
            {
                GameObject childClone = CloneTree(child.go, map);
                childClone.sceneData?.roots.Remove(childClone);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
                SetScene(childClone, clone.sceneData, clone.isPrefab);
            }
            return clone;
        }

        internal static bool IsStubType(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        internal static IEnumerable<FieldInfo> Fields(Type type, bool allFields)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool stub = IsStubType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly)
                    {
                        continue;
                    }
                    if ((allFields && stub) || IsSerialized(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                && IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
            {
                return IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(Object).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type)
                || (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type));
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type type, bool allFields)
        {
            foreach (FieldInfo f in Fields(type, allFields))
            {
                f.SetValue(target, CloneValue(f.GetValue(source), map));
            }
            if (source is Behaviour b)
            {
                ((Behaviour)target).enabled = b.enabled;
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is UnityEventBase evt)
            {
                return evt.CloneWith(obj => map.TryGetValue(obj, out Object m) ? m : obj);
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, map));
                }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate))
            {
                if (type.IsValueType && type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum))
                {
                    return value;
                }
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.IsNotSerialized && !f.IsInitOnly)
                    {
                        f.SetValue(copy, CloneValue(f.GetValue(value), map));
                    }
                }
                return copy;
            }
            return value;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal float waitStart;
        internal int startFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }
}
