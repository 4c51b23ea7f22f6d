/*
 * Item whose only saved data is a custom string. Null or empty input to Deserialize leaves the
 * current data unchanged, and GetCustomData exposes the string.
 */
using Five;
using UnityEngine;

namespace Water.Items
{
    public class Ball2 : Item, ICustomData
    {
        [System.Serializable]
        public struct Data
        {
            public string customData;
        }

        public Data data;

        public override void Deserialize(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                this.data = JsonUtility.FromJson<Data>(data);
            }
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }

        public string GetCustomData()
        {
            return data.customData;
        }
    }
}
