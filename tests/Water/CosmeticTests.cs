// Cosmetics: the water screen, glass and pencil themes, the limited-bundle promos, the gacha wheel and the gacha ball,
// and the result screen's buttons that open them.
using System;
using System.Collections.Generic;
using System.Linq;
using Albeza;
using Five;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using Water;
using Water.Flows.Views;
using Water.Items;
using Xunit;

namespace Tests.Water
{
    public class CosmeticTests : Boot
    {
        private readonly List<string> events = new List<string>();

        private void LaunchAndTrack()
        {
            Launch();
            Tracker.onEventLogged += (name, data) => events.Add(name);
        }

        // The live config's answer, as the Swrve callback gives it: the named values, every other one at its default.
        private static void Remote(params (string collection, string id, object value)[] values)
        {
            RemoteVars.Load((c, id, value) =>
            {
                foreach (var v in values)
                {
                    if (v.collection == c && v.id == id)
                    {
                        return Convert.ToString(v.value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                return value;
            });
        }

        private static long Unix(TimeSpan fromNow)
        {
            return (long)(DateTime.UtcNow + fromNow - DateTime.UnixEpoch).TotalSeconds;
        }

        // Leaves the menu for the level select and comes back, which runs the menu's Start again.
        private static void BackToMenu()
        {
            Tap("MainController.ChooseLevels");
            Engine.Run(1f);
            Tap("LevelsController.Home");
            Engine.Run(1f);
        }

        private static CosmeticWaterItem Item(string id)
        {
            return UnityEngine.Object.FindObjectsOfType<CosmeticWaterItem>().Single(i => i.id == id);
        }

        private static CosmeticController.State State(CosmeticWaterItem item)
        {
            Assert.Equal(1, new[] { item.panelLocked, item.panelUnlocked, item.panelEquipped }.Count(p => p.activeSelf));
            return item.panelEquipped.activeSelf ? CosmeticController.State.Equipped
                : item.panelUnlocked.activeSelf ? CosmeticController.State.Unlocked : CosmeticController.State.Locked;
        }

        private static Color WaterColor()
        {
            return WaterCamera.Instance.waterRenderer.GetComponent<MeshRenderer>().material.color;
        }

        private static Color32 Rgb(Color color)
        {
            return color;
        }

        private static void PlayLevel(long level)
        {
            AppController.Instance.ChooseLevel(level);
            Tap("MainController.LoadGame");
            Engine.Run(1f);
            Assert.True(Loaded("Game"));
        }

        // Draws the level's own hint path and waits for the result screen's buttons.
        private static void Win()
        {
            Start.Drag(LevelController.Instance.Metadata.data.hints[0].points);
            for (int i = 0; i < 1200 && !GameController.Instance.IsCompleted; i++)
            {
                Engine.Frame();
            }
            Assert.True(GameController.Instance.IsCompleted);
            Engine.Run(8f);
        }

        private static void Spin()
        {
            Tap("GachaController.Spin");
            Engine.Run(10f);
            Assert.True(UnityEngine.Object.FindObjectOfType<GachaController>().buttonSkip.gameObject.activeSelf);
        }

        private static void RollBall()
        {
            Tap("GachaBallController.GetGacha");
            Engine.Run(5f);
            Assert.True(GachaBallController.Instance.buttonSkip.gameObject.activeSelf);
        }

        [Fact]
        public void TheWaterScreenListsTheWatersAndBuysEquipsOrSendsToTheShop()
        {
            LaunchAndTrack();
            AppController.Instance.AddCoins(1500, "test");
            Tap("MainController.GotoCosmetic");
            Engine.Run(1f);

            CosmeticWaterItem[] items = UnityEngine.Object.FindObjectsOfType<CosmeticWaterItem>();
            Assert.Equal(Enumerable.Range(1, 15).Select(n => "water-" + n.ToString("00")), items.Select(i => i.id).OrderBy(id => id));
            Assert.Equal(CosmeticController.State.Equipped, State(Item("water-01")));
            Assert.All(items.Where(i => i.id != "water-01"), i => Assert.Equal(CosmeticController.State.Locked, State(i)));
            Assert.Equal("1000", Item("water-02").textPrice.text);
            Assert.Equal(Rgb(Cosmetics.GetWater("water-02").color), Rgb(Item("water-02").waterColor.color));

            Tap("CosmeticWaterItem[2].OnClick");
            Assert.Equal(500, AppController.Instance.Coins);
            Assert.Contains("player.unlockCosmetic", events);
            Assert.Equal(CosmeticController.State.Equipped, State(Item("water-02")));
            Assert.Equal(CosmeticController.State.Unlocked, State(Item("water-01")));

            Item("water-01").OnClick();
            Item("water-02").OnClick();
            Engine.Run(0.5f);
            Assert.Equal(500, AppController.Instance.Coins);
            Assert.Equal(CosmeticController.State.Equipped, State(Item("water-02")));
            Assert.Equal(CosmeticController.State.Unlocked, State(Item("water-01")));

            Item("water-03").OnClick();
            Engine.Run(1f);
            Assert.True(Loaded("Shop"));
            Assert.Equal(CosmeticController.State.Locked, State(Item("water-03")));
            Assert.Equal(500, AppController.Instance.Coins);

            Tap("ShopController.Back");
            Tap("CosmeticController.Back");
            Engine.Run(1f);
            Assert.False(Loaded("Cosmetic"));
            Assert.Equal(Rgb(Cosmetics.GetWater("water-02").color), Rgb(WaterColor()));
            Assert.Equal(Rgb(Cosmetics.GetWater("water-02").color), Rgb(Ice.color));
            AssertNoErrors();
        }

        // The item's timer reads the device clock, so this test lets about two real seconds pass.
        [Fact]
        public void ALimitedTimeWaterShowsItsTimerAndGoesAwayWhenItEnds()
        {
            Launch();
            Cosmetics.UnlockItem(Cosmetics.Type.Water, "water-dracula", 2);
            Cosmetics.UseItem(Cosmetics.Type.Water, "water-dracula");
            Tap("MainController.GotoCosmetic");
            Engine.Run(1f);

            CosmeticWaterItem dracula = Item("water-dracula");
            Assert.Equal(16, UnityEngine.Object.FindObjectsOfType<CosmeticWaterItem>().Length);
            Assert.Equal(CosmeticController.State.Equipped, State(dracula));
            Assert.True(dracula.panelTimer.activeSelf);
            Assert.Matches("^[12]s$", dracula.panelTimerText.text);
            Assert.False(Item("water-01").panelTimer.activeSelf);

            Assert.True(RunUntil(() => !dracula.gameObject.activeSelf, 5f));
            Assert.False(Cosmetics.HasItem(Cosmetics.Type.Water, "water-dracula"));
            Assert.Equal(CosmeticController.State.Equipped, State(Item("water-01")));
            Assert.Equal(15, UnityEngine.Object.FindObjectsOfType<CosmeticWaterItem>().Length);
            AssertNoErrors();
        }

        [Fact]
        public void TheUsedGlassThemesEveryGlassAndTheUsedPencilColoursTheLine()
        {
            Launch();
            Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-pumpkin");
            Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-pumpkin");
            Cosmetics.UnlockItem(Cosmetics.Type.Pencil, "pencil-pumpkin");
            Cosmetics.UseItem(Cosmetics.Type.Pencil, "pencil-pumpkin");
            Tap("MainController.GotoCosmetic");
            Tap("CosmeticController.Back");
            Engine.Run(1f);
            Assert.Equal("glass_color-09", MainController.Instance.glass.glass.sprite.name);
            Assert.StartsWith("emotions_pumpkin-", MainController.Instance.glass.face.sprite.name);

            PlayLevel(1);
            Glass[] glasses = UnityEngine.Object.FindObjectsOfType<Glass>();
            Assert.Contains(glasses, g => g.gameObject.scene.name == "Game");
            Assert.All(glasses, g =>
            {
                Assert.Equal("glass_color-09", g.glass.sprite.name);
                Assert.Equal(Rgb(Cosmetics.GetGlass("glass-pumpkin").color), Rgb(g.glass.color));
                Assert.Equal("emotions_pumpkin-02", g.faceHappy.name);
            });

            Start.Drag(new Vector2(-3f, 0f), new Vector2(-1f, 0f));
            global::Water.Line line = UnityEngine.Object.FindObjectsOfType<global::Water.Line>().Single();
            Assert.Equal(new Color32(57, 181, 74, 255), Rgb(line.lineRenderer.startColor));
            Assert.Equal(new Color32(57, 181, 74, 255), Rgb(line.lineRenderer.endColor));
            AssertNoErrors();
        }

        [Fact]
        public void ABundlePromoShowsOnlyInItsWindowAndThePaidBundleIsEquipped()
        {
            Launch();
            MainController main = MainController.Instance;
            Assert.Equal(8, main.cosmeticPromo.Length);
            Assert.All(main.cosmeticPromo, p => Assert.False(p.gameObject.activeSelf));
            PanelCosmeticPromo pumpkin = main.cosmeticPromo.Single(p => p.id == "pumpkin");

            Remote(("pumpkin", "start", Unix(TimeSpan.FromHours(1))), ("pumpkin", "finish", Unix(TimeSpan.FromDays(3))));
            BackToMenu();
            Assert.False(pumpkin.gameObject.activeSelf);

            Remote(("pumpkin", "start", Unix(TimeSpan.FromHours(-1))), ("pumpkin", "finish", Unix(TimeSpan.FromHours(5.5))));
            BackToMenu();
            Assert.Equal(new[] { pumpkin }, main.cosmeticPromo.Where(p => p.gameObject.activeSelf));
            Assert.Matches("^05:(29|30):[0-5][0-9]$", pumpkin.timerText.text);

            Remote(("pumpkin", "start", Unix(TimeSpan.FromDays(-3))), ("pumpkin", "finish", Unix(TimeSpan.FromMinutes(-1))));
            BackToMenu();
            Assert.False(pumpkin.gameObject.activeSelf);

            Remote(("pumpkin", "start", Unix(TimeSpan.FromHours(-1))), ("pumpkin", "finish", Unix(TimeSpan.FromHours(5.5))));
            BackToMenu();

            Tap("PanelCosmeticPromo.OnClick");
            Assert.True(Loaded("CosmeticPromo"));
            PanelCosmeticPromoBundle bundle = CosmeticPromoController.Instance.promoBundle;
            Assert.Equal("PUMPKIN PACK", bundle.titleText.text);
            Assert.Matches("^5H (29|30)M [0-9]+S$", bundle.timerText.text);
            Tap("PanelCosmeticPromoBundle.Purchase");
            Assert.True(Loaded("CosmeticPromo"));
            Assert.False(Cosmetics.HasItem(Cosmetics.Type.Water, "water-pumpkin"));

            StoreSimulation.paid = true;
            Tap("PanelCosmeticPromoBundle.Purchase");
            Engine.Run(0.5f);
            Assert.False(Loaded("CosmeticPromo"));
            Assert.Equal("water-pumpkin", Cosmetics.GetUsedWater().id);
            Assert.Equal("glass-pumpkin", Cosmetics.GetUsedGlass().id);
            Assert.Equal("pencil-pumpkin", Cosmetics.GetUsedPencil().id);
            Assert.False(pumpkin.gameObject.activeSelf);
            Assert.Equal(Rgb(Cosmetics.GetWater("water-pumpkin").color), Rgb(WaterColor()));
            Assert.Equal("glass_color-09", main.glass.glass.sprite.name);

            Launch();
            Assert.True(Cosmetics.HasItem(Cosmetics.Type.Pencil, "pencil-pumpkin"));
            AssertNoErrors();
        }

        [Fact]
        public void TheFirstSpinPaysTheTutorialPrizeAndIsSaved()
        {
            Launch();
            Remote(("tutorial_free_prize", "prize_index", 3));
            Tap("AppController.NewGacha");
            Assert.True(Loaded("Gacha"));
            Assert.Equal("wheel-0", UnityEngine.Object.FindObjectOfType<GachaWheelAlternative>().image.sprite.name);
            Spin();
            Assert.Equal(3, AppController.Instance.Hints);
            Assert.Equal(0, AppController.Instance.Coins);

            Tap("GachaController.Skip");
            Assert.False(Loaded("Gacha"));
            Launch();
            Assert.Equal(3, AppController.Instance.Hints);
            Assert.True(SecurePrefs.GetBool(AppController.FreePrizeTutorialPrefsKey));
            AssertNoErrors();
        }

        // After the tutorial the prize is the segment the wheel stops under the pointer, from the prize_type 1 table,
        // and a subscriber's coins are multiplied.
        [Fact]
        public void LaterSpinsPayTheSegmentUnderThePointerTimesTheCoinMultiplier()
        {
            Launch();
            SecurePrefs.SetBool(AppController.FreePrizeTutorialPrefsKey, true);
            Subscribe();
            Remote(("free_prize", "prize_type", 1));
            Assert.Equal(1.3f, AppController.Instance.CoinMultiplier);
            Tap("AppController.NewGacha");
            Assert.Equal("wheel-1", UnityEngine.Object.FindObjectOfType<GachaWheelAlternative>().image.sprite.name);
            Spin();

            float stop = (360f - UnityEngine.Object.FindObjectOfType<GachaController>().wheel.eulerAngles.z) % 360f;
            int index = 6 - Mathf.FloorToInt(stop / (360f / 7f));
            int[] coins = { 0, 90, 50, 30, 20, 100, 5 };
            Assert.Equal(index == 0 ? 1 : 0, AppController.Instance.Hints);
            Assert.Equal(Mathf.RoundToInt(coins[index] * 1.3f), AppController.Instance.Coins);
            AssertNoErrors();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void SpinAgainWatchesAnAdThenSpinsAgainOrDoublesUp(int doubleUp)
        {
            Launch();
            Remote(("ads", "double_up", doubleUp));
            Tap("AppController.NewGacha");
            GachaController first = UnityEngine.Object.FindObjectOfType<GachaController>();
            Spin();
            Assert.Equal(50, AppController.Instance.Coins);

            Tap("GachaController.SpinAgain");
            Engine.Run(1f);
            Assert.Equal(1, SecurePrefs.GetLong("tracker_spinwheel_again_watch"));
            Assert.True(Loaded("Gacha"));
            GachaController wheel = UnityEngine.Object.FindObjectOfType<GachaController>();
            if (doubleUp == 1)
            {
                Assert.Same(first, wheel);
                Assert.Equal(100, AppController.Instance.Coins);
                Tap("GachaController.SpinAgain");
                Engine.Run(1f);
                Assert.NotSame(first, UnityEngine.Object.FindObjectOfType<GachaController>());
                Assert.Equal(100, AppController.Instance.Coins);
            }
            else
            {
                Assert.NotSame(first, wheel);
                Assert.False(wheel.buttonSkip.gameObject.activeSelf);
                Assert.Equal(50, AppController.Instance.Coins);
            }
            AssertNoErrors();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void TheGachaBallGivesOneOfItsRewardsThenRollsAgainOrDoublesUpAndSkips(int doubleUp)
        {
            Launch();
            Remote(("ads", "double_up", doubleUp));
            Tap("AppController.NewGachaBall");
            Assert.True(Loaded("GachaBall"));
            GachaBallController first = GachaBallController.Instance;
            RollBall();
            (long coins, long hints) reward = (AppController.Instance.Coins, AppController.Instance.Hints);
            Assert.Contains(reward, new (long, long)[] { (25, 0), (50, 0), (100, 0), (150, 0), (250, 0), (0, 1), (0, 3) });
            Assert.False(first.rewardedGachaBallImage.gameObject.activeSelf);

            Tap("GachaBallController.RollAgain");
            Engine.Run(1f);
            Assert.Equal(1, SecurePrefs.GetLong("tracker_gacha_again_watch"));
            if (doubleUp == 1)
            {
                Assert.Same(first, GachaBallController.Instance);
                Assert.Equal((reward.coins * 2, reward.hints * 2), (AppController.Instance.Coins, AppController.Instance.Hints));
            }
            else
            {
                Assert.NotSame(first, GachaBallController.Instance);
                RollBall();
            }

            Tap("GachaBallController.Skip");
            Assert.False(Loaded("GachaBall"));
            AssertNoErrors();
        }

        // The price a water's label shows and a buy costs is the live config's cosmetic_water value, not the catalogue's.
        [Fact]
        public void ALabelShowsAndABuyCostsTheRemotePrice()
        {
            Launch();
            Remote(("cosmetic_water", "water05", 600));
            AppController.Instance.AddCoins(700, "test");
            Tap("MainController.GotoCosmetic");
            Engine.Run(1f);
            Assert.Equal("600", Item("water-05").textPrice.text);
            Item("water-05").OnClick();
            Engine.Run(0.5f);
            Assert.Equal(100, AppController.Instance.Coins);
            Assert.Equal("water-05", Cosmetics.GetUsedWater().id);
            AssertNoErrors();
        }

        // Escape does not close the wheel or the ball before their prize is paid; afterwards it does.
        [Fact]
        public void EscapeClosesTheWheelAndTheBallOnlyOnceThePrizeIsPaid()
        {
            Launch();
            Tap("AppController.NewGacha");
            Start.Key(KeyCode.Escape);
            Engine.Run(0.5f);
            Assert.True(Loaded("Gacha"));
            Spin();
            Start.Key(KeyCode.Escape);
            Engine.Run(0.5f);
            Assert.False(Loaded("Gacha"));

            Tap("AppController.NewGachaBall");
            Start.Key(KeyCode.Escape);
            Engine.Run(0.5f);
            Assert.True(Loaded("GachaBall"));
            RollBall();
            Start.Key(KeyCode.Escape);
            Engine.Run(0.5f);
            Assert.False(Loaded("GachaBall"));
            Assert.True(Loaded("Main"));
            AssertNoErrors();
        }

        // The tutorial overlay fades in through its Image, which the main view prefab has to carry.
        [Fact]
        public void TheResultScreenOpensTheTutorialWheelOnLevelOneOnceAndItsGachaButtonsAfterAnAd()
        {
            LaunchAndTrack();
            PlayLevel(1);
            Win();
            MainFlowView view = UnityEngine.Object.FindObjectOfType<MainFlowView>();
            Assert.True(view.panelResult.gameObject.activeSelf);
            Assert.True(view.buttonGacha.gameObject.activeSelf);
            Assert.True(view.tutorialGacha.gameObject.activeSelf);

            Tap("MainFlowView.GachaTutorial");
            Assert.True(Loaded("Gacha"));
            Assert.False(view.tutorialGacha.gameObject.activeSelf);
            Assert.Contains("player.tutorial.freePrize", events);
            Spin();
            Tap("GachaController.Skip");

            Tap("MainFlowView.Gacha");
            Engine.Run(0.5f);
            Assert.True(Loaded("Gacha"));
            Assert.Equal(1, SecurePrefs.GetLong("tracker_spinwheel_watch"));
            Tap("GachaController.Skip");
            Tap("MainFlowView.GachaBall");
            Engine.Run(0.5f);
            Assert.True(Loaded("GachaBall"));
            Assert.Equal(1, SecurePrefs.GetLong("tracker_gacha_watch"));
            Tap("GachaBallController.Skip");

            Tap("MainFlowView.Home");
            Engine.Run(1f);
            PlayLevel(1);
            Win();
            view = UnityEngine.Object.FindObjectOfType<MainFlowView>();
            Assert.True(view.panelResult.gameObject.activeSelf);
            Assert.False(view.buttonGacha.gameObject.activeSelf);
            Assert.False(view.tutorialGacha.gameObject.activeSelf);
            AssertNoErrors();
        }
    }
}
