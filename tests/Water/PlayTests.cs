// Playing a main level: the player's ramp leads the water into the glass, the result saves stars and moves on,
// a missed level restarts, and the hint, skip, preview, complete-stars, tutorial, thumbnail and interstitial jobs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Albeza;
using Five;
using Host;
using UnityEngine;
using Water;
using Water.Flows.Views;
using Water.Items;
using Xunit;

namespace Tests.Water
{
    public class PlayTests : Boot
    {
        private readonly List<string> events = new List<string>();

        private static MainFlowView View => (MainFlowView)GameController.Instance.View;
        private static Glass LevelGlass => LevelController.Instance.GetComponentInChildren<Glass>();
        private static Vector2[] HintPath => LevelController.Instance.Metadata.data.hints[0].points;

        private void Play(long level, params string[] remote)
        {
            Launch();
            Open(level, remote);
        }

        // Opens the given level from the menu's play button, once the menu's pipe has poured out, and records the
        // analytics events from then on.
        private void Open(long level, params string[] remote)
        {
            Engine.Run(2f);
            if (!Tracker.onEventLogged.GetInvocationList().Any(d => d.Target == this))
            {
                Tracker.onEventLogged += (name, payload) => events.Add(name);
            }
            for (int i = 0; i < remote.Length; i += 3)
            {
                Remote(remote[i], remote[i + 1], remote[i + 2]);
            }
            AppController.Instance.ChooseLevel("main", level);
            Start.Tap("MainController.LoadGame");
            Engine.Run(1f);
        }


        // Draws the level's stored path. The pipe's drops start at random offsets; the seed keeps a run's water the
        // same whatever ran before it.
        private static void DrawHintPath()
        {
            UnityEngine.Random.InitState(0);
            Vector2[] path = HintPath;
            Start.Drag(path[0], path[1]);
        }

        // Draws the level's stored solution and waits for the glass to smile and the result to settle.
        private static void Win()
        {
            Glass glass = LevelGlass;
            DrawHintPath();
            Assert.True(Until(() => glass.IsSmiling, 15f));
            Assert.True(Until(() => View.panelResult.gameObject.activeSelf, 10f));
            Engine.Run(3f);
        }

        private static bool ShowsPath(Vector2[] path)
        {
            return UnityEngine.Object.FindObjectsOfType<Hint>().Any(h => h.lineRenderer.positionCount == path.Length
                && Enumerable.Range(0, path.Length).All(i => (Vector2)h.lineRenderer.GetPosition(i) == path[i]));
        }

        private static int Logged(string text)
        {
            return Debug.Messages.Count(m => m.Contains(text));
        }

        [Fact]
        public void ARampUnderThePipeFillsTheGlassAndTheResultSavesThreeStarsAndTheNextLevel()
        {
            Play(4);
            Win();
            Assert.Equal(3, AppController.Instance.GetLevelStars(4));
            Assert.Equal(3, AppController.Instance.CurrentStars);
            Assert.Equal(5, AppController.Instance.CurrentLevel);
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.Equal("3/60", View.starsText.text);
            Assert.All(View.stars, s => Assert.Equal(1f, s.alpha));
            Assert.False(View.panelGame.gameObject.activeSelf);
            Assert.Contains("player.successLevel", events);
            AssertNoErrors();

            Launch();
            Assert.Equal(3, AppController.Instance.GetLevelStars(4));
            Assert.Equal(5, AppController.Instance.CurrentLevel);
        }

        [Fact]
        public void AfterLevelElevenNextLevelOpensTwelveAndItsPathWinsIt()
        {
            Launch();
            for (int i = 1; i <= 10; i++)
            {
                AppController.Instance.CompleteLevel(i, 3, 0f);
            }
            Open(11, "ads", "complete_stars", "0");
            Win();
            Assert.Equal(12, AppController.Instance.CurrentLevel);
            Start.Tap("MainFlowView.NextLevel");
            Engine.Run(1.5f);
            Assert.Equal(12, GameController.Instance.CurrentLevel);
            Win();
            Assert.Equal(3, AppController.Instance.GetLevelStars(12));
            Assert.Equal(13, AppController.Instance.CurrentLevel);
            AssertNoErrors();
        }

        [Fact]
        public void AfterTheLastLevelNextLevelStaysOnItAndOpensTheLevelList()
        {
            Launch();
            for (int i = 1; i <= 19; i++)
            {
                AppController.Instance.CompleteLevel(i, 3, 0f);
            }
            Open(20, "ads", "complete_stars", "0");
            Win();
            Start.Tap("MainFlowView.NextLevel");
            Engine.Run(1.5f);
            Assert.True(Loaded("Levels"));
            Assert.False(Loaded("Game"));
            Assert.Equal(20, AppController.Instance.CurrentLevel);
        }

        [Fact]
        public void WaterThatMissesTheGlassFailsTheLevelAndItStartsAgain()
        {
            Play(3);
            GameController game = GameController.Instance;
            Start.Drag(new Vector2(-2.7f, -4.5f), new Vector2(-1.7f, -4.5f));
            Assert.True(Until(() => GameController.Instance != game && GameController.Instance != null, 30f));
            Engine.Run(1f);
            Assert.Single(events, "player.failLevel");
            Assert.Equal(3, GameController.Instance.CurrentLevel);
            Assert.Equal(0f, DrawController.Instance.InkUsed);
            Assert.Equal(0, AppController.Instance.GetLevelStars(3));
            Assert.Equal(3, AppController.Instance.CurrentLevel);
            AssertNoErrors();
        }

        [Fact]
        public void TheStrokeStopsWhereTheLevelsInkRunsOut()
        {
            Play(3);
            Start.Drag(new Vector2(-2.5f, 4.5f), new Vector2(2.5f, 4.5f), new Vector2(2.5f, -4.5f));
            Line line = UnityEngine.Object.FindObjectsOfType<Line>().Single();
            Vector3 end = line.transform.TransformPoint(line.lineRenderer.GetPosition(line.lineRenderer.positionCount - 1));
            Assert.Equal(4.7f, DrawController.Instance.InkUsed, 3);
            Assert.Equal(2.2f, end.x, 2);
            Assert.Equal(4.5f, end.y, 2);
            Engine.Frame();
            Assert.Equal("0%", View.inkText.text);

            Start.Drag(new Vector2(-2f, -2f), new Vector2(2f, -2f));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Line>());
            Assert.Equal(4.7f, DrawController.Instance.InkUsed, 3);
        }

        [Theory]
        [InlineData("MainFlowView.NextLevel", 5, true)]
        [InlineData("MainFlowView.Retry", 4, true)]
        [InlineData("MainFlowView.Home", 5, false)]
        public void TheResultScreenGoesOnRetriesOrGoesHome(string button, long level, bool playing)
        {
            Play(4);
            Win();
            Start.Tap(button);
            Engine.Run(1.5f);
            Assert.Equal(playing, Loaded("Game"));
            if (playing)
            {
                Assert.Equal(level, GameController.Instance.CurrentLevel);
                Assert.True(View.panelGame.gameObject.activeSelf);
            }
            else
            {
                Assert.Equal("LEVEL " + level, MainController.Instance.levelText.text);
            }
            Assert.Equal(level, AppController.Instance.CurrentLevel);
            Assert.Equal(3, AppController.Instance.GetLevelStars(4));
        }

        [Fact]
        public void RetryOnTheGameScreenCountsAndTheSecondShowsTheHintHandAndHomeResetsIt()
        {
            Play(3);
            Assert.False(View.tutorialHandHint.gameObject.activeSelf);
            Start.Tap("MainFlowView.Retry");
            Engine.Run(1f);
            Assert.Equal(1, MainFlowView.retryCount);
            Assert.False(View.tutorialHandHint.gameObject.activeSelf);
            Start.Tap("MainFlowView.Retry");
            Engine.Run(1f);
            Assert.Equal(2, MainFlowView.retryCount);
            Assert.True(View.tutorialHandHint.gameObject.activeSelf);
            Assert.Equal(2, events.Count(e => e == "player.retryLevel"));
            Assert.Equal(3, GameController.Instance.CurrentLevel);

            Start.Tap("MainFlowView.Home");
            Engine.Run(1f);
            Assert.False(Loaded("Game"));
            Assert.Equal(0, MainFlowView.retryCount);
            Assert.Equal(1, SecurePrefs.GetLong("tracker_home_push"));
            Assert.Equal("LEVEL 3", MainController.Instance.levelText.text);
            AssertNoErrors();
        }

        [Fact]
        public void AFreeHintOnAnEarlyLevelShowsTheStoredPathAndASecondAnswersNoHint()
        {
            Play(3);
            Vector2[] path = HintPath;
            Assert.False(ShowsPath(path));
            Assert.True(View.buttonHintFree.gameObject.activeSelf);
            Start.Tap("MainFlowView.ShowHint");
            Assert.True(ShowsPath(path));
            Assert.True(DrawController.Instance.IsHintShown);
            Assert.Contains("player.useHint", events);
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.Equal(0, AppController.Instance.Hints);

            Start.Tap("MainFlowView.ShowHint");
            Assert.Equal(Localization.GetText("no_hint"), MNPopup.Current.message);
            Assert.True(MNPopup.Choose(0));
            Assert.Single(events, "player.useHint");
        }

        [Fact]
        public void AShownHintComesBackWhenTheLevelIsRetried()
        {
            Play(3);
            Start.Tap("MainFlowView.ShowHint");
            Start.Tap("MainFlowView.Retry");
            Engine.Run(1f);
            Assert.True(DrawController.Instance.IsHintShown);
            Assert.True(ShowsPath(HintPath));
        }

        [Theory]
        [InlineData(2, 0, "0", "inventory", 1, 0, true)]
        [InlineData(0, 150, "0", "buy", 0, 50, true)]
        [InlineData(0, 0, "1", "video", 0, 0, true)]
        [InlineData(0, 50, "0", "buy", 0, 50, false)]
        public void ALaterHintComesFromTheInventoryCoinsOrAnAdAndShortCoinsOpenTheShop(int hints, int coins, string mode, string button, int hintsAfter, int coinsAfter, bool shown)
        {
            Launch();
            AppController.Instance.AddHints(hints, "test");
            AppController.Instance.AddCoins(coins, "test");
            Open(6, "hint", "mode", mode);
            RectTransform[] buttons = { View.buttonHintInventory, View.buttonHintBuy, View.buttonHintVideo, View.buttonHintFree };
            Assert.Equal(new[] { button }, buttons.Where(b => b.gameObject.activeSelf).Select(b => b == View.buttonHintInventory ? "inventory" : b == View.buttonHintBuy ? "buy" : b == View.buttonHintVideo ? "video" : "free"));

            Start.Tap("MainFlowView.ShowHint");
            Engine.Run(1f);
            Assert.Equal(shown, DrawController.Instance.IsHintShown);
            Assert.Equal(shown, ShowsPath(HintPath));
            Assert.Equal(hintsAfter, AppController.Instance.Hints);
            Assert.Equal(coinsAfter, AppController.Instance.Coins);
            Assert.Equal(!shown, Loaded("Shop"));
            Assert.Equal(mode == "1" ? 1 : 0, SecurePrefs.GetLong("tracker_hint_watch"));
        }

        [Theory]
        [InlineData("1", "MainFlowView.SkipLevel")]
        [InlineData("2", "MainFlowView.ShowHint")]
        public void SkippingALevelGivesItThreeStarsAndOpensTheNext(string skipMode, string button)
        {
            Play(3, "skip", "mode", skipMode);
            Assert.Equal(skipMode == "1", View.panelHintAndSkip.gameObject.activeSelf);
            Start.Tap(button);
            Assert.True(Until(() => GameController.Instance != null && GameController.Instance.CurrentLevel == 4, 5f));
            Engine.Run(1f);
            Assert.Equal(3, AppController.Instance.GetLevelStars(3));
            Assert.Equal(3, AppController.Instance.CurrentStars);
            Assert.Equal(4, AppController.Instance.CurrentLevel);
            Assert.Equal(skipMode == "1" ? 1 : 0, SecurePrefs.GetLong("tracker_skip_level_watch"));
        }

        // A two-star win: the hint ramp plus extra ink, leaving between a third and two thirds of the level's ink.
        private static void WinTwoStarsUntil(string scene)
        {
            Glass glass = LevelGlass;
            DrawHintPath();
            Start.Drag(new Vector2(0f, -4.6f), new Vector2(3.5f, -4.6f));
            Assert.True(Until(() => glass.IsSmiling, 15f));
            Assert.True(Until(() => Loaded(scene), 5f));
            Assert.Equal(2, AppController.Instance.GetLevelStars(4));
            Engine.Run(1f);
        }

        [Fact]
        public void APreviewedAnswerAfterATwoStarWinReplaysTheLevelWithItsHint()
        {
            Play(4, "ads", "complete_stars", "2");
            WinTwoStarsUntil("PreviewAnswer");
            Start.Tap("PreviewAnswerController.ShowMe");
            Assert.True(Until(() => GameController.Instance != null && LevelController.Instance.Metadata != null && !Loaded("PreviewAnswer"), 5f));
            Engine.Run(1f);
            Assert.Equal(4, GameController.Instance.CurrentLevel);
            Assert.True(DrawController.Instance.IsHintShown);
            Assert.True(ShowsPath(HintPath));
            Assert.Equal(2, AppController.Instance.GetLevelStars(4));
        }

        [Fact]
        public void WatchingTheCompleteStarsAdTurnsATwoStarWinIntoThree()
        {
            Play(4);
            WinTwoStarsUntil("CompleteStars");
            Start.Tap("CompleteStarsController.Watch");
            Assert.True(Until(() => View.panelResult.gameObject.activeSelf, 10f));
            Engine.Run(3f);
            Assert.False(Loaded("CompleteStars"));
            Assert.Equal(3, AppController.Instance.GetLevelStars(4));
            Assert.Equal(3, AppController.Instance.CurrentStars);
            Assert.Equal("3/60", View.starsText.text);
            Assert.All(View.stars, s => Assert.Equal(1f, s.alpha));
        }

        [Theory]
        [InlineData(1, null, true)]
        [InlineData(11, null, true)]
        [InlineData(3, null, false)]
        [InlineData(3, "2,3", true)]
        public void TheLevelsNamedByTheTutorialSettingShowTheirPathBeforeAnyHint(long level, string levels, bool tutorial)
        {
            Play(level, levels == null ? new string[0] : new[] { "tutorial_hint", "levels", levels });
            Assert.Equal(tutorial, DrawController.Instance.IsTutorial);
            Assert.Equal(tutorial, ShowsPath(HintPath));
            Assert.False(DrawController.Instance.IsHintShown);
            Assert.Equal(tutorial, events.Contains("player.tutorial." + level));
        }

        // Level 1's path lies above the origin: the hint's collider holds the path and no more.
        [Fact]
        public void TheHintsColliderFitsItsPath()
        {
            Play(1);
            BoxCollider2D box = UnityEngine.Object.FindObjectOfType<Hint>().boxCollider;
            Assert.True(box.offset == (HintPath[0] + HintPath[1]) / 2f);
            Assert.True(box.size == new Vector2(3.5f, 1.12f));
        }

        [Fact]
        public void TheStarsTutorialHoldsDrawingOnLevelTwoUntilSkippedAndComesOnce()
        {
            Play(2);
            Assert.True(Loaded("TutorialStars"));
            DrawHintPath();
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Line>());
            Assert.Equal(0f, DrawController.Instance.InkUsed);
            Start.Tap("TutorialController.Skip");
            Engine.Run(0.5f);
            Assert.False(Loaded("TutorialStars"));
            DrawHintPath();
            Assert.True(DrawController.Instance.InkUsed > 0f);

            Start.Tap("MainFlowView.Retry");
            Engine.Run(1f);
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            Assert.False(Loaded("TutorialStars"));
        }

        [Fact]
        public void EscapeBeforeTheStarsTutorialsSkipButtonClosesItAndGivesInputBack()
        {
            Launch();
            Engine.Run(2f);
            AppController.Instance.ChooseLevel("main", 2);
            Start.Tap("MainController.LoadGame");
            Assert.True(Until(() => Loaded("TutorialStars"), 1f));
            Start.Key(KeyCode.Escape);
            Engine.Run(0.5f);
            Assert.False(Loaded("TutorialStars"));
            Assert.True(AlbezaController.Instance.IsInputEnabled);
            DrawHintPath();
            Assert.True(DrawController.Instance.InkUsed > 0f);
        }

        [Fact]
        public void ACompletedLevelLeavesAThumbnailThatTheLevelPreviewReadsBack()
        {
            Play(4);
            Assert.False(AppController.Instance.HasCustomLevelPreview(4));
            Win();
            string file = Path.Combine(dataPath, "thumbs_4.png");
            Assert.True(File.Exists(file));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
            Assert.True(AppController.Instance.HasCustomLevelPreview(4));
            Texture2D preview = AppController.Instance.GetLevelPreview(4);
            Assert.Equal(512, preview.width);
            Assert.Equal(512, preview.height);
        }

        [Fact]
        public void NextLevelShowsAnInterstitialOnceTheLevelAndTheMinuteAreReached()
        {
            Launch();
            Engine.Run(60f);
            Open(4, "interstitial", "min_level", "4");
            Win();
            int before = Logged("[MAX] ShowInterstitial");
            Start.Tap("MainFlowView.NextLevel");
            Engine.Run(1f);
            Assert.Equal(before + 1, Logged("[MAX] ShowInterstitial"));
            Assert.Equal(5, GameController.Instance.CurrentLevel);
        }

        // ----- rules the jobs rest on -----

        // Level text has dot decimals on a device whose culture writes a comma; a level without a flow still gets ready.
        [Fact]
        public void ALevelWithoutAFlowReadsItsTextUnderACommaCultureAndGetsReady()
        {
            Launch();
            CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            LevelController level = new GameObject("Level").AddComponent<LevelController>();
            level.Initialize(null);
            try
            {
                CultureInfo.CurrentCulture = comma;
                level.Deserialize(AppController.Instance.LoadLevel("main", 1).text);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.True(level.GetComponentInChildren<Pipe>().transform.position == new Vector3(-1.7f, 3.31f, 0f));
            level.Ready();
        }

        [Theory]
        [InlineData(4.5f, 3)]
        [InlineData(5.5f, 2)]
        [InlineData(9.3f, 2)]
        [InlineData(9.8f, 1)]
        public void StarsCountTheInkLeftAboveTwoThirdsAndOneThird(float length, int stars)
        {
            Play(4);
            Start.Drag(new Vector2(-2f, 4.5f), new Vector2(2f, 4.5f), new Vector2(2f, 4.5f - (length - 4f)));
            Engine.Frame();
            Assert.InRange(DrawController.Instance.InkUsed, length - 0.2f, length);
            Assert.Equal(stars, LevelController.Instance.Flow.GetStarReceived());
            Assert.Equal(stars, View.inkStars.Count(s => s.gameObject.activeSelf));
        }

        [Theory]
        [InlineData("0", "0", false, 1)]
        [InlineData("10", "0", false, 0)]
        [InlineData("0", "5", false, 0)]
        [InlineData("0", "0", true, 0)]
        public void AnInterstitialWaitsForItsLevelItsSessionAndAMinuteAfterARewardedAd(string minLevel, string minSession, bool rewarded, int shown)
        {
            Play(4, "interstitial", "min_level", minLevel, "interstitial", "min_session", minSession, "ads", "interstitial_delay", "0");
            if (rewarded)
            {
                AppController.Instance.ShowRewardedAd(() => { }, "test");
                Engine.Run(0.5f);
            }
            int before = Logged("[MAX] ShowInterstitial");
            Start.Tap("MainFlowView.NextLevel");
            Engine.Run(1f);
            Assert.Equal(shown, Logged("[MAX] ShowInterstitial") - before);
        }

        [Fact]
        public void NextLevelIntoALockedChapterAsksForStarsAndOpensTheLevelList()
        {
            Play(10);
            Start.Tap("MainFlowView.NextLevel");
            Assert.Equal(Localization.GetText("not_enough_stars"), MNPopup.Current.title);
            Assert.True(MNPopup.Choose(0));
            Engine.Run(1.5f);
            Assert.True(Loaded("Levels"));
            Assert.False(Loaded("Game"));
        }
    }
}
