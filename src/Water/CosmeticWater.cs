/*
 * Defines a water-colour cosmetic whose price comes from remote variables keyed by its id with
 * dashes removed. A base price of zero stays fixed at zero.
 */
using Five;
using UnityEngine;

namespace Water
{
	public class CosmeticWater : CosmeticItem
	{
        public Color color;

        public override void SetupRemoteVars()
		{
			if(price == 0)
			{
				// Avoid unnecessary repeated remote var
				return;
			}

			RemoteVars.Add("cosmetic_water", id.Replace("-", string.Empty), price);
		}

		public override int GetPrice()
		{
			if(price == 0)
			{
				// Fixed price
				return 0;
			}

			return RemoteVars.Get<int>("cosmetic_water", id.Replace("-", string.Empty));
		}

        public override bool IsVisible()
        {
            // A limited item is shown only once it is owned.
            return !isLimited || Cosmetics.HasItem(Cosmetics.Type.Water, id);
        }
    }
}
