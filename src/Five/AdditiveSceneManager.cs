using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Five
{
    public sealed class AdditiveSceneManager : Singleton<AdditiveSceneManager>
    {
        private Dictionary<string, Scene?> sceneDict;
        private List<string> scenes;

        protected override void Awake()
        {
            base.Awake();

            sceneDict = new Dictionary<string, Scene?>();
            scenes = new List<string>();

            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private void OnSceneUnloaded(Scene scene)
        {
            sceneDict.Remove(scene.name);
            scenes.Remove(scene.name);
        }

        public void ShowScene(string sceneName, Action<bool, Scene> callback = null)
        {
            StartCoroutine(ShowSceneCoroutine(sceneName, callback));
        }

        private IEnumerator ShowSceneCoroutine(string sceneName, Action<bool, Scene> callback = null)
        {
            sceneDict.Add(sceneName, null);
            scenes.Add(sceneName);

            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);

            yield return null;

            var scene = SceneManager.GetSceneByName(sceneName);

            if (sceneDict.ContainsKey(sceneName))
            {
                sceneDict[sceneName] = scene;

                if (callback != null)
                {
                    callback(true, scene);
                }
            }
            else
            {
                SceneManager.UnloadSceneAsync(sceneName);
                sceneDict.Remove(sceneName);
                scenes.Remove(sceneName);

                if (callback != null)
                {
                    callback(false, scene);
                }
            }
        }

        public bool IsSceneLoaded(string sceneName)
        {
            return sceneDict.ContainsKey(sceneName);
        }

        public void DestroyScene(string sceneName)
        {
            if (!sceneDict.ContainsKey(sceneName))
            {
                return;
            }

            SceneManager.UnloadSceneAsync(sceneName);
            sceneDict.Remove(sceneName);
            scenes.Remove(sceneName);
        }

        public void DestroyAll()
        {
            while (scenes.Count > 0)
            {
                var sceneName = scenes[0];
                scenes.RemoveAt(0);
                sceneDict.Remove(sceneName);

                SceneManager.UnloadSceneAsync(sceneName);
            }
        }

        public bool Back()
        {
            if (scenes.Count > 0)
            {
                var sceneName = scenes[scenes.Count - 1];
                DestroyScene(sceneName);
                return true;
            }
            return false;
        }
    }
}
