/*
 * Remote-config registry. Each (collection, id) gets a default with Add; Load asks a provider for the
 * remote value of every registered var and keeps the answer as a string. Get converts whichever value
 * is current to the asked type with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Five
{
    public static class RemoteVars
    {
        private class Var
        {
            public string collection;
            public string id;
            public object defaultValue;
            public string remoteValue;
        }

        private static readonly Dictionary<string, Var> vars = new Dictionary<string, Var>();

        public static void Add<T>(string collection, string id, T defaultValue)
        {
            Var v;
            if (!vars.TryGetValue(Key(collection, id), out v))
            {
                v = new Var { collection = collection, id = id };
                vars.Add(Key(collection, id), v);
            }
            v.defaultValue = defaultValue;
        }

        public static T Get<T>(string collection, string id)
        {
            Var v;
            if (!vars.TryGetValue(Key(collection, id), out v))
            {
                return default(T);
            }
            return ConvertTo<T>(v.remoteValue ?? v.defaultValue);
        }

        public static void Load(Func<string, string, string, string> provider)
        {
            foreach (Var v in new List<Var>(vars.Values))
            {
                v.remoteValue = provider(v.collection, v.id, ToText(v.defaultValue));
            }
        }

        private static string Key(string collection, string id)
        {
            return collection + "\n" + id;
        }

        private static string ToText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        private static T ConvertTo<T>(object value)
        {
            if (value is T)
            {
                return (T)value;
            }
            if (value == null)
            {
                return default(T);
            }
            Type type = typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)ToText(value);
            }
            string text = value as string;
            if (text != null)
            {
                text = text.Trim();
                bool boolean;
                long whole;
                double real;
                if (bool.TryParse(text, out boolean))
                {
                    value = boolean;
                }
                else if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                {
                    value = whole;
                }
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                {
                    value = real;
                }
                else
                {
                    return default(T);
                }
            }
            try
            {
                if ((type == typeof(int) || type == typeof(long)) && (value is float || value is double))
                {
                    value = Math.Truncate(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
