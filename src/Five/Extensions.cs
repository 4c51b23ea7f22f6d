using System;
using System.Text;
using UnityEngine;

namespace Five
{
    public static class Extensions
    {
        static DateTime epochStart = new DateTime(1970, 1, 1 ,0 ,0 ,0, DateTimeKind.Utc);

        public static Vector2 ToVector2(this Vector3 vector3)
        {
            return new Vector2(vector3.x, vector3.y);
        }

        public static Vector3 ToVector3(this Vector2 vector2)
        {
            return new Vector3(vector2.x, vector2.y);
        }

        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;

            foreach (Transform transform in gameObject.transform)
            {
                SetLayerRecursively(transform.gameObject, layer);
            }
        }

        public static void SetLayerRecursively(this GameObject gameObject, int layer, int excludeLayer)
        {
            if (gameObject.layer != excludeLayer)
            {
                gameObject.layer = layer;
            }

            foreach (Transform transform in gameObject.transform)
            {
                SetLayerRecursively(transform.gameObject, layer, excludeLayer);
            }
        }

        public static string Format(this int i)
        {
            return string.Format("{0:n0}", i);
        }

        public static string Format(this long i)
        {
            return string.Format("{0:n0}", i);
        }

        public static string Format(this float f)
        {
            return string.Format("{0:n0}", f);
        }

        public static string ToTimer(this long seconds)
        {
            long days = seconds / 86400;
            long hours = (seconds % 86400) / 3600;
            long minutes = (seconds % 3600) / 60;
            long left_seconds = seconds % 60;

            StringBuilder builder = new StringBuilder();

            if (days > 0)
            {
                builder.Append(days);
                builder.Append("d ");
            }

            builder.Append(hours);
            builder.Append("h ");
            builder.Append(minutes);
            builder.Append("m");

            if (days <= 0)
            {
                builder.Append(" ");
                builder.Append(left_seconds);
                builder.Append("s");
            }

            return builder.ToString();
        }

        public static bool IsNan(this Vector3 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
        }

        public static bool IsNan(this Quaternion q)
        {
            return float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w);
        }

        public static long UnixSeconds(this DateTime dateTime)
        {
            return Convert.ToInt64((dateTime - epochStart).TotalSeconds);
        }
    }
}
