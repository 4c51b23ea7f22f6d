/*
 * Shows a remote avatar in a RawImage, using the shared WebRequest singleton. A static cache keeps
 * up to 25 textures, and the oldest that no active avatar shows is destroyed first. A second static
 * map records URLs whose response was JSON that points to the real image. Setting Url aborts the
 * previous request and shows DefaultTexture. The load then runs when the object is active, or comes
 * from the cache when it isn't. OnEnable loads only while DefaultTexture is showing, which
 * OnDisable restores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Five.MiniJSON;

namespace Five
{
	public sealed class WebAvatar : MonoBehaviour
	{
		private static int MaxCacheAllowed = 25;
		private static List<string> cacheList = new List<string>();
		private static Dictionary<string, Texture2D> cacheDict = new Dictionary<string, Texture2D>();
		private static Dictionary<string, string> redirectCacheDict = new Dictionary<string, string>();
        public static Texture2D DefaultTexture = null;

		private string url;

		public RawImage image;

		public string Url
		{
			get
			{
				return url;
			}
			set
			{
				// Setting the same URL again keeps the current texture and any request already
				// running.
				if (url == value)
				{
					return;
				}

				if (!string.IsNullOrEmpty(url))
				{
					Singleton<WebRequest>.Instance.Abort(url);
				}

				url = value;

				if (string.IsNullOrEmpty(url))
				{
					image.texture = DefaultTexture;
					return;
				}

				image.texture = DefaultTexture;

				if (gameObject.activeInHierarchy)
				{
					OnEnable();
				}
				else
				{
					if (cacheDict.ContainsKey(url))
					{
						image.texture = cacheDict[url];
					}
				}
			}
		}

		private void OnEnable()
		{
			// A texture other than the default means the avatar is already loaded, so enabling it
			// again skips the request.
			if (image.texture == DefaultTexture)
			{
				Load();
			}
		}

		private void OnDisable()
		{
			if (string.IsNullOrEmpty(url))
			{
				return;
			}
			
			image.texture = DefaultTexture;
		}

		private void OnDestroy()
		{
			OnDisable();
		}

		private void Load()
		{
			if (string.IsNullOrEmpty(url))
			{
				return;
			}

			if (cacheDict.ContainsKey(url))
			{
				image.texture = cacheDict[url];
			}
			else if (redirectCacheDict.ContainsKey(url))
			{
				// The redirect target replaces url directly, without going through the setter, and
				// Load runs again with it.
				url = redirectCacheDict[url];

				Load();
			}
			else
			{
				// The URL and GameObject are captured because the callback can run after url
				// changes or after this object is destroyed. A destroyed Unity object compares
				// equal to null.
				var currentUrl = url;
				var go = gameObject;

				Singleton<WebRequest>.Instance.Send(url, result => {
					if (result.IsSuccess)
					{
						if (result.www.responseHeaders["Content-Type"].StartsWith("image/"))
						{
							// LoadImageIntoTexture resizes the texture to the real image size, so
							// 128x128 is only a starting size. A URL cached meanwhile by another load
							// keeps its one texture.
							var texture = cacheDict.ContainsKey(currentUrl) ? cacheDict[currentUrl] : new Texture2D(128, 128, TextureFormat.RGB24, false);
							result.www.LoadImageIntoTexture(texture);
							
							if (go != null)
							{
								image.texture = texture;
							}

							if (!cacheDict.ContainsKey(currentUrl))
							{
								cacheList.Add(currentUrl);
							}

							cacheDict[currentUrl] = texture;

							// Eviction is first in, first out. With 25 entries cached, a 26th load
							// removes and destroys the texture of the earliest URL that no active
							// avatar shows.
							var avatars = FindObjectsOfType<WebAvatar>();
							while (cacheList.Count > MaxCacheAllowed)
							{
								var removeKey = cacheList.Find(key => !Array.Exists(avatars, avatar => avatar.image.texture == cacheDict[key]));

								if (removeKey == null)
								{
									break;
								}

								cacheList.Remove(removeKey);
								DestroyImmediate(cacheDict[removeKey]);
								cacheDict.Remove(removeKey);
							}
						}
						else
						{
							// A response that isn't an image is read as JSON holding data.url.
							// Backslashes are removed, the URL is escaped, and assigning it to Url
							// loads it.
							var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
							var element = dict["data"] as Dictionary<string, object>;
							var realUrl = Uri.EscapeUriString((element["url"] as string).Replace("\\", string.Empty));

							redirectCacheDict[currentUrl] = realUrl;

							if (go != null)
							{
								Url = realUrl;
							}
						}
					}
				});
			}
		}
	}
}
