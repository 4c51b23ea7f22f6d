/*
 * An event promo panel tied to one cosmetic item. It reuses PanelEventPromo's event lookup and
 * timer, also resolves the item by its kind-prefixed id, and hides once the player owns the item.
 */
using UnityEngine;

namespace Water
{
	public class PanelEventCosmeticPromo : PanelEventPromo
	{
		private CosmeticItem cosmeticItem;

		public Cosmetics.Type cosmeticType;
		public string itemId;

		protected override void Init()
		{
			base.Init();

			if (cosmeticItem != null)
				return;

			switch (cosmeticType)
			{
				case Cosmetics.Type.Water:
					cosmeticItem = Cosmetics.GetWater("water-" + itemId);
					break;
				case Cosmetics.Type.Glass:
					cosmeticItem = Cosmetics.GetGlass("glass-" + itemId);
					break;
				case Cosmetics.Type.Pencil:
					cosmeticItem = Cosmetics.GetPencil("pencil-" + itemId);
					break;
			}
		}

		public override void UpdateVisibility()
		{
			Init();
			if (eventItem == null)
				return;

			// Unlike the base rule, completion of the event is not checked here; ownership of the
			// cosmetic is.
			gameObject.SetActive(eventItem.IsEventStarted() && eventItem.GetEventDuration().Ticks > 0 && Cosmetics.HasItem(cosmeticType, cosmeticItem.id) == false);
		}
	}
}
