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
					SecurePrefs.AddLong("tracker_home_push", 1);
				}
				public virtual void Retry()
				{
					SceneSingleton<GameController>.Instance.Retry();
				}
				public virtual void Gacha()
				{
					SecurePrefs.AddLong("tracker_spinwheel_push", 1);
					Singleton<AppController>.Instance.ShowRewardedAd(delegate
					{
						Singleton<AppController>.Instance.NewGacha();
						SecurePrefs.AddLong("tracker_spinwheel_watch", 1);
					},"result");
				}
				public virtual void GachaBall()
				{
					SecurePrefs.AddLong("tracker_gacha_push", 1);
					Singleton<AppController>.Instance.ShowRewardedAd(delegate
					{
						Singleton<AppController>.Instance.NewGachaBall();
						SecurePrefs.AddLong("tracker_gacha_watch", 1);
					},"result_gacha_ball");
				}
			}
		}
	}
}
