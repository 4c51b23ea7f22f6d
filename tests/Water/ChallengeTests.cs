// Level select and chapters, the challenges screen and its tutorial, and the four challenge modes, played from the menu.
using System;
using System.IO;
using System.Linq;
using Five;
using Host;
using UnityEngine;
using Water;
using Water.Flows;
using Water.Flows.Views;
using Water.Items;
using Xunit;

namespace Tests.Water
{
    public class ChallengeTests : Boot
    {
        private static T View<T>() where T : BaseFlowView
        {
            return (T)GameController.Instance.View;
        }

        private static Glass LevelGlass => LevelController.Instance.GetComponentInChildren<Glass>();


        // Opens a challenge class from the menu's challenges screen; the seed keeps the pipes' water the same.
        private static void Open(string levelClass)
        {
            Start.Tap("MainController.ChooseChallenges");
            Engine.Run(1f);
            UnityEngine.Random.InitState(0);
            Start.Tap("ChallengesController.Play", levelClass);
            Engine.Run(1f);
        }

        // Plays main level 1 with its stored solution up to the result screen.
        private static void WinFirstLevel()
        {
            Start.Tap("MainController.LoadGame");
            Engine.Run(1f);
            UnityEngine.Random.InitState(0);
            Vector2[] path = LevelController.Instance.Metadata.data.hints[0].points;
            Start.Drag(path[0], path[1]);
            Assert.True(Until(() => ((MainFlowView)GameController.Instance.View).panelResult.gameObject.activeSelf, 25f));
            Engine.Run(3f);
        }

        // Holds a finger on the screen for a while, then lifts it.
        private static void Hold(float seconds)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(-2f, -4f));
            Input.SetMouse(screen, true);
            Engine.Run(seconds);
            Input.SetMouse(screen, false);
            Engine.Frame();
        }

        private static bool Restarted(GameController before)
        {
            return GameController.Instance != null && GameController.Instance != before && !PanelFade.Instance.isFading;
        }

        [Fact]
        public void ChaptersOfTenLockByStarsAndAPlayedLevelShowsItsStarsAndThumbnailAndTheNextOnePlays()
        {
            Launch();
            Engine.Run(2f);
            WinFirstLevel();
            Start.Tap("MainFlowView.Home");
            Engine.Run(1f);

            Start.Tap("MainController.ChooseLevels");
            Engine.Run(1f);
            LevelsController levels = UnityEngine.Object.FindObjectOfType<LevelsController>();
            LevelsCategoryItem[] chapters = levels.categoryContent.GetComponentsInChildren<LevelsCategoryItem>();
            Assert.Equal(new[] { "1-10", "11-20" }, chapters.Select(c => c.levelText.text));
            Assert.Equal(new[] { "3/30", "0/30" }, chapters.Select(c => c.starText.text));
            Assert.Equal("3/60", levels.starText.text);
            Assert.All(Enumerable.Range(1, chapters.Length * 10), level => Assert.NotNull(AppController.Instance.LoadLevel("main", level)));
            Assert.False(chapters[0].panelLocked.gameObject.activeSelf);
            Assert.True(chapters[1].panelLocked.gameObject.activeSelf);
            Assert.Equal("24", chapters[1].starNeededText.text);
            Assert.True(File.Exists(Path.Combine(dataPath, "thumbs_1.png")));
            Assert.True(chapters[0].previewImage.texture.width > 1);

            chapters[1].OnClick();
            Assert.Equal(Localization.GetText("not_enough_stars"), MNPopup.Current.title);
            MNPopup.Choose(0);
            Engine.Run(1f);
            Assert.True(levels.panelCategory.gameObject.activeSelf);

            chapters[0].OnClick();
            Engine.Run(1f);
            LevelsItem[] items = levels.levelContent.GetComponentsInChildren<LevelsItem>();
            Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), items.Select(i => i.levelText.text));
            Assert.All(items[0].starImages, s => Assert.Same(items[0].starActive, s.sprite));
            Assert.True(items[0].checkImage.gameObject.activeSelf);
            Assert.True(items[0].previewImage.texture.width > 1);
            Assert.All(items[1].starImages, s => Assert.Same(items[1].starInactive, s.sprite));
            Assert.Equal(new[] { false, false, true }, items.Take(3).Select(i => i.panelLocked.gameObject.activeSelf));
            Assert.Equal("1/10", levels.levelCompletedText.text);

            items[2].OnClick();
            Assert.Equal(Localization.GetText("locked"), MNPopup.Current.title);
            MNPopup.Choose(0);
            Start.Tap("LevelsController.BackToChapter");
            Engine.Run(1f);
            Assert.True(levels.panelCategory.gameObject.activeSelf);
            Assert.Empty(levels.levelContent.GetComponentsInChildren<LevelsItem>());
            Start.Tap("LevelsController.Home");
            Engine.Run(1f);
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);

            Start.Tap("MainController.ChooseLevels");
            Engine.Run(1f);
            levels = UnityEngine.Object.FindObjectOfType<LevelsController>();
            levels.categoryContent.GetComponentInChildren<LevelsCategoryItem>().OnClick();
            Engine.Run(1f);
            levels.levelContent.GetComponentsInChildren<LevelsItem>()[1].OnClick();
            Engine.Run(1.5f);
            Assert.False(Loaded("Levels"));
            Assert.Equal("main", GameController.Instance.CurrentGameClass);
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            AssertNoErrors();
        }

        [Theory]
        [InlineData("1", "31", false)]
        [InlineData("1", "1", true)]
        [InlineData("0", "1", false)]
        public void TheMenuShowsTheChallengesButtonWhenEnabledAndTheLevelIsOpen(string enabled, string minLevel, bool shown)
        {
            Launch();
            Remote("ui", "challenge_enabled", enabled);
            Remote("ui", "challenge_min_level", minLevel);
            MainController.Instance.Start();
            Assert.Equal(shown, MainController.Instance.buttonChallenge.gameObject.activeSelf);
        }

        [Fact]
        public void TheChallengesTutorialFollowsTheLevelBeforeTheChallengesLevelOnceAndOpensTheChallenges()
        {
            Launch();
            Remote("ui", "challenge_min_level", "2");
            MainController.Instance.Start();
            Assert.False(MainController.Instance.buttonChallenge.gameObject.activeSelf);
            Engine.Run(2f);
            WinFirstLevel();

            Start.Tap("MainFlowView.NextLevel");
            Engine.Run(1f);
            Assert.True(Loaded("TutorialChallenges"));
            Assert.True(SecurePrefs.GetBool("tutorial_challenges"));
            Start.Tap("TutorialChallengesController.PlayChallenges");
            Engine.Run(1.5f);
            Assert.True(Loaded("Challenges"));
            Assert.False(Loaded("Game"));
            Assert.False(Loaded("TutorialChallenges"));

            AppController.Instance.ChooseLevel("dont_drop", 2);
            Start.Tap("ChallengesController.Play", "dont_drop");
            Engine.Run(1.5f);
            Assert.False(Loaded("Challenges"));
            Assert.Equal("dont_drop", GameController.Instance.CurrentGameClass);
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            Start.Tap("DontDropFlowView.Home");
            Engine.Run(1.5f);
            Assert.True(MainController.Instance.buttonChallenge.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void DontDropHintsTheOrderAndTheGlassThatLandsWithItsWaterWinsABonusAndTheNextLevel()
        {
            Launch();
            AppController.Instance.AddCoins(200, "test");
            Open("dont_drop");
            DontDropFlowView view = View<DontDropFlowView>();
            Assert.Equal("1/2", view.levelText.text);
            Assert.True(view.tutorial.gameObject.activeSelf);

            Start.Tap("DontDropFlowView.ShowHint");
            Assert.Equal(100, AppController.Instance.Coins);
            Label label = Assert.Single(LevelController.Instance.GetComponentsInChildren<Label>());
            Assert.Equal("1", label.text.text);
            Assert.IsType<Board>(label.transform.parent.GetComponent<Item>());

            Glass glass = LevelGlass;
            Assert.True(Until(() => glass.IsSmiling, 5f));
            Start.Drag(new Vector2(1.7f, -1.75f));
            Assert.Empty(LevelController.Instance.GetComponentsInChildren<Board>());
            Assert.False(view.tutorial.gameObject.activeSelf);
            Assert.True(Until(() => view.panelResult.gameObject.activeSelf, 8f));
            Assert.True(GameController.Instance.IsCompleted);
            Assert.Equal(2, AppController.Instance.GetLevelCurrent("dont_drop"));
            Assert.True(view.buttonWatchVideo.gameObject.activeSelf);

            Start.Tap("DontDropFlowView.BonusReward");
            Engine.Run(3f);
            Assert.Equal(120, AppController.Instance.Coins);
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            Assert.Equal("2/2", View<DontDropFlowView>().levelText.text);
            AssertNoErrors();
        }

        [Fact]
        public void DontDropRestartsTheLevelWhenTheWrongPieceDropsTheGlassOutOfTheWorld()
        {
            Launch();
            AppController.Instance.ChooseLevel("dont_drop", 2);
            Open("dont_drop");
            Engine.Run(2f);
            GameController first = GameController.Instance;
            Glass glass = LevelGlass;

            Start.Drag(new Vector2(2.65f, -0.1f));
            Assert.True(Until(() => glass == null || glass.transform.position.y < -9f, 5f));
            Assert.True(Until(() => Restarted(first), 3f));
            Assert.False(first != null && first.IsCompleted);
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            Assert.Equal(2, AppController.Instance.GetLevelCurrent("dont_drop"));
            Assert.Equal(2, LevelController.Instance.GetComponentsInChildren<Board>().Length);
            AssertNoErrors();
        }

        // Winning the last level leaves the class past its count: Play starts level 1 again, with no tutorial.
        [Fact]
        public void DontDropWonToTheEndPlaysAgainFromLevelOne()
        {
            Launch();
            AppController.Instance.ChooseLevel("dont_drop", 3);
            AppController.Instance.SetChallengeCompleted("dont_drop", true);
            Open("dont_drop");
            Assert.Equal(1, GameController.Instance.CurrentLevel);
            Assert.Equal("1/2", View<DontDropFlowView>().levelText.text);
            Assert.False(View<DontDropFlowView>().tutorial.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Theory]
        [InlineData(0, "Shop", 0)]
        [InlineData(100, "Game", 2)]
        public void DontDropHintCostsCoinsOrOpensTheShop(int coins, string scene, int labels)
        {
            Launch();
            AppController.Instance.AddCoins(coins, "test");
            AppController.Instance.ChooseLevel("dont_drop", 2);
            Open("dont_drop");
            Start.Tap("DontDropFlowView.ShowHint");
            Engine.Run(1f);
            Assert.True(Loaded(scene));
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.Equal(labels, LevelController.Instance.GetComponentsInChildren<Label>().Length);
        }

        [Fact]
        public void PreciseSwapsInItsGlassAndAFullStillGlassStoresTheLevelAndBringsTheNextGlass()
        {
            Launch();
            Open("precise");
            PreciseFlowView view = View<PreciseFlowView>();
            Assert.Equal("1/2", view.levelText.text);
            Glass glass = LevelGlass;
            Assert.Equal("PreciseGlass1(Clone)", glass.name);
            Assert.True(glass.data.manualSmile);

            Hold(1.5f);
            Assert.True(Until(() => AppController.Instance.GetLevelStars("precise", 1) == 1, 8f));
            Assert.True(glass.IsSmiling);
            Assert.Equal(5, AppController.Instance.Coins);
            Engine.Run(3f);
            Assert.Equal(2, PreciseFlow.currentLevel);
            Assert.Equal("PreciseGlass2(Clone)", LevelGlass.name);
            Assert.Equal("2/2", View<PreciseFlowView>().levelText.text);
            AssertNoErrors();
        }

        // Pours too little three times: each pour costs a life and restarts the level, the last shows the revive panel.
        private static void PourShortUntilNoLivesLeft()
        {
            for (int lives = 2; lives >= 0; lives--)
            {
                GameController before = GameController.Instance;
                Hold(0.4f);
                Assert.True(Until(() => PreciseFlow.currentLives == lives, 8f));
                if (lives > 0)
                {
                    Assert.True(Until(() => Restarted(before), 3f));
                    Assert.Equal(lives, View<PreciseFlowView>().activeLives.Count(l => l.gameObject.activeSelf));
                }
            }
            Assert.True(Until(() => View<PreciseFlowView>().panelRevive.gameObject.activeSelf, 3f));
        }

        [Fact]
        public void PreciseLosesALifeForEachShortPourThenRevivesForCoinsOrStartsOver()
        {
            Launch();
            AppController.Instance.AddCoins(150, "test");
            Open("precise");
            PourShortUntilNoLivesLeft();
            Assert.Equal("100", View<PreciseFlowView>().panelReviveText.text);

            Start.Tap("PreciseFlowView.Revive");
            Engine.Run(1.5f);
            Assert.Equal(50, AppController.Instance.Coins);
            Assert.Equal(3, PreciseFlow.currentLives);
            Assert.False(View<PreciseFlowView>().panelRevive.gameObject.activeSelf);

            PourShortUntilNoLivesLeft();
            Start.Tap("PreciseFlowView.Revive");
            Engine.Run(1f);
            Assert.True(Loaded("Shop"));
            Assert.Equal(0, PreciseFlow.currentLives);
            Start.Tap("ShopController.Back");
            Engine.Run(1f);
            Start.Tap("PreciseFlowView.SkipRevive");
            Engine.Run(1.5f);
            Assert.Equal(3, PreciseFlow.currentLives);
            Assert.Equal(1, PreciseFlow.currentLevel);
            Assert.Equal(50, AppController.Instance.Coins);
            AssertNoErrors();
        }

        [Fact]
        public void TurnOnTakesOneStrokeThePowerBarFollowsTheWheelAndTheLevelOnlyEverStartsAgain()
        {
            Launch();
            Open("turn_on");
            TurnOnFlowView view = View<TurnOnFlowView>();
            GameController first = GameController.Instance;
            Assert.Equal("1/1", view.levelText.text);

            Start.Drag(new Vector2(-2f, -3f), new Vector2(-1f, -3.2f));
            Assert.True(LevelController.Instance.IsSimulated);
            float ink = DrawController.Instance.InkUsed;
            Start.Drag(new Vector2(-2f, -2f), new Vector2(-1f, -2.2f));
            Assert.Equal(ink, DrawController.Instance.InkUsed);

            PinwheelPower1 wheel = LevelController.Instance.GetComponentInChildren<PinwheelPower1>();
            LightBulb bulb = LevelController.Instance.GetComponentInChildren<LightBulb>();
            float last = -1f;
            int still = 0;
            Assert.True(Until(() => { still = wheel.Power == last ? still + 1 : 0; last = wheel.Power; return last > 50f && still > 30; }, 20f));
            Assert.Equal(200f, view.powerBar.maxValue);
            Assert.Equal(Mathf.Clamp(wheel.Power, 0f, 200f), view.powerBar.value, 3);
            Assert.False(bulb.faceSad.activeSelf);
            Assert.True(bulb.faceExcited.activeSelf || bulb.faceHappy.activeSelf);
            wheel.ResetPower();
            wheel.AddPower(200f);
            Engine.Frame();
            Assert.Equal(200f, view.powerBar.value);
            Assert.True(bulb.faceHappy.activeSelf);

            Assert.True(Until(() => Restarted(first), 30f));
            Assert.False(first != null && first.IsCompleted);
            Assert.Equal(0, AppController.Instance.GetLevelStars("turn_on", 1));
            Assert.False(AppController.Instance.IsChallengeCompleted("turn_on"));
            AssertNoErrors();
        }

        // Depends on the scene table's drop and glass masses (see the report): light drops in a glass of mass 1.
        [Fact]
        public void FlipScoresAnUprightLandingRevivesForCoinsAndKeepsTheBestScore()
        {
            Launch();
            AppController.Instance.AddCoins(150, "test");
            Open("flip");
            Engine.Run(4f);
            FlipFlowView view = View<FlipFlowView>();
            Assert.Equal("0", view.scoreText.text);
            Assert.True(view.tutorial.gameObject.activeSelf);

            Start.Drag(new Vector2(1.2f, -4f), new Vector2(1.4f, -1f));
            Assert.True(Until(() => view.scoreText.text == "1", 4f));
            Assert.Equal(152, AppController.Instance.Coins);
            Assert.False(view.tutorial.gameObject.activeSelf);

            Engine.Run(3f);
            Start.Drag(new Vector2(1.2f, -4f), new Vector2(2.7f, -3f));
            Assert.True(Until(() => view.panelRevive.gameObject.activeSelf, 6f));
            Start.Tap("FlipFlowView.Revive");
            Engine.Run(1.5f);
            Assert.Equal(52, AppController.Instance.Coins);
            Assert.Equal("1", View<FlipFlowView>().scoreText.text);
            Assert.Equal("1", View<FlipFlowView>().bestScoreText.text);

            Engine.Run(3f);
            view = View<FlipFlowView>();
            Start.Drag(new Vector2(1.2f, -4f), new Vector2(2.7f, -3f));
            Assert.True(Until(() => view.panelRevive.gameObject.activeSelf, 6f));
            Start.Tap("FlipFlowView.SkipRevive");
            Engine.Run(1.5f);
            Assert.Equal(1, AppController.Instance.GetLevelStars("flip", 1));
            Assert.Equal("0", View<FlipFlowView>().scoreText.text);
            Assert.Equal("1", View<FlipFlowView>().bestScoreText.text);
            AssertNoErrors();
        }
    }
}
