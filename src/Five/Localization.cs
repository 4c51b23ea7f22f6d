/*
 * Key -> text for the current language. The table is the TextAsset Resources/Localization: a
 * tab-separated file whose header is "key<TAB>EN<TAB>ZH…" with one line per key. It is loaded on first
 * use, so the static API works before any Awake. Keys are matched case-insensitively; a missing key
 * gives the key itself. "{name}" in a text is replaced by the argument of that name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Five
{
    public class Localization : MonoBehaviour
    {
        private static List<string> languages;
        private static Dictionary<string, string[]> texts;
        private static int current;

        public static bool IsReady
        {
            get { return Load(); }
        }

        public static string GetText(string key)
        {
            return GetText(key, null);
        }

        public static string GetText(string key, Dictionary<string, string> args)
        {
            string text = Lookup(key);
            if (args != null)
            {
                foreach (KeyValuePair<string, string> arg in args)
                {
                    text = text.Replace("{" + arg.Key + "}", arg.Value ?? "");
                }
            }
            return text;
        }

        public static void ChangeLanguage(string language)
        {
            if (!Load())
            {
                return;
            }
            int index = languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                Debug.LogWarning("Localization: unknown language " + language);
                return;
            }
            current = index;
        }

        public static void NextLanguage()
        {
            if (Load())
            {
                current = (current + 1) % languages.Count;
            }
        }

        public static string GetCurrentLanguageName()
        {
            return Load() ? languages[current] : "EN";
        }

        private static string Lookup(string key)
        {
            string[] row;
            if (key == null || !Load() || !texts.TryGetValue(key, out row))
            {
                return key ?? "";
            }
            if (current < row.Length && row[current].Length > 0)
            {
                return row[current];
            }
            return row.Length > 0 && row[0].Length > 0 ? row[0] : key;
        }

        private static bool Load()
        {
            if (texts != null)
            {
                return true;
            }
            TextAsset asset = Resources.Load<TextAsset>("Localization");
            if (asset == null)
            {
                return false;
            }
            string[] lines = asset.text.Split('\n');
            List<string> header = null;
            Dictionary<string, string[]> table = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in lines)
            {
                string line = raw.TrimEnd('\r');
                if (line.Length == 0)
                {
                    continue;
                }
                string[] cells = line.Split('\t');
                if (header == null)
                {
                    header = new List<string>(cells);
                    header.RemoveAt(0);
                    continue;
                }
                string[] row = new string[header.Count];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = i + 1 < cells.Length ? cells[i + 1] : "";
                }
                table[cells[0]] = row;
            }
            if (header == null || header.Count == 0)
            {
                return false;
            }
            languages = header;
            texts = table;
            current = 0;
            return true;
        }
    }
}
