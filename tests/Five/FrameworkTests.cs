// The Five framework's own pieces, joined as a scene would join them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Five;
using Five.Examples;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Five
{
    public class FrameworkTests : Boot
    {
        private static void Load(string scene)
        {
            SceneManager.LoadScene(scene, LoadSceneMode.Single);
            Engine.Frame();
        }

        [Fact]
        public void AudioManagerCrossFadesQueuedMusicPlaysSoundsAndMutes()
        {
            SceneTable.Scene("Audio", () => Blank.Root<AudioManager>());
            Load("Audio");
            AudioManager audio = AudioManager.Instance;
            AudioSource music = (AudioSource)typeof(AudioManager).GetField("audioSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
            AudioSource sfx = (AudioSource)typeof(AudioManager).GetField("sfxAudioSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
            AudioClip first = new AudioClip(), second = new AudioClip();

            audio.PlayMusic(first);
            audio.PlayMusic(second);
            Engine.Run(0.1f);
            Assert.Same(first, music.clip);
            Assert.True(music.isPlaying);
            Assert.True(music.volume < 1f);
            Engine.Run(1f);
            Assert.Same(second, music.clip);
            Assert.Equal(1f, music.volume);

            audio.Play(new AudioClip());
            Assert.True(sfx.isPlaying);
            audio.MuteMusic();
            audio.MuteSFX();
            Assert.True(audio.IsMusicMuted() && audio.IsSFXMuted());
            audio.UnmuteMusic();
            Assert.False(audio.IsMusicMuted());
        }

        [Fact]
        public void ActionQueueRunsStepsInOrder()
        {
            List<string> log = new List<string>();
            ActionQueue queue = new ActionQueue();
            int updates = 0;
            queue.Enqueue(new ActionQueue.Action { start = () => log.Add("a"), update = () => updates++, completed = () => updates >= 2 });
            queue.Enqueue(new ActionQueue.Action { start = () => log.Add("b"), completed = () => true });
            queue.Insert(0, new ActionQueue.Action { start = () => log.Add("first"), completed = () => true });
            for (int i = 0; i < 10; i++)
            {
                queue.Update();
            }
            Assert.Equal(new[] { "first", "a", "b" }, log);
            Assert.Equal(2, updates);
            Assert.True(queue.IsEmpty);
        }

        private sealed class Pattern : Blueprint<int>.IPattern
        {
            public int GetSizeX() { return 2; }
            public int GetSizeY() { return 1; }
            public int GetData(int x, int y) { return 10 + x; }
        }

        [Fact]
        public void BlueprintRetainsEachSlotOnceAndAppliesPatterns()
        {
            Blueprint<int> blueprint = new Blueprint<int>(3, 2);
            HashSet<Blueprint<int>.Slot> taken = new HashSet<Blueprint<int>.Slot>();
            for (int i = 0; i < 6; i++)
            {
                Assert.True(taken.Add(blueprint.RetainRandomSlot()));
            }
            blueprint.ReleaseAllSlots();
            Assert.NotNull(blueprint.RetainRandomSlot());
            blueprint.ApplyPattern(new Pattern());
            Assert.Equal(11, blueprint.Get(1, 0).data);
            blueprint.Clear();
            Assert.Equal(0, blueprint.Get(1, 0).data);
        }

        [Fact]
        public void AdditiveScenesAreShownStackedAndClosedWithBack()
        {
            SceneTable.Scene("Menu", () => Blank.Root<AdditiveSceneManager>());
            SceneTable.Scene("Shop", () => new GameObject("shop"));
            SceneTable.Scene("Gift", () => new GameObject("gift"));
            Load("Menu");
            AdditiveSceneManager scenes = AdditiveSceneManager.Instance;
            bool shown = false;
            scenes.ShowScene("Shop", (ok, scene) => shown = ok && scene.isLoaded);
            scenes.ShowScene("Gift");
            Engine.Run(0.1f);
            Assert.True(shown);
            Assert.True(scenes.IsSceneLoaded("Gift"));
            Assert.Equal(3, SceneManager.sceneCount);

            Assert.True(scenes.Back());
            Engine.Run(0.1f);
            Assert.False(SceneManager.GetSceneByName("Gift").isLoaded);
            Assert.True(SceneManager.GetSceneByName("Shop").isLoaded);
            scenes.DestroyAll();
            Engine.Run(0.1f);
            Assert.Equal(1, SceneManager.sceneCount);
            Assert.False(scenes.Back());
        }

        private static VertexHelper Mesh(Graphic graphic)
        {
            VertexHelper mesh = new VertexHelper();
            graphic.GetType().GetMethod("OnPopulateMesh", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(graphic, new object[] { mesh });
            return mesh;
        }

        [Fact]
        public void SpinningLightAndTouchableBuildTheirMeshesAndUIOrderSetsTheSiblingIndex()
        {
            GameObject canvas = new GameObject("canvas", typeof(RectTransform));
            SpinningLight light = new GameObject("light").AddComponent<SpinningLight>();
            light.segmentCount = 5;
            Assert.Equal(1 + 2 * 5, Mesh(light).currentVertCount);
            Assert.Equal(0, Mesh(new GameObject("touch").AddComponent<Touchable>()).currentVertCount);

            new GameObject("a").transform.SetParent(canvas.transform);
            new GameObject("b").transform.SetParent(canvas.transform);
            GameObject ordered = new GameObject("ordered");
            ordered.SetActive(false);
            ordered.AddComponent<UIOrder>().index = 0;
            ordered.transform.SetParent(canvas.transform);
            ordered.SetActive(true);
            Assert.Equal(0, ordered.transform.GetSiblingIndex());
        }

        private sealed class Waiter : MonoBehaviour
        {
            public readonly List<float> times = new List<float>();

            public IEnumerator Run()
            {
                yield return Wait.For(1f);
                times.Add(Time.time);
                yield return Wait.ForRealTime(0.5f);
                times.Add(Time.time);
                yield return Wait.ForFixedUpdate;
                yield return Wait.ForEndOfFrame;
                times.Add(Time.time);
            }
        }

        [Fact]
        public void WaitAndExtensionsGiveTheirValues()
        {
            Waiter waiter = new GameObject("waiter").AddComponent<Waiter>();
            waiter.StartCoroutine(waiter.Run());
            Time.timeScale = 0.5f;
            Engine.Run(4f);
            Assert.Equal(3, waiter.times.Count);
            Assert.InRange(waiter.times[0], 0.99f, 1.02f);
            Assert.InRange(waiter.times[1] - waiter.times[0], 0.24f, 0.27f);

            Assert.Equal(new Vector2(1, 2), new Vector3(1, 2, 3).ToVector2());
            Assert.Equal("1h 1m 1s", 3661L.ToTimer());
            Assert.Equal(86400L, new System.DateTime(1970, 1, 2, 0, 0, 0, System.DateTimeKind.Utc).UnixSeconds());
            GameObject parent = new GameObject("p");
            new GameObject("c").transform.SetParent(parent.transform);
            parent.SetLayerRecursively(4);
            Assert.Equal(4, parent.transform.GetChild(0).gameObject.layer);
        }

        [Fact]
        public void TheTweenSamplesMoveTheirTransforms()
        {
            Basics basics = new GameObject("basics").AddComponent<Basics>();
            basics.cubeA = new GameObject("a").transform;
            basics.cubeB = new GameObject("b").transform;
            Sequences sequences = new GameObject("sequences").AddComponent<Sequences>();
            sequences.target = new GameObject("target").transform;
            Engine.Run(1.05f);
            Assert.True(Vector3.Distance(new Vector3(-2, 2, 0), basics.cubeA.position) < 0.1f);
            Assert.True(Vector3.Distance(new Vector3(-2, 2, 0), basics.cubeB.position) < 0.1f);
            Assert.InRange(sequences.target.position.y, 1.9f, 2.01f);
            Engine.Run(0.95f);
            Assert.True(basics.cubeA.position.magnitude < 0.1f);
            Assert.InRange(sequences.target.localScale.y, 0.19f, 0.25f);
            Assert.True(DOTween.IsTweening(sequences.target));
        }

        [Fact]
        public void ExampleButtonCyclesTheLanguage()
        {
            new GameObject("example").AddComponent<Example>();
            string before = Localization.GetCurrentLanguageName();
            Input.SetMouse(new Vector3(50f, Screen.height - 50f), true);
            Engine.Frame();
            Input.SetMouse(new Vector3(50f, Screen.height - 50f), false);
            Engine.Frame();
            Assert.NotEqual(before, Localization.GetCurrentLanguageName());
        }
    }
}
