using UnityEngine;
using System.Collections;
using Assets.modules.ServerApi;
using Assets.Modules.utils;
using Assets.modules.utils.Json;
using System;

namespace Assets.modules.ServerApi
{
	public abstract class BaseUpdateFileApi : BaseServerApi, IUpdateFileApi
	{
		public BaseUpdateFileApi(string hostUrl)
			:base(hostUrl)
		{}

		public void DownloadTextFile(string fileUrl, Action<string> successCallback, Action<ServerApiError> failCallback)
		{
			CoroutineRunner instance = CoroutineRunner.Instance;
			// The runner must survive scene loads so the download coroutine is not cut off midway.
			// The runner is shared, so the coroutine leaves it alive once it finishes.
			GameObject.DontDestroyOnLoad(instance);
			instance.RunCoroutine(BeginDownloadFile(fileUrl,
			                                   successCallback,
			                                   failCallback,
			                                   www=>www.text,
				instance));
		}

		public void DownloadBinaryFile(string fileUrl, Action<byte[]> successCallback, Action<ServerApiError> failCallback)
		{
			CoroutineRunner immortalObject = CoroutineRunner.Instance;
			GameObject.DontDestroyOnLoad(immortalObject);
			CoroutineRunner.Instance.RunCoroutine(BeginDownloadFile(fileUrl,
			                                   successCallback,
			                                   failCallback,
			                                   www=>www.bytes,
				immortalObject));
		}

		public abstract void DownloadMetafile(string fileName,
		                                      Action<JSONNode> successCallback,
		                                      Action<ServerApiError> failCallback);

		/// <summary>
		/// Generic over the result type so text and binary downloads share one path. The coroutine
		/// always ends by disposing the request, whether the download succeeded or failed.
		/// </summary>
		private IEnumerator BeginDownloadFile<T>(string fileUrl,
	                                               Action<T> OnSuccess,
	                                               Action<ServerApiError> OnFail,
	                                               Func<WWW, T> getAnswerFunction,
		CoroutineRunner coroutineRunner)
		{
			WWW www = new WWW(fileUrl);
			yield return www;
			// An empty or null error string means the transfer completed.
			if (string.IsNullOrEmpty(www.error))
			{
				T result = getAnswerFunction(www);
				// A null extracted result is treated as an empty file and reported through OnFail,
				// with an empty error text.
				if (result != null)
				{
					OnSuccess(result);
				}
				else
				{
					Debug.LogWarning(string.Format("empty file! file url:{0}", fileUrl));
					OnFail(new ServerApiError(string.Empty, string.Empty));
				}
			}
			else
			{
				Debug.LogWarning(www.error);
				OnFail(new ServerApiError(www.error, string.Empty));
			}

			// Runs after either callback, so a callback that throws skips this cleanup.
			www.Dispose();
		}
	}
}
