// The start: plays Unity's part. It resets the process state, registers the scene table, creates the persistent
// objects, loads "Main", runs frames and carries out the player's typed commands. Tests drive the same API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Start
    {
        private static Dictionary<FieldInfo, object> initial;

        // The start's options, as the command line gives them; Boot hands each to its stand-in after the fresh state.
        public sealed class Options
        {
            public string Remote;
            public string SubscriptionServer;
            public string Cloud;
            public string Consent = "does-not-apply";
        }

        public static Options Settings = new Options();

        // The subscription server's stand-in, started at the first boot that needs it and kept for the process.
        private static SubscriptionServer.Server subscriptionServer;

        // A new process: every static of the game and the stand-ins back to its first value, no objects, no scenes.
        public static void Fresh(string dataPath)
        {
            Engine.Reset();
            if (initial == null)
            {
                initial = new Dictionary<FieldInfo, object>();
                foreach (FieldInfo f in StaticFields())
                {
                    initial[f] = Copy(f.GetValue(null));
                }
            }
            foreach (KeyValuePair<FieldInfo, object> pair in initial)
            {
                if (!pair.Key.IsInitOnly)
                {
                    pair.Key.SetValue(null, Copy(pair.Value));
                }
                else if (pair.Key.GetValue(null) is IList list && !list.IsFixedSize && pair.Value is IList items)
                {
                    list.Clear();
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                }
                else if (pair.Key.GetValue(null) is IDictionary map && pair.Value is IDictionary entries)
                {
                    map.Clear();
                    foreach (DictionaryEntry entry in entries)
                    {
                        map.Add(entry.Key, entry.Value);
                    }
                }
            }
            Engine.Reset();
            Application.persistentDataPath = dataPath;
            System.IO.Directory.CreateDirectory(dataPath);
        }

        private static IEnumerable<FieldInfo> StaticFields()
        {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in new[] { typeof(Engine).Assembly, typeof(Five.Wait).Assembly })
            {
                foreach (Type type in assembly.GetTypes())
                {
                    types.Add(type);
                    for (Type t = type.BaseType; t != null; t = t.BaseType)
                    {
                        if (t.IsGenericType && t.Assembly == typeof(Five.Wait).Assembly && !types.Contains(t))
                        {
                            types.Add(t);
                        }
                    }
                }
            }
            foreach (Type type in types)
            {
                if (type.IsGenericTypeDefinition || type == typeof(Engine))
                {
                    continue;
                }
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral)
                    {
                        yield return f;
                    }
                }
            }
        }

        private static object Copy(object value)
        {
            if (value is Array array)
            {
                return array.Clone();
            }
            if ((value is IList || value is IDictionary) && value.GetType().IsGenericType)
            {
                return Activator.CreateInstance(value.GetType(), value);
            }
            return value;
        }

        // Boots the game as the device would: a fresh process on the data folder, the scene table, then "Main".
        public static void Boot(string dataPath, bool echo = false)
        {
            Fresh(dataPath);
            CloudStore.Folder = Settings.Cloud ?? System.IO.Path.Combine(dataPath, "cloud");
            Debug.Echo = echo;
            WWW.urls[Water.AppController.IAPSubscriptionServerURL] = Settings.SubscriptionServer ?? (subscriptionServer ??= new SubscriptionServer.Server()).Url;
            Table.Register();
            SwrveComponent.ResourcesFile = Settings.Remote;
            MaxSdkAndroid.Consent = (MaxSdkBase.ConsentDialogState)Enum.Parse(typeof(MaxSdkBase.ConsentDialogState), Settings.Consent.Replace("-", ""), true);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Main", UnityEngine.SceneManagement.LoadSceneMode.Single);
            Engine.Run(1f);
        }

        // ----- the player's commands -----

        public static string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            switch (words[0])
            {
                case "tap":
                    Tap(words[1], words.Skip(2).ToArray());
                    Engine.Run(0.5f);
                    return "";
                case "drag":
                    Drag(words.Skip(1).Select(ParsePoint).ToArray());
                    return "";
                case "key":
                    Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    return "";
                case "popup":
                    if (!MNPopup.Choose(int.Parse(words[1]) - 1))
                    {
                        return "no dialog is open";
                    }
                    Engine.Run(0.5f);
                    return "";
                case "pause":
                case "resume":
                    Engine.Pause(words[0] == "pause");
                    Engine.Run(0.5f);
                    return "";
                case "wait":
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                case "show":
                    return Show();
                default:
                    return "commands: tap Type[N].Method [args], drag x,y x,y ..., key escape, popup N, pause, resume, wait SECONDS, show, quit";
            }
        }

        // Calls a button handler on the active object of that type, as the inspector's wiring would: Type[N] names the
        // N-th active one (from 1, in the order the scenes hold them), Type alone the first.
        public static object Tap(string typeAndMethod, params string[] args)
        {
            int dot = typeAndMethod.LastIndexOf('.');
            string typeName = typeAndMethod.Substring(0, dot);
            int index = 1;
            int bracket = typeName.IndexOf('[');
            if (bracket >= 0)
            {
                index = int.Parse(typeName.Substring(bracket + 1, typeName.Length - bracket - 2));
                typeName = typeName.Substring(0, bracket);
            }
            Type type = Blank.FindType(typeName);
            string methodName = typeAndMethod.Substring(dot + 1);
            if (type == null)
            {
                throw new ArgumentException("no such component: " + typeAndMethod);
            }
            UnityEngine.Object target = UnityEngine.Object.FindObjectsOfType<Component>().Where(c => type.IsInstanceOfType(c)).ElementAtOrDefault(index - 1);
            if (target == null)
            {
                throw new InvalidOperationException("no active " + type.Name + (bracket >= 0 ? "[" + index + "]" : ""));
            }
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            object[] values = method.GetParameters()
                .Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            return method.Invoke(target, values);
        }

        // Moves a pressed pointer through world points, a frame per step, then releases it.
        public static void Drag(params Vector2[] points)
        {
            Camera camera = Camera.main;
            Vector2 last = points[0];
            Input.SetMouse(camera.WorldToScreenPoint(last), true);
            Engine.Frame();
            foreach (Vector2 point in points.Skip(1))
            {
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(last, point) / 0.1f));
                for (int i = 1; i <= steps; i++)
                {
                    Input.SetMouse(camera.WorldToScreenPoint(Vector2.Lerp(last, point, i / (float)steps)), true);
                    Engine.Frame();
                }
                last = point;
            }
            Input.SetMouse(camera.WorldToScreenPoint(last), false);
            Engine.Frame();
        }

        public static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            Engine.Frame();
            Input.SetKey(key, false);
            Engine.Frame();
        }

        private static Vector2 ParsePoint(string text)
        {
            string[] xy = text.Split(',');
            return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
        }

        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("scenes: " + string.Join(", ", Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount)
                .Select(i => UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name)));
            foreach (TMPro.TMP_Text label in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
            {
                if (!string.IsNullOrEmpty(label.text))
                {
                    text.AppendLine("  " + label.name + ": " + label.text);
                }
            }
            Water.MainController menu = Water.MainController.Instance;
            if (menu != null)
            {
                text.AppendLine("vip: " + string.Join(", ", new[] { menu.panelVIP, menu.panelVIPLoading, menu.panelVIPRetry }
                    .Where(panel => panel.gameObject.activeInHierarchy).Select(panel => panel.name)));
            }
            Water.AppController app = Water.AppController.Instance;
            text.AppendLine("coins: " + app.Coins + "  hints: " + app.Hints + "  level: " + app.CurrentLevel + "  stars: " + app.CurrentStars);
            return text.ToString();
        }
    }
}
