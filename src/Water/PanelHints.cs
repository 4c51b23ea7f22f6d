/*
 * A hint counter panel showing the app's hint total. Every enabled instance joins a shared list,
 * so the most recently enabled one is reachable as Instance.
 */
using UnityEngine;

namespace Water
{
    using System.Collections.Generic;
    using TMPro;

    public class PanelHints : PanelCurrency
    {
        /// <summary>
        /// The last-enabled panel that is still enabled, or null when none is; disabling it falls
        /// back to the one enabled before it.
        /// </summary>
        public static PanelHints Instance
        {
            get
            {
                if (activePanelHints.Count == 0)
                    return null;

                return activePanelHints[activePanelHints.Count - 1];
            }
        }

        protected override long GetCurrentValue()
        {
            return Five.Singleton<AppController>.Instance.Hints;
        }

        void OnEnable()
        {
            activePanelHints.Add(this);
        }

        void OnDisable()
        {
            activePanelHints.Remove(this);
        }

        static List<PanelHints> activePanelHints = new List<PanelHints>();
    }
}
