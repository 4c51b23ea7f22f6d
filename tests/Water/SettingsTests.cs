// Settings, language, cloud save and load, GDPR, rate us, quit and pause: the player's buttons and what they store.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Albeza;
using Five;
using Host;
using UnityEngine;
using Water;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Tests.Water
{
    public class SettingsTests : Boot
    {
        // The player's tap on a button, then half a second of frames.
        private static void OpenSettings()
        {
            Tap("AppController.OpenSettings");
            Engine.Run(0.5f);
            Assert.True(Loaded("Settings"));
        }

        private static void AssertPopup(string title, string message, params string[] actions)
        {
            Assert.NotNull(MNPopup.Current);
            Assert.Equal(title, MNPopup.Current.title);
            Assert.Equal(message, MNPopup.Current.message);
            Assert.Equal(actions, MNPopup.Current.Actions);
        }

        private static void Choose(int index)
        {
            Assert.True(MNPopup.Choose(index));
            Engine.Run(0.5f);
        }

        private static string[] LogSince(int mark)
        {
            return Debug.Messages.Skip(mark).ToArray();
        }

        [Fact]
        public void SettingsTogglesMusicAndSoundKeepsThemAfterARestartAndEscapeGoesBack()
        {
            Launch();
            OpenSettings();
            SettingsController settings = UnityEngine.Object.FindObjectOfType<SettingsController>();
            Assert.Equal("音乐: 开", settings.musicText.text);
            Assert.Equal("音效: 开", settings.sfxText.text);
            foreach (string name in new[] { "Button Rate Us", "Button Facebook", "Button Instagram", "Button Language", "Button Remove Ads" })
            {
                Assert.False(settings.transform.Find(name).gameObject.activeSelf, name);
            }
            Assert.False(settings.buttonPrivacy.gameObject.activeSelf);
            Assert.False(settings.panelSaveLoad.gameObject.activeSelf);

            Tap("SettingsController.ToggleMusic");
            Tap("SettingsController.ToggleSFX");
            Assert.True(AudioManager.Instance.IsMusicMuted());
            Assert.True(AudioManager.Instance.IsSFXMuted());
            Assert.Equal("音乐: 关", settings.musicText.text);
            Assert.Equal("音效: 关", settings.sfxText.text);

            Start.Key(KeyCode.Escape);
            Engine.Run(1f);
            Assert.Null(MNPopup.Current);
            Assert.False(Loaded("Settings"));
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);

            AlbezaController.Instance.SaveProgress();
            Launch();
            Assert.True(AudioManager.Instance.IsMusicMuted());
            Assert.True(AudioManager.Instance.IsSFXMuted());
            OpenSettings();
            Tap("SettingsController.ToggleMusic");
            Assert.False(AudioManager.Instance.IsMusicMuted());
            Assert.Equal("音乐: 开", UnityEngine.Object.FindObjectOfType<SettingsController>().musicText.text);
            Assert.Equal("音效: 关", UnityEngine.Object.FindObjectOfType<SettingsController>().sfxText.text);
            AssertNoErrors();
        }

        [Fact]
        public void LanguageSwitchesTheTextsAndIsStoredButTheNextStartForcesChinese()
        {
            Launch();
            OpenSettings();
            Tap("SettingsController.ToggleLanguage");
            Assert.Equal("EN", Localization.GetCurrentLanguageName());
            Assert.Equal("EN", SecurePrefs.GetString(AppController.LanguagePrefsKey));
            Assert.Equal("MUSIC: ON", UnityEngine.Object.FindObjectOfType<SettingsController>().musicText.text);
            Assert.Equal("Quit", Localization.GetText("quit"));

            Engine.Pause(true);
            Launch();
            Assert.Equal("ZH", Localization.GetCurrentLanguageName());
            Assert.Equal("ZH", SecurePrefs.GetString(AppController.LanguagePrefsKey));
            AssertNoErrors();
        }

        // An empty cloud has no data; a save goes to the cloud folder, and a fresh data folder sharing it loads it back.
        [Fact]
        public void CloudLoadFindsNoDataThenASaveLoadsBackOnAFreshDataFolder()
        {
            Start.Settings.Cloud = Path.Combine(dataPath, "cloud");
            Launch();
            OpenSettings();
            Tap("SettingsController.LoadProgress");
            AssertPopup(Localization.GetText("load"), Localization.GetText("load_progress_confirm"), Localization.GetText("load"), Localization.GetText("cancel"));
            Choose(1);
            Assert.Null(MNPopup.Current);

            Tap("SettingsController.LoadProgress");
            Choose(0);
            AssertPopup(Localization.GetText("load"), Localization.GetText("cloud_load_no_data"), Localization.GetText("ok"));
            Choose(0);

            AppController.Instance.AddCoins(120, "test");
            Tap("SettingsController.SaveProgress");
            AssertPopup(Localization.GetText("save"), Localization.GetText("cloud_save_success"), Localization.GetText("ok"));
            Choose(0);

            Start.Boot(Path.Combine(dataPath, "device"));
            Assert.Equal(0, AppController.Instance.Coins);
            OpenSettings();
            Tap("SettingsController.LoadProgress");
            Choose(0);
            AssertPopup(Localization.GetText("Load"), Localization.GetText("cloud_load_success"), Localization.GetText("ok"));
            Choose(0);
            Assert.False(Loaded("Settings"));
            Assert.Equal(120, AppController.Instance.Coins);
            AssertNoErrors();
        }

        [Fact]
        public void GdprFromTheMenuWalksIntroSettingsAndSadPageThenStoresAndAppliesARefusal()
        {
            Launch();
            MainController main = MainController.Instance;
            Assert.False(main.panelGDPR.gameObject.activeSelf);
            Tap("MainController.ShowGDPR");
            GDPRController gdpr = SceneSingleton<GDPRController>.Instance;
            Assert.True(Loaded("GDPR"));
            Assert.True(gdpr.panelIntro.gameObject.activeSelf);
            Assert.False(gdpr.panelSettings.gameObject.activeSelf);

            Tap("GDPRController.ShowSettingsIntro");
            Assert.True(gdpr.panelSettingsIntro.gameObject.activeSelf);
            Assert.False(gdpr.panelIntro.gameObject.activeSelf);
            Tap("GDPRController.ShowSettings");
            Assert.True(gdpr.toggleAnalytics.gameObject.activeInHierarchy);
            Assert.True(gdpr.toggleAnalytics.IsOn && gdpr.toggleAds.IsOn);

            gdpr.toggleAnalytics.OnClick();
            Assert.True(gdpr.toggleAnalytics.knobOff.gameObject.activeSelf);
            Assert.False(gdpr.toggleAnalytics.knobOn.gameObject.activeSelf);
            Tap("GDPRController.AcceptNewSettings");
            Assert.True(gdpr.panelSad.gameObject.activeSelf);
            Assert.False(gdpr.panelSettings.gameObject.activeSelf);

            int mark = Debug.Messages.Count;
            Tap("GDPRController.Understand");
            Assert.True(AlbezaController.Instance.IsGDPRConsentConfirmed);
            Assert.False(AlbezaController.Instance.AnalyticsConsent);
            Assert.True(AlbezaController.Instance.AdsConsent);
            string[] log = LogSince(mark);
            Assert.Contains("Log: [AppsFlyer] stopTracking True", log);
            Assert.Contains("Log: [Firebase] TokenRegistrationOnInitEnabled = False", log);
            Assert.Contains("Log: [MAX] SetHasUserConsent True", log);
            Assert.False(Loaded("GDPR"));
            Assert.False(main.panelGDPR.gameObject.activeSelf);
            AssertNoErrors();
        }

        // The start says that the player's region needs consent: the first start opens the consent screen by itself, a
        // refusal of both switches is kept by the next start, whose menu shows its GDPR panel (once the ads SDK has
        // answered, when the menu opens again) without asking again.
        [Fact]
        public void WhereConsentAppliesTheFirstStartAsksAndARefusalIsKept()
        {
            Start.Settings.Consent = "applies";
            Launch();
            Assert.True(Until(() => Loaded("GDPR"), 2f));
            Tap("GDPRController.ShowSettings");
            Tap("ToggleSetting[1].OnClick");
            Tap("ToggleSetting[2].OnClick");
            Tap("GDPRController.AcceptNewSettings");
            Tap("GDPRController.Understand");
            Assert.False(Loaded("GDPR"));

            Launch();
            Tap("MainController.ChooseLevels");
            Tap("LevelsController.Home");
            Assert.False(Loaded("GDPR"));
            Assert.False(AlbezaController.Instance.AnalyticsConsent || AlbezaController.Instance.AdsConsent);
            Assert.True(MainController.Instance.panelGDPR.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void GdprSettingsShowTheStoredChoiceAndAcceptingBothSkipsTheSadPage()
        {
            Launch();
            Tap("MainController.FixGDPRSettings");
            GDPRController gdpr = SceneSingleton<GDPRController>.Instance;
            Assert.True(gdpr.panelSettings.gameObject.activeSelf);
            gdpr.toggleAds.OnClick();
            Tap("GDPRController.Understand");
            Assert.False(AlbezaController.Instance.AdsConsent);

            OpenSettings();
            Tap("SettingsController.ShowGDPR");
            gdpr = SceneSingleton<GDPRController>.Instance;
            Assert.True(gdpr.panelSettings.gameObject.activeSelf);
            Assert.True(gdpr.toggleAnalytics.IsOn);
            Assert.False(gdpr.toggleAds.IsOn);

            gdpr.toggleAds.OnClick();
            int mark = Debug.Messages.Count;
            Tap("GDPRController.AcceptNewSettings");
            Assert.False(gdpr.panelSad.gameObject.activeSelf);
            Assert.True(AlbezaController.Instance.AnalyticsConsent && AlbezaController.Instance.AdsConsent);
            Assert.Contains("Log: [MAX] SetHasUserConsent True", LogSince(mark));
            Assert.False(Loaded("GDPR"));
            Assert.True(Loaded("Settings"));
            AssertNoErrors();
        }

        [Fact]
        public void RateUsAnswersStoreRateAsWritten()
        {
            Launch();
            Tap("MainController.ShowRateUs");
            AssertPopup(Localization.GetText("rate_us_title"), Localization.GetText("rate_us_content"),
                Localization.GetText("rate_us_rate_now"), Localization.GetText("rate_us_decline"), Localization.GetText("rate_us_remind"));
            Choose(0);
            Assert.True(SecurePrefs.GetBool(AppController.RatePrefsKey));
            Assert.Contains(Debug.Messages, m => m.StartsWith("Log: [Browser] https://play.google.com/store/apps/details?id="));
            Assert.False(MainController.Instance.buttonRateUs.gameObject.activeSelf);

            OpenSettings();
            Tap("SettingsController.RateUs");
            Choose(2);
            Assert.False(SecurePrefs.GetBool(AppController.RatePrefsKey));
            Tap("SettingsController.RateUs");
            Choose(1);
            Assert.True(SecurePrefs.GetBool(AppController.RatePrefsKey));
            AssertNoErrors();
        }

        // The quit dialog's "yes" kills the process, so the start runs as a process of its own on this test's data folder.
        private string RunTheStart(string commands, out int exitCode)
        {
            string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add(host);
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(dataPath);
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(commands);
                process.StandardInput.Close();
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.DoesNotContain("Exception", output + error.Result);
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void QuitYesSavesProgressBeforeTheProcessEnds()
        {
            string output = RunTheStart("tap MainController.ShowSettings\ntap SettingsController.ToggleMusic\ntap SettingsController.Back\n"
                + "key escape\npopup 2\nshow\n", out int exitCode);
            Assert.NotEqual(0, exitCode);
            Assert.Contains("[Popup] chose 2) 是", output);
            Assert.Single(output.Split('\n'), line => line.StartsWith("scenes:"));

            Launch();
            Assert.True(AlbezaController.Instance.IsMuted);
        }

        // The start's quit leaves the app as a phone does: the pause saves a switch that nothing saved yet.
        [Fact]
        public void QuitPausesTheAppFirstSoTheNextStartKeepsTheMusicSwitch()
        {
            RunTheStart("tap MainController.ShowSettings\ntap SettingsController.ToggleMusic\nquit\n", out int exitCode);
            Assert.Equal(0, exitCode);
            Launch();
            Assert.True(AlbezaController.Instance.IsMuted);
        }

        [Fact]
        public void ThePauseCommandSavesAndResumeCancelsTheReminders()
        {
            Launch();
            OpenSettings();
            Tap("SettingsController.ToggleMusic");
            Start.Execute("pause");
            int mark = Debug.Messages.Count;
            Start.Execute("resume");
            Assert.Contains("Log: [Notifications] cancelled all", LogSince(mark));

            Launch();
            Assert.True(AlbezaController.Instance.IsMuted);
        }

        [Fact]
        public void PauseSavesProgressAndWithoutVipSchedulesNoReminder()
        {
            Launch();
            AppController.Instance.AddCoins(300, "test");
            Engine.Pause(true);
            Assert.Empty(UTNotifications.Manager.Instance.scheduled);

            Launch();
            Assert.Equal(300, AppController.Instance.Coins);
            AssertNoErrors();
        }

        // A subscriber's reminder is due when the stand-in server's answer runs out: at the next UTC day.
        [Fact]
        public void PauseWithVipSchedulesTheDailyBonusReminderAndResumeCancelsIt()
        {
            Launch();
            Subscribe();
            Engine.Pause(true);
            string reminder = Assert.Single(UTNotifications.Manager.Instance.scheduled);
            Assert.EndsWith(Application.productName + " | Claim your VIP daily bonus now!", reminder);
            DateTime due = DateTime.ParseExact(reminder.Substring(2, 16), "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            DateTime midnight = DateTime.UtcNow.Date.AddDays(1).ToLocalTime();
            Assert.InRange(due, midnight.AddMinutes(-2), midnight);

            int mark = Debug.Messages.Count;
            Engine.Pause(false);
            Assert.Empty(UTNotifications.Manager.Instance.scheduled);
            Assert.Contains("Log: [Notifications] cancelled all", LogSince(mark));
            Assert.Contains("Log: [Notifications] hid all", LogSince(mark));
            AssertNoErrors();
        }
    }
}
