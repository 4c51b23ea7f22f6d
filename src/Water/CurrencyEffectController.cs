/*
 * Shows coins or hints arriving at a currency panel. The amount is already in the player's balance;
 * the panel is told to hold it back (valueToBeAdded) and then counts up to the new balance over about
 * a second, one step per arriving icon. A missing panel is allowed and just skips the effect.
 */
using System.Collections;
using System.Collections.Generic;
using Five;
using UnityEngine;

namespace Water
{
    public class CurrencyEffectController : Singleton<CurrencyEffectController>
    {
        private const int MaxIcons = 10;
        private const float Delay = 0.3f;
        private const float Duration = 0.7f;

        private Dictionary<PanelCurrency, Coroutine> running = new Dictionary<PanelCurrency, Coroutine>();

        public void SpawnCoins(int amount, Vector3 screenPosition, PanelCoins target)
        {
            Spawn(amount, target);
        }

        public void SpawnHints(int amount, Vector3 screenPosition, PanelHints target)
        {
            Spawn(amount, target);
        }

        private void Spawn(int amount, PanelCurrency target)
        {
            if (target == null)
            {
                return;
            }

            Coroutine coroutine;
            if (running.TryGetValue(target, out coroutine))
            {
                StopCoroutine(coroutine);
                running.Remove(target);
            }

            if (amount <= 0)
            {
                target.valueToBeAdded = 0;
                return;
            }

            target.valueToBeAdded = amount;
            running[target] = StartCoroutine(CountDown(amount, target));
        }

        private IEnumerator CountDown(int amount, PanelCurrency target)
        {
            int icons = System.Math.Min(amount, MaxIcons);

            yield return Wait.ForRealTime(Delay);

            for (int i = 1; i <= icons; i++)
            {
                yield return Wait.ForRealTime(Duration / icons);

                if (target == null)
                {
                    running.Remove(target);
                    yield break;
                }

                target.valueToBeAdded = amount - (long)amount * i / icons;
            }

            running.Remove(target);
        }
    }
}
