// The rules the later jobs rest on: the save store, remote settings and singleton lifetimes.
using System;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Five
{
    public class RulesTests : Boot
    {
        [Fact]
        public void SecurePrefsSurvivesSerializeAndRejectsBadData()
        {
            SecurePrefs.Init("key", "blob");
            SecurePrefs.SetLong("ticks", 638000000000000000L);
            SecurePrefs.AddLong("coins", 5);
            Assert.Equal(8, SecurePrefs.AddLong("coins", 3));
            SecurePrefs.SetBool("tutorial", true);
            SecurePrefs.SetString("name", "x");
            SecurePrefs.AddFloat("playtime", 1.5f);
            byte[] saved = SecurePrefs.Serialize();

            SecurePrefs.DeleteKey("coins");
            Assert.False(SecurePrefs.HasKey("coins"));
            Assert.Equal("", SecurePrefs.GetString("missing"));
            SecurePrefs.Deserialize(saved);
            Assert.Equal(8, SecurePrefs.GetLong("coins"));
            Assert.Equal(638000000000000000L, SecurePrefs.GetLong("ticks"));
            Assert.True(SecurePrefs.GetBool("tutorial"));
            Assert.Equal(3f, SecurePrefs.AddFloat("playtime", 1.5f));

            saved[saved.Length / 2] ^= 0x5A;
            Assert.ThrowsAny<Exception>(() => SecurePrefs.Deserialize(saved));
            Assert.Equal(8, SecurePrefs.GetLong("coins"));
        }

        [Fact]
        public void RemoteVarsConvertDefaultsAndLoadedValues()
        {
            RemoteVars.Add("ads", "delay", 60);
            RemoteVars.Add("game", "ratio", 1.5f);
            RemoteVars.Add("game", "postfix", "_a");
            Assert.Equal(60L, RemoteVars.Get<long>("ads", "delay"));
            Assert.Equal("1.5", RemoteVars.Get<string>("game", "ratio"));
            Assert.Equal(0, RemoteVars.Get<int>("ads", "unknown"));

            RemoteVars.Load((collection, id, fallback) => id == "delay" ? "30" : id == "ratio" ? "2.25" : fallback);
            Assert.Equal(30, RemoteVars.Get<int>("ads", "delay"));
            Assert.Equal(2.25f, RemoteVars.Get<float>("game", "ratio"));
            Assert.Equal("_a", RemoteVars.Get<string>("game", "postfix"));
            RemoteVars.Add("ads", "delay", 90);
            Assert.Equal(30, RemoteVars.Get<int>("ads", "delay"));
        }

        private sealed class Persistent : Singleton<Persistent>
        {
        }

        private sealed class PerScene : SceneSingleton<PerScene>
        {
        }

        [Fact]
        public void SingletonsKeepTheFirstAcrossLoadsAndSceneSingletonsTheNewest()
        {
            SceneTable.Scene("Level", () =>
            {
                Blank.Root<Persistent>();
                Blank.Root<PerScene>();
            });
            SceneManager.LoadScene("Level", LoadSceneMode.Single);
            Engine.Frame();
            Persistent first = Persistent.Instance;
            PerScene firstScene = PerScene.Instance;
            Assert.NotNull(firstScene);

            SceneManager.UnloadSceneAsync("Level");
            SceneManager.LoadScene("Level", LoadSceneMode.Additive);
            Engine.Frame();
            Engine.Frame();
            Assert.Same(first, Persistent.Instance);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Persistent>());
            Assert.NotSame(firstScene, PerScene.Instance);
            Assert.True(firstScene == null);

            SceneManager.UnloadSceneAsync("Level");
            Engine.Frame();
            Assert.True(PerScene.Instance == null);
            Assert.Same(first, Persistent.Instance);
        }
    }
}
