/*
 * Chooses the hint or skip sprite for an Image from the remote skip mode. Modes 0 and 1 show the
 * hint sprite, mode 2 shows the skip sprite, and any other value leaves the sprite unchanged.
 */
using Five;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
    [RequireComponent(typeof(Image))]
    public class HintSkipIcon : MonoBehaviour
    {
        public Image image;

        public Sprite hint;
        public Sprite skip;

        void Reset()
        {
            image = GetComponent<Image>();
        }

        void Start()
        {
            // Start repeats the OnEnable logic, which does nothing while SecurePrefs is not
            // initialized.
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
                image.sprite = hint;
            }
            else if (skipMode == 2)
            {
                image.sprite = skip;
            }
        }
    }
}
