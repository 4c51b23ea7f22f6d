// The settings screens: the Settings scene with the named buttons its controller hides at Start, and the GDPR scene
// with its four panels and the two consent switches on the settings panel.
using UnityEngine;
using UnityEngine.UI;
using Water;

namespace Host
{
    public static partial class Table
    {
        static partial void RegisterSettings()
        {
            SceneTable.Scene("Settings", SettingsScene);
            SceneTable.Scene("GDPR", GDPRScene);
        }

        private static void SettingsScene()
        {
            SettingsController settings = Blank.Root<SettingsController>();
            foreach (string name in new[] { "Button Rate Us", "Button Facebook", "Button Instagram", "Button Language", "Button Remove Ads" })
            {
                Blank.Child<Button>(settings, name);
            }
        }

        private static void GDPRScene()
        {
            GDPRController gdpr = Blank.Root<GDPRController>();
            gdpr.toggleAnalytics.transform.SetParent(gdpr.panelSettings, false);
            gdpr.toggleAds.transform.SetParent(gdpr.panelSettings, false);
        }
    }
}
