/*
 * Sends GET or form POST requests from one coroutine per URL and records each coroutine under that
 * URL so it can be aborted. The coroutine polls the WWW until it finishes or 10 seconds of scaled
 * time pass, then calls the callback with a Result. It then disposes the WWW and removes the
 * entry. Relative URLs get host in front, and customHeaders go with every request.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Five.MiniJSON;
using Ionic.Zlib;

namespace Five
{
	public sealed class WebRequest : Singleton<WebRequest>
	{
		public struct Result
	    {
	        internal string error;
	        private string finalText;
	        private bool checkCompressed;

	    	public WWW www;

	        public byte[] Bytes
	        {
	            get
	            {
	                return www.bytes;
	            }
	        }

	        public string Text
	        {
	            get
	            {
	                if (!checkCompressed)
	                {
	                    try
	                    {
							using (MemoryStream mem = new MemoryStream(www.bytes))
							{
								using (GZipStream gz = new GZipStream(mem, CompressionMode.Decompress))
								{
									using (StreamReader reader = new StreamReader(gz, Encoding.UTF8))
									{
										finalText = reader.ReadToEnd();
									}
								}
							}
	                    }
	                    catch (ZlibException e)
	                    {
	                        Debug.LogWarning(e.Message);

	                        finalText = www.text;
	                    }

	                    checkCompressed = true;
	                }

	                return finalText;
	            }
	        }

	        public Dictionary<string, object> Dictionary
	        {
	            get
	            {
	                return Json.Deserialize(Text) as Dictionary<string, object>;
	            }
	        }

	        public string Error
	        {
	            get
	            {
	                // An explicit error, such as "timeout", takes priority over the WWW's own
	                // error.
	                if (!string.IsNullOrEmpty(error)) return error;
	                if (www == null) return string.Empty;
	                return www.error;
	            }
		    }

	        public bool IsSuccess
	        {
	            get
	            {
	            	return string.IsNullOrEmpty(error) && string.IsNullOrEmpty(www.error);
	            }
	        }
	    }

		public const int Timeout = 10;

		public string host;
		public Dictionary<string, string> customHeaders;

		private Dictionary<string, Coroutine> coroutineDict =  new Dictionary<string, Coroutine>();

		public void Send(string url, System.Action<Result> callback)
		{
			// A second send to the same URL overwrites the entry, so Abort then stops only the
			// newest request.
			coroutineDict[url] = StartCoroutine(SendCoroutine(url, new WWW(url.StartsWith("http") ? url : host + url, null, customHeaders), callback));
		}

		public void Send(string url, WWWForm form, System.Action<Result> callback)
		{
			coroutineDict[url] = StartCoroutine(SendCoroutine(url, new WWW(url.StartsWith("http") ? url : host + url, form.data, customHeaders), callback));
		}

		public void Abort(string url)
		{
			if (coroutineDict.ContainsKey(url))
			{
				var coroutine = coroutineDict[url];

				// A stopped coroutine never calls its callback.
				StopCoroutine(coroutine);

				coroutineDict.Remove(url);

				Debug.Log("WebRequest.Abort: " + url);
			}
		}

		public void AbortAllRequests()
		{
			foreach (var pair in coroutineDict)
			{
				StopCoroutine(pair.Value);
			}

			coroutineDict.Clear();
		}

		IEnumerator SendCoroutine(string url, WWW www, System.Action<Result> callback)
		{
			var timeout = false;
			var timebase = Time.time;
        	var errMsg =  string.Empty;

			while (!www.isDone)
            {
            	// Time.time is scaled, so while Time.timeScale is zero this limit is never
            	// reached.
            	if (Time.time - timebase > Timeout)
            	{
					timeout = true;
					break;
				}

                yield return null;
            }

            if (timeout)
            {
				errMsg = "timeout";
			}

			// A WWW error replaces "timeout" when both are present.
			if (!string.IsNullOrEmpty(www.error))
			{
				errMsg = www.error;
			}

			// The WWW is disposed right after the callback returns, so the callback must read Text
			// or Bytes before it finishes.
			callback(new Result()
				{
					www = www,
					error = errMsg
				});

			www.Dispose();
			www = null;
			callback = null;

			coroutineDict.Remove(url);
		}
	}
}
