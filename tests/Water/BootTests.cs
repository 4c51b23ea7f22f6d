// The start: the game boots to its main menu, comes back from its save, and the menu's buttons open their screens.
using System.Linq;
using Albeza;
using Five;
using Host;
using UnityEngine;
using Water;
using Xunit;

namespace Tests.Water
{
    public class BootTests : Boot
    {
        [Fact]
        public void FirstStartShowsTheMenuInChineseAndThePipePoursIntoTheGlass()
        {
            Launch();
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            Assert.True(Loaded("Main"));
            Assert.Equal("LEVEL 1", MainController.Instance.levelText.text);
            Assert.Equal(0, AppController.Instance.Coins);
            Assert.Equal("ZH", Localization.GetCurrentLanguageName());
            Assert.NotEqual("quit_confirm", Localization.GetText("quit_confirm"));

            Assert.True(RunUntil(() => MainController.Instance.glass.IsSmiling, 20f));
            AssertNoErrors();
        }

        [Fact]
        public void SecondStartCountsTheSessionAndRestoresProgressAndSettings()
        {
            Launch();
            long session = AppController.Instance.SessionOrder;
            AppController.Instance.AddCoins(250, "test");
            AlbezaController.Instance.ToggleMuteMusic();
            AlbezaController.Instance.SaveProgress();

            Launch();
            Assert.Equal(session + 1, AppController.Instance.SessionOrder);
            Assert.Equal(250, AppController.Instance.Coins);
            Assert.True(AlbezaController.Instance.IsMuted);
        }

        [Theory]
        [InlineData("MainController.LoadGame", "Game", "GameController.Home")]
        [InlineData("MainController.ChooseLevels", "Levels", "LevelsController.Home")]
        [InlineData("MainController.ChooseChallenges", "Challenges", "ChallengesController.Home")]
        [InlineData("MainController.GotoShop", "Shop", "ShopController.Back")]
        [InlineData("MainController.GotoCosmetic", "Cosmetic", "CosmeticController.Back")]
        [InlineData("MainController.ShowSettings", "Settings", "SettingsController.Back")]
        public void EachMenuButtonOpensItsScreenAndItsBackReturns(string button, string scene, string back)
        {
            Launch();
            Start.Tap(button);
            Engine.Run(1f);
            Assert.True(Loaded(scene));
            Start.Tap(back);
            Engine.Run(1f);
            Assert.False(Loaded(scene));
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            Assert.False(PanelFade.Instance.isFading);
            AssertNoErrors();
        }

        [Fact]
        public void TheVipPanelShowsOnceTheServerAnswersAndOpensTheShopOnItsVipPage()
        {
            Launch();
            MainController main = MainController.Instance;
            Assert.True(RunUntil(() => main.panelVIP.gameObject.activeSelf && !main.panelVIPLoading.gameObject.activeSelf));
            Assert.False(main.panelVIPRetry.gameObject.activeSelf);
            Start.Tap("MainController.AccessVIP");
            Engine.Run(1f);
            ShopController shop = UnityEngine.Object.FindObjectOfType<ShopController>();
            Assert.True(shop.tabGroup.gameObject.activeSelf);
            Assert.True(shop.tabGroup.pages[2].page.gameObject.activeSelf);
            Assert.Equal("$0.99", shop.vipMonthly.priceText.text);
            Assert.Equal("150", shop.perkRewardCoinsText.text);
        }

        // The server is down (503): the boot's request and the one automatic retry fail, then AccessVIP asks again.
        [Fact]
        public void VipRetriesWhileTheSubscriptionServerIsDown()
        {
            using (LocalServer server = new LocalServer())
            {
                server.Route("/", "text/plain", (q, a) => { a.StatusCode = 503; return new byte[0]; });
                Start.Settings.SubscriptionServer = server.Url;
                Launch();
                MainController main = MainController.Instance;
                Assert.True(RunUntil(() => main.panelVIPRetry.gameObject.activeSelf && server.Hits == 2
                    && AppController.Instance.CurrentSubscriptionInfoState == AppController.SubscriptionInfoState.Error));
                Assert.False(main.panelVIP.gameObject.activeSelf);
                Start.Tap("MainController.AccessVIP");
                Assert.True(RunUntil(() => main.panelVIPRetry.gameObject.activeSelf && server.Hits == 3));
                Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            }
        }

        [Fact]
        public void EscapeOnTheMenuAsksToQuitAndNoKeepsPlaying()
        {
            Launch();
            Start.Key(KeyCode.Escape);
            Assert.NotNull(MNPopup.Current);
            Assert.Equal(Localization.GetText("quit_confirm"), MNPopup.Current.message);
            Assert.True(MNPopup.Choose(0));
            Engine.Run(0.5f);
            Assert.True(Loaded("Main"));
        }
    }
}
