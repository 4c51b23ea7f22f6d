/*
 * Sets the label to HINT for remote skip modes 0 and 1 and to SKIP for mode 2; other modes leave
 * the text unchanged. Nothing happens until SecurePrefs is initialized, so Start runs the same
 * check again after the first OnEnable.
 */
using Five;
using TMPro;
using UnityEngine;

namespace Water
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class HintSkipText : MonoBehaviour
    {
        public TextMeshProUGUI text;

        void Reset()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        void Start()
        {
            OnEnable();
        }

        void OnEnable()
        {
            if (!SecurePrefs.IsInitialized)
            {
                return;
            }

            int skipMode = RemoteVars.Get<int>("skip", "mode");
            if (skipMode == 0 || skipMode == 1)
            {
                text.text = "HINT";
            }
            else if (skipMode == 2)
            {
                text.text = "SKIP";
            }
        }
    }
}
