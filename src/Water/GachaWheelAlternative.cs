/*
 * Shows the wheel sprite that matches the remote prize type. A type past the end of the array
 * falls back to the first sprite. Nothing changes until SecurePrefs is initialized.
 */
using Five;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Water
{
    [RequireComponent(typeof(Image))]
    public class GachaWheelAlternative : MonoBehaviour
    {
        public Image image;
        public Sprite[] wheels;

        private void Reset()
        {
            image = GetComponent<Image>();
        }

        private void Start()
        {
            // Start repeats the OnEnable check, so the sprite is set here if prefs were not yet
            // ready at enable time.
            OnEnable();
        }

        private void OnEnable()
        {
            if (!SecurePrefs.IsInitialized) return;
            int prizeType = RemoteVars.Get<int>("free_prize", "prize_type");
            if (prizeType >= wheels.Length)
                prizeType = 0;
            image.sprite = wheels[prizeType];
        }
    }
}
