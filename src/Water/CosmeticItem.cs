/*
 * Base of the cosmetic catalogue entries (waters, glasses, pencils). A limited item is shown only
 * while owned, and its promotion runs while the remote event named by remoteVarsCollection is active.
 */
using System;
using Albeza;

namespace Water
{
    public class CosmeticItem
    {
        public string id;
        public int price;
        public bool isLimited;
        public string remoteVarsCollection;
        public string bundleName;

        public virtual void SetupRemoteVars()
        {
        }

        public virtual int GetPrice()
        {
            return price;
        }

        public virtual bool IsVisible()
        {
            return !isLimited;
        }

        public bool IsLimitedPromoStarted()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
            {
                return false;
            }

            return AlbezaController.Instance.IsRemoteEventActive(remoteVarsCollection);
        }

        public TimeSpan GetLimitedDuration()
        {
            if (string.IsNullOrEmpty(remoteVarsCollection))
            {
                return TimeSpan.Zero;
            }

            TimeSpan duration = AlbezaController.Instance.GetRemoteEventDuration(remoteVarsCollection);
            return duration.Ticks < 0 ? TimeSpan.Zero : duration;
        }
    }
}
