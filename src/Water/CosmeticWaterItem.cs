/*
 * Drives one tile in the water cosmetic list. Init looks up the water by id, shows its price and
 * colour, picks the locked, unlocked or equipped panel, and starts a countdown when a limited
 * unlock has time left. OnClick equips an owned water, buys and equips one the player can afford,
 * or opens the shop, then fires onClick. Update ticks the timer each frame and calls Init again
 * when the timer runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Albeza;
using Five;

namespace Water
{
    public class CosmeticWaterItem : MonoBehaviour
    {
        /// <summary>
        /// Holds whole seconds (UtcNow ticks divided by ticks per second) from the moment Init read
        /// the duration; Update measures elapsed time from this value.
        /// </summary>
        long lastUpdatedDuration = 0;
        float duration = 0;

        public string id;
        public TextMeshProUGUI textPrice;
        public Image waterColor;
        public GameObject panelUnlocked;
        public GameObject panelLocked;
        public GameObject panelEquipped;
        public GameObject panelTimer;
        public TextMeshProUGUI panelTimerText;
        public AudioClip soundUnlock;
        public UnityEvent onClick;
        public UnityEvent onDurationEnded;

        public void Init(string id)
        {
            this.id = id;
            var cosmeticWater = Cosmetics.GetWater(id);
            textPrice.text = cosmeticWater.GetPrice().ToString();
            waterColor.color = cosmeticWater.color;

            // Equipped takes precedence over Unlocked: an owned water that is also the one in use
            // shows only the equipped panel.
            var state = CosmeticController.State.Locked;
            if (Cosmetics.HasItem(Cosmetics.Type.Water, cosmeticWater.id))
            {
                if (Cosmetics.GetUsedWater() == cosmeticWater)
                {
                    state = CosmeticController.State.Equipped;
                }
                else
                {
                    state = CosmeticController.State.Unlocked;
                }
            }
            ChangeState(state);
            duration = Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Water, id);
            if (duration > 0)
            {
                lastUpdatedDuration = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
                panelTimer.gameObject.SetActive(true);
            }
        }

        public void ChangeState(CosmeticController.State state)
        {
            panelUnlocked.SetActive(state == CosmeticController.State.Unlocked);
            panelLocked.SetActive(state == CosmeticController.State.Locked);
            panelEquipped.SetActive(state == CosmeticController.State.Equipped);
        }

        public void OnClick()
        {
            var cosmeticWater = Cosmetics.GetWater(id);
            if (Cosmetics.HasItem(Cosmetics.Type.Water, cosmeticWater.id))
            {
                // Unlocked, change water
                Cosmetics.UseItem(Cosmetics.Type.Water, cosmeticWater.id);
            }
            else if (AppController.Instance.Coins >= cosmeticWater.GetPrice())
            {
                // Unlock and change water
                AppController.Instance.AddCoins(-cosmeticWater.GetPrice(), id.Replace("-", string.Empty));
                Cosmetics.UnlockItem(Cosmetics.Type.Water, cosmeticWater.id);
                Cosmetics.UseItem(Cosmetics.Type.Water, cosmeticWater.id);
                AudioManager.Instance.Play(soundUnlock);
                Tracker.Instance.Log("player.unlockCosmetic", new Dictionary<string, object>[] {
                    Tracker.PayloadBasic(),
                    AppController.PayloadCosmetic(id.Replace("-", string.Empty), "water", cosmeticWater.price),
                });
            }
            else
            {
                AppController.Instance.OpenShop();
            }
            // Runs in all three branches, including after the shop has been opened.
            onClick.Invoke();
        }

        private void Update()
        {
            if (panelTimer.gameObject.activeSelf)
            {
                // Example: with a duration of 90 and 30 seconds passed, the timer shows 60; once
                // 90 seconds have passed, the remaining time is 0 and the else branch runs.
                var passed = ((DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) - lastUpdatedDuration);
                var remainingTime = Convert.ToInt64(duration - passed);
                if (remainingTime > 0)
                {
                    panelTimerText.text = AppController.SecondsToTimer(remainingTime);
                } else
                {
                    // Hiding the panel first keeps this branch from repeating on the next frame.
                    // Init then redraws the tile and shows the timer again only if a new duration
                    // is positive.
                    panelTimer.gameObject.SetActive(false);
                    onDurationEnded.Invoke();
                    Init(id);
                } 
            }
        }
    }
}
