/*
 * Drives the consent screen loaded as the "GDPR" scene. It shows one of four panels at a time and
 * keeps two toggles for analytics and ads consent. The final choice goes to AlbezaController, then
 * the main UI is refreshed and the scene unloaded. The toggles start from the stored consent, are
 * reset to on whenever the intro is shown, and are read only when the player confirms.
 */
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace Water
{
    public class GDPRController : SceneSingleton<GDPRController>
    {
        public RectTransform panelIntro;
        public RectTransform panelSettingsIntro;
        public RectTransform panelSettings;
        public RectTransform panelSad;
        public ToggleSetting toggleAnalytics;
        public ToggleSetting toggleAds;
        
        private void Start()
        {
            toggleAnalytics.SetState(Albeza.AlbezaController.Instance.AnalyticsConsent, false);
            toggleAds.SetState(Albeza.AlbezaController.Instance.AdsConsent, false);
        }

        public void Back()
        {
            // The main UI is refreshed before the unload so it reflects the consent just
            // confirmed.
            MainController.Instance.UpdateGDPRUI();
            SceneManager.UnloadSceneAsync("GDPR");
        }

        public void HideAll()
        {
            panelIntro.gameObject.SetActive(false);
            panelSettingsIntro.gameObject.SetActive(false);
            panelSettings.gameObject.SetActive(false);
            panelSad.gameObject.SetActive(false);
        }

        public void ShowIntro()
        {
            // Each Show method hides all four panels first, so exactly one panel is visible
            // afterward.
            HideAll();

            panelIntro.gameObject.SetActive(true);

            panelIntro.transform.DOPunchScale(Vector3.one * .15f, .2f).SetEase(Ease.OutBack);

            // Returning to the intro turns both toggles back on, discarding any change made in
            // settings.
            toggleAnalytics.SetState(true, false);
            toggleAds.SetState(true, false);
        }

        public void ShowSettingsIntro()
        {
            HideAll();

            panelSettingsIntro.gameObject.SetActive(true);

            panelSettingsIntro.transform.DOPunchScale(Vector3.one * .15f, .2f).SetEase(Ease.OutBack);
        }

        public void ShowSettings()
        {
            HideAll();

            panelSettings.gameObject.SetActive(true);

            panelSettings.transform.DOPunchScale(Vector3.one * .15f, .2f).SetEase(Ease.OutBack);
        }

        public void ShowSad()
        {
            HideAll();

            panelSad.gameObject.SetActive(true);

            panelSad.transform.DOPunchScale(Vector3.one * .15f, .2f).SetEase(Ease.OutBack);
        }

        public void AcceptAll()
        {
            Albeza.AlbezaController.Instance.ConfirmGDPRConsent(true, true);
            Back();
        }

        public void AcceptNewSettings()
        {
            // Having both toggles on counts as accepting everything. Any refusal goes to the sad
            // panel first, and the toggle values are saved only when Understand is called from
            // there.
            if (toggleAnalytics.IsOn && toggleAds.IsOn)
            {
                AcceptAll();
            }
            else
            {
                ShowSad();
            }
        }

        public void Understand()
        {
            Albeza.AlbezaController.Instance.ConfirmGDPRConsent(toggleAnalytics.IsOn, toggleAds.IsOn);
            Back();
        }
    }
}
