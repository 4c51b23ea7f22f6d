/*
 * Base UI view for a game flow. Initialize and OnCompleted are empty hooks that subclasses
 * override. Home, Retry, Gacha and GachaBall forward to GameController or AppController and pass 1
 * to SecurePrefs.AddLong under an AppController key.
 */
using UnityEngine;
using UnityEngine.UI;
using Five;
using Water.Items;

namespace Water
{
	namespace Flows
	{
		namespace Views
		{
			public class BaseFlowView : MonoBehaviour
			{
				public virtual void Initialize()
				{
				}
				public virtual void OnCompleted()
				{
				}
				public virtual void Home()
				{
					SceneSingleton<GameController>.Instance.Home();
					SecurePrefs.AddLong(AppController.TkHomePush, 1);
				}
				public virtual void Retry()
				{
					SceneSingleton<GameController>.Instance.Retry();
				}
				public virtual void Gacha()
				{
					SecurePrefs.AddLong(AppController.TkSpinWheelPush, 1);
					// The push key is recorded on every tap, but the watch key is recorded only
					// inside the callback given to ShowRewardedAd, so the two counts can differ.
					Singleton<AppController>.Instance.ShowRewardedAd(delegate
					{
						Singleton<AppController>.Instance.NewGacha();
						SecurePrefs.AddLong(AppController.TkSpinWheelWatch, 1);
					},"result");
				}
				public virtual void GachaBall()
				{
					SecurePrefs.AddLong(AppController.TkGachaPush, 1);
					Singleton<AppController>.Instance.ShowRewardedAd(delegate
					{
						Singleton<AppController>.Instance.NewGachaBall();
						SecurePrefs.AddLong(AppController.TkGachaWatch, 1);
					},"result_gacha_ball");
				}
			}
		}
	}
}
