/*
 * Keyed object pool. Spawn hands out an active instance of the prefab registered under a key, reusing
 * an unspawned one (with its scripts enabled again, as a fresh instance has them) when it can; UnSpawn
 * deactivates an object at once and parks it under the spawner, so pooled objects belong to the
 * spawner's scene and go with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Five
{
    public class Spawner : SceneSingleton<Spawner>
    {
        [Serializable]
        public class Pool
        {
            public string key;
            public GameObject prefab;
        }

        public List<Pool> pools = new List<Pool>();

        private readonly Dictionary<string, List<GameObject>> free = new Dictionary<string, List<GameObject>>();
        private readonly Dictionary<GameObject, string> keys = new Dictionary<GameObject, string>();

        public GameObject Spawn(string key)
        {
            List<GameObject> list;
            if (free.TryGetValue(key, out list))
            {
                while (list.Count > 0)
                {
                    GameObject pooled = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    if (pooled != null)
                    {
                        foreach (Behaviour behaviour in pooled.GetComponents<Behaviour>())
                        {
                            behaviour.enabled = true;
                        }
                        pooled.SetActive(true);
                        return pooled;
                    }
                    keys.Remove(pooled);
                }
            }

            Pool pool = pools.Find(p => p != null && p.key == key);
            if (pool == null || pool.prefab == null)
            {
                Debug.LogError("Spawner: no pool for key " + key);
                return null;
            }
            GameObject go = Instantiate(pool.prefab, transform);
            keys[go] = key;
            go.SetActive(true);
            return go;
        }

        public void UnSpawn(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            go.SetActive(false);
            go.transform.SetParent(transform, false);

            string key;
            if (keys.TryGetValue(go, out key))
            {
                List<GameObject> list;
                if (!free.TryGetValue(key, out list))
                {
                    list = new List<GameObject>();
                    free.Add(key, list);
                }
                if (!list.Contains(go))
                {
                    list.Add(go);
                }
            }
        }
    }
}
