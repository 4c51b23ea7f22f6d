// The events: the menu's event panels follow the remote window, the valentine screen and promo, the winter and
// valentine levels with their rewards, hints, progress and grand prize, and the valentine bundle.
using System;
using System.Linq;
using Five;
using Host;
using UnityEngine;
using Water;
using Water.Flows.Views;
using Xunit;

namespace Tests.Water
{
    public class EventTests : Boot
    {
        // The live config's answer (as the Swrve callback gives it): the event's collection opens from start to finish.
        private static void RemoteWindow(string collection, TimeSpan fromNow, TimeSpan toNow, int promoInterval = 180)
        {
            DateTime now = DateTime.UtcNow;
            long start = (long)(now + fromNow - DateTime.UnixEpoch).TotalSeconds;
            long finish = (long)(now + toNow - DateTime.UnixEpoch).TotalSeconds;
            RemoteVars.Load((c, id, value) =>
                c == collection && id == "start" ? start.ToString()
                : c == collection && id == "finish" ? finish.ToString()
                : c == "promo" && id == "interval" ? promoInterval.ToString()
                : value);
        }

        // Leaves the menu for the level select and comes back, which runs the menu's Start again.
        private static void BackToMenu()
        {
            Tap("MainController.ChooseLevels");
            Engine.Run(1f);
            Tap("LevelsController.Home");
            Engine.Run(1f);
        }

        private static void OpenLevel(string eventId, long level)
        {
            GameController.SetGameInfo(eventId, level);
            MainController.Instance.LoadScene("Game", true);
            Engine.Run(1f);
        }

        // Draws the level's own hint path and waits for the result screen.
        private static void Win()
        {
            Start.Drag(LevelController.Instance.Metadata.data.hints[0].points);
            Assert.True(Until(() => GameController.Instance.IsCompleted, 20f));
            Engine.Run(8f);
        }

        private static int RewardedAds()
        {
            return Debug.Messages.Count(m => m.Contains("Max_OnRewardedVideoShownEvent"));
        }

        private const string ADayLeft = "^(24:00:00|23:59:[0-5][0-9])$";

        private static PanelEventPromo ChallengePanel => MainController.Instance.eventPromo[1];

        private static PanelEventPromo PromoPanel => MainController.Instance.eventPromo[0];

        // The first window comes from the operator's remote file that the start names, as Swrve delivers it.
        [Fact]
        public void EventPanelsShowOnlyWhileTheRemoteWindowRuns()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Start.Settings.Remote = System.IO.Path.Combine(dataPath, "remote.json");
            System.IO.File.WriteAllText(Start.Settings.Remote,
                "{ \"valentine\": { \"start\": \"" + (now - 3600) + "\", \"finish\": \"" + (now + 216000) + "\" } }");
            Launch();
            Assert.False(ChallengePanel.gameObject.activeSelf);
            Assert.False(PromoPanel.gameObject.activeSelf);

            BackToMenu();
            Assert.True(ChallengePanel.gameObject.activeSelf);
            Assert.True(PromoPanel.gameObject.activeSelf);
            Assert.Equal("2 Day(s)", ChallengePanel.timerText.text);
            Assert.Equal("0/14", ChallengePanel.progressText.text);
            Assert.False(Loaded("EventValentine2019Promo"));

            foreach (TimeSpan start in new[] { TimeSpan.FromDays(-3), TimeSpan.FromDays(1) })
            {
                RemoteWindow("valentine", start, start + TimeSpan.FromDays(2) - TimeSpan.FromMinutes(1));
                BackToMenu();
                Assert.False(ChallengePanel.gameObject.activeSelf);
                Assert.False(PromoPanel.gameObject.activeSelf);
            }
            AssertNoErrors();
        }

        // From the third session the menu opens a promo on its own; the boot already showed a bundle promo, so the
        // live config also sets the promo interval to 0.
        [Fact]
        public void ThePromoPopupOpensOnItsOwnOnceAndItsPanelOpensItAgain()
        {
            for (int session = 0; session < 3; session++)
            {
                Launch();
                Engine.Pause(true);
            }
            RemoteWindow("valentine", TimeSpan.FromHours(-1), TimeSpan.FromDays(1), 0);
            BackToMenu();
            Assert.True(Loaded("EventValentine2019Promo"));
            Assert.Equal("valentine2019", SecurePrefs.GetString(AppController.EventIdPopupShown));
            Tap("EventValentine2019PromoController.Close");
            Assert.False(Loaded("EventValentine2019Promo"));

            BackToMenu();
            Assert.False(Loaded("EventValentine2019Promo"));
            PromoPanel.OnClick();
            Engine.Run(1f);
            Assert.True(Loaded("EventValentine2019Promo"));
            AssertNoErrors();
        }

        [Fact]
        public void TheEventScreenShowsProgressAndPlaysTheNextLevelAfterAnAd()
        {
            Launch();
            RemoteWindow("valentine", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            BackToMenu();
            ChallengePanel.OnClick();
            Engine.Run(1f);
            Assert.True(Loaded("EventValentine2019"));
            EventValentine2019Controller screen = UnityEngine.Object.FindObjectOfType<EventValentine2019Controller>();
            Assert.Equal("0/14", screen.progressText.text);
            Assert.True(screen.panelReward.gameObject.activeSelf);
            Assert.True(screen.buttonPlay.gameObject.activeSelf);

            Tap("EventValentine2019Controller.NextChallenge");
            Engine.Run(1f);
            Assert.False(Loaded("EventValentine2019"));
            Assert.True(Loaded("Game"));
            Assert.Equal("valentine2019", GameController.Instance.CurrentGameClass);
            Assert.Equal(1, GameController.Instance.CurrentLevel);
            Assert.IsType<ValentineFlowView>(GameController.Instance.View);
            AssertNoErrors();
        }

        [Fact]
        public void TheWinterPanelOpensItsScreenWhosePlayStartsTheNextWinterLevel()
        {
            Launch();
            RemoteWindow("winter", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            BackToMenu();
            Events.IncrementProgress("winter2018", "level", 2f, true);
            PanelEventPromo winter = MainController.Instance.eventPromo[2];
            Assert.True(winter.gameObject.activeSelf);

            winter.OnClick();
            Engine.Run(1f);
            Assert.True(Loaded("EventWinter2018"));
            Tap("EventChallengeController.Play");
            Engine.Run(1f);
            Assert.False(Loaded("EventWinter2018"));
            Assert.Equal("winter2018", GameController.Instance.CurrentGameClass);
            Assert.Equal(3, GameController.Instance.CurrentLevel);
            Assert.IsType<WinterFlowView>(GameController.Instance.View);
            AssertNoErrors();
        }

        // Back on the valentine screen, Escape on the winter screen: each closes its screen and the menu starts again.
        [Fact]
        public void BackOrEscapeOnAnEventScreenReturnsToTheMenu()
        {
            Launch();
            RemoteWindow("valentine", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            RemoteWindow("winter", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            BackToMenu();
            ChallengePanel.OnClick();
            Engine.Run(1f);
            Tap("EventChallengeController.Back");
            Engine.Run(1f);
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);

            MainController.Instance.eventPromo[2].OnClick();
            Engine.Run(1f);
            Start.Key(KeyCode.Escape);
            Engine.Run(1f);
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            Assert.Null(MNPopup.Current);
            AssertNoErrors();
        }

        [Fact]
        public void WinterLevelsGiveTheirRewardAndCountProgress()
        {
            Launch();
            OpenLevel("winter2018", 1);
            Win();
            Assert.Equal(1f, Events.GetProgress("winter2018", "level"));
            WinterFlowView view = (WinterFlowView)GameController.Instance.View;
            Assert.True(view.buttonNextLevel.gameObject.activeSelf);
            Assert.True(view.rewardHint.gameObject.activeSelf);
            Assert.Equal("1", view.rewardText.text);

            Tap("WinterFlowView.NextLevel");
            Engine.Run(3f);
            Assert.Equal(1, AppController.Instance.Hints);
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            Win();
            Tap("WinterFlowView.NextLevel");
            Engine.Run(3f);
            Assert.Equal(20, AppController.Instance.Coins);
            Assert.Equal(2f, Events.GetProgress("winter2018", "level"));
            Assert.Equal(3, GameController.Instance.CurrentLevel);
            AssertNoErrors();
        }

        [Fact]
        public void WinterHintsAreTakenFromStockThenCoinsElseTheShopOpens()
        {
            Launch();
            AppController.Instance.AddHints(1, "test");
            AppController.Instance.AddCoins(150, "test");
            OpenLevel("winter2018", 3);
            Tap("WinterFlowView.ShowHint");
            Assert.Equal(0, AppController.Instance.Hints);
            Assert.Equal(150, AppController.Instance.Coins);
            Assert.True(DrawController.Instance.IsHintShown);
            Tap("WinterFlowView.ShowHint");
            Assert.Equal(Localization.GetText("no_hint"), MNPopup.Current.message);
            MNPopup.Choose(0);

            // No hint left: one is bought for 100 coins, then with 50 coins left the shop opens.
            Tap("WinterFlowView.Home");
            OpenLevel("winter2018", 3);
            Tap("WinterFlowView.ShowHint");
            Assert.Equal(50, AppController.Instance.Coins);
            Assert.True(DrawController.Instance.IsHintShown);
            Tap("WinterFlowView.Home");
            OpenLevel("winter2018", 3);
            Tap("WinterFlowView.ShowHint");
            Assert.Equal(50, AppController.Instance.Coins);
            Assert.False(DrawController.Instance.IsHintShown);
            Assert.True(Loaded("Shop"));
            AssertNoErrors();
        }

        [Fact]
        public void TheLastWinterLevelCompletesTheEventAndReturnsHome()
        {
            Launch();
            Events.IncrementProgress("winter2018", "level", 9f, true);
            Assert.False(Events.IsCompleted("winter2018"));
            OpenLevel("winter2018", 10);
            Win();
            Assert.True(Events.IsCompleted("winter2018"));
            WinterFlowView view = (WinterFlowView)GameController.Instance.View;
            Assert.True(view.buttonOk.gameObject.activeSelf);
            Assert.False(view.buttonNextLevel.gameObject.activeSelf);

            Tap("WinterFlowView.NextLevel");
            Engine.Run(3f);
            Assert.Equal(40, AppController.Instance.Coins);
            Assert.False(Loaded("Game"));
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            AssertNoErrors();
        }

        [Fact]
        public void AValentineWinGivesCoinsAndTheNextLevelWaitsADayUnlessAnAdIsWatched()
        {
            Launch();
            OpenLevel("valentine2019", 1);
            Win();
            Assert.Equal(25, AppController.Instance.Coins);
            ValentineFlowView view = (ValentineFlowView)GameController.Instance.View;
            Assert.True(view.panelNextLevel.gameObject.activeSelf);
            Assert.False(view.buttonNextLevel.gameObject.activeSelf);
            Assert.Matches(ADayLeft, view.panelNextLevelTimerText.text);

            Tap("ValentineFlowView.NextLevel");
            Engine.Run(2f);
            Assert.Equal(1, RewardedAds());
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            Assert.Equal(0, Events.GetEvent("valentine2019").GetProgressLong("timestamp"));
            Win();
            Assert.Equal(50, AppController.Instance.Coins);
            Assert.Equal(2f, Events.GetProgress("valentine2019", "level"));

            // On the event screen the next challenge waits too, and an ad plays it now.
            Tap("ValentineFlowView.Home");
            Engine.Run(2f);
            RemoteWindow("valentine", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            BackToMenu();
            ChallengePanel.OnClick();
            Engine.Run(1f);
            EventValentine2019Controller screen = UnityEngine.Object.FindObjectOfType<EventValentine2019Controller>();
            Assert.Equal("2/14", screen.progressText.text);
            Assert.True(screen.panelNext.gameObject.activeSelf);
            Assert.False(screen.buttonPlay.gameObject.activeSelf);
            Assert.Matches(ADayLeft, screen.timerText.text);
            Tap("EventValentine2019Controller.NextChallenge");
            Engine.Run(1f);
            Assert.Equal(3, GameController.Instance.CurrentLevel);
            AssertNoErrors();
        }

        [Fact]
        public void AfterADayTheNextValentineLevelOpensWithoutAnAd()
        {
            Launch();
            OpenLevel("valentine2019", 1);
            Win();
            ValentineFlowView view = (ValentineFlowView)GameController.Instance.View;
            long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
            Events.GetEvent("valentine2019").SetProgressLong("timestamp", now - 86400);
            Engine.Frame();
            Assert.False(view.panelNextLevel.gameObject.activeSelf);
            Assert.True(view.buttonNextLevel.gameObject.activeSelf);

            Tap("ValentineFlowView.NextLevel");
            Engine.Run(2f);
            Assert.Equal(0, RewardedAds());
            Assert.Equal(2, GameController.Instance.CurrentLevel);
            AssertNoErrors();
        }

        [Fact]
        public void WinningValentineLevel14GrantsTheCupidSetAndEndsTheEvent()
        {
            Launch();
            Events.IncrementProgress("valentine2019", "level", 13f, true);
            OpenLevel("valentine2019", 14);
            Win();
            foreach (Cosmetics.Type type in new[] { Cosmetics.Type.Water, Cosmetics.Type.Glass, Cosmetics.Type.Pencil })
            {
                string id = Cosmetics.TypeToString(type) + "-cupid";
                Assert.True(Cosmetics.HasItem(type, id));
                Assert.Equal(id, SecurePrefs.GetString(Cosmetics.CosmeticUsedKey(type)));
            }
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.True(Events.IsCompleted("valentine2019"));
            ValentineFlowView view = (ValentineFlowView)GameController.Instance.View;
            Assert.True(view.rewardGrandPrize.gameObject.activeSelf);
            Assert.True(view.buttonOk.gameObject.activeSelf);

            Tap("ValentineFlowView.Home");
            Engine.Run(2f);
            RemoteWindow("valentine", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            BackToMenu();
            Assert.False(ChallengePanel.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void TheValentineBundleAnswersUnpaidAndWhenPaidUnlocksItsCosmetics()
        {
            Launch();
            RemoteWindow("valentine", TimeSpan.FromHours(-1), TimeSpan.FromDays(1));
            BackToMenu();
            PromoPanel.OnClick();
            Engine.Run(1f);
            Tap("PanelEventCosmeticPromoBundle.Purchase");
            Assert.True(Loaded("EventValentine2019Promo"));
            Assert.False(Cosmetics.HasItem(Cosmetics.Type.Water, "water-valentine"));

            UnityEngine.Purchasing.StoreSimulation.paid = true;
            Tap("PanelEventCosmeticPromoBundle.Purchase");
            Engine.Run(1f);
            Assert.False(Loaded("EventValentine2019Promo"));
            Assert.True(Cosmetics.HasItem(Cosmetics.Type.Water, "water-valentine"));
            Assert.True(Cosmetics.HasItem(Cosmetics.Type.Pencil, "pencil-valentine"));
            Assert.True(Cosmetics.HasItem(Cosmetics.Type.Glass, "glass-valentine-0"));
            Assert.True(Cosmetics.HasItem(Cosmetics.Type.Glass, "glass-valentine-1"));
            Assert.Equal("glass-valentine-0", SecurePrefs.GetString(Cosmetics.CosmeticUsedKey(Cosmetics.Type.Glass)));
            Assert.False(PromoPanel.gameObject.activeSelf);
            Assert.True(ChallengePanel.gameObject.activeSelf);
            AssertNoErrors();
        }
    }
}
