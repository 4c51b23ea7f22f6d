/*
 * Drives a settings screen loaded as its own scene. Start hides the fade panel, fills the music
 * and SFX labels and switches off several buttons, and the public methods are button handlers.
 * Audio toggles and language changes go through shared singletons and then refresh the labels.
 * Back, or the Escape key, fades out before unloading the Settings scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Water
{
	public class SettingsController : MonoBehaviour
	{
		public TextMeshProUGUI musicText;
		public TextMeshProUGUI sfxText;
		public RectTransform panelSaveLoad;
		public Button buttonPrivacy;

		#region Engine Callbacks

		// Use this for initialization
		void Start()
		{
			PanelFade.Hide();

			// Labels come from localized text and the current mute flags, so they show the audio
			// state at the moment the screen opens.
			this.UpdateSoundUI();

			this.buttonPrivacy.gameObject.SetActive(false);
			this.panelSaveLoad.gameObject.SetActive(false);

			// GameObject.Find only returns active objects, and each lookup is null-checked, so a
			// button that is missing or already hidden is skipped.
			GameObject button = GameObject.Find("Button Rate Us");
			if (button != null)
				button.SetActive(false);

			button = GameObject.Find("Button Facebook");
			if (button != null)
				button.SetActive(false);

			button = GameObject.Find("Button Instagram");
			if (button != null)
				button.SetActive(false);

			button = GameObject.Find("Button Language");
			if (button != null)
				button.SetActive(false);

			button = GameObject.Find("Button Remove Ads");
			if (button != null)
				button.SetActive(false);
		}

		void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape))
				this.Back();
		}

		#endregion

		public void Back()
		{
			// Unloading runs in the fade's completion callback, so the scene stays until the
			// screen is covered; the fade is hidden again just before the unload starts.
			PanelFade.Show(delegate ()
			{
				PanelFade.Hide();
				SceneManager.UnloadSceneAsync("Settings");
			});
		}

		public void ToggleLanguage()
		{
			Five.Localization.NextLanguage();

			// Save current language
			Five.SecurePrefs.SetString("language", Five.Localization.GetCurrentLanguageName());

			// Re-running the label update re-localizes the music and SFX texts in the newly chosen
			// language.
			this.UpdateSoundUI();
		}

		private void UpdateSoundUI()
		{
			// Shows the "on" text when not muted, and the whole string is upper-cased: if the
			// texts were Music and on, the label reads MUSIC: ON.
			this.musicText.text = (Five.Localization.GetText("music") + ": " + (!Albeza.AlbezaController.Instance.IsMuted ? Five.Localization.GetText("on") : Five.Localization.GetText("off"))).ToUpper();
			this.sfxText.text = (Five.Localization.GetText("sfx") + ": " + (!Albeza.AlbezaController.Instance.IsSFXMuted ? Five.Localization.GetText("on") : Five.Localization.GetText("off"))).ToUpper();
		}

		public void ToggleMusic()
		{
			// The label refresh must follow the toggle so it reads the new mute flag.
			Albeza.AlbezaController.Instance.ToggleMuteMusic();
			this.UpdateSoundUI();
		}

		public void ToggleSFX()
		{
			Albeza.AlbezaController.Instance.ToggleMuteSFX();
			this.UpdateSoundUI();
		}

		public void ShowGDPR()
		{
			this.StartCoroutine(this.ShowGDPRCoroutine());
		}

		IEnumerator ShowGDPRCoroutine()
		{
			SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);

			// A scene loaded with LoadScene is not ready until a later frame, so the coroutine
			// polls once per frame until the GDPR controller singleton exists before calling it.
			while (Five.SceneSingleton<GDPRController>.Instance == null)
				yield return null;

			Five.SceneSingleton<GDPRController>.Instance.ShowSettings();
		}

		public void RateUs()
		{
			Five.Singleton<AppController>.Instance.ShowRateUs();
		}

		public void SaveProgress()
		{
			Five.Singleton<AppController>.Instance.SaveToCloud();
		}

		public void LoadProgress()
		{
			MNPopup popup = new MNPopup(Five.Localization.GetText("load"), Five.Localization.GetText("load_progress_confirm"));

			// Cloud loading only runs from the confirm action; the cancel action has an empty
			// body.
			popup.AddAction(Five.Localization.GetText("load"), delegate ()
			{
				Five.Singleton<AppController>.Instance.LoadFromCloud();
			});

			popup.AddAction(Five.Localization.GetText("cancel"), delegate ()
			{

			});

			popup.Show();
		}

		public void LikeUs()
		{

		}

		public void FollowUs()
		{

		}
	}
}
