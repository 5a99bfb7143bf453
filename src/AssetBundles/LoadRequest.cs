/*
 * Wraps either a pending Unity async load or an object already in hand, so callers read one Asset
 * property however the object was obtained.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Modules.utils.singletone;

namespace AssetBundles
{
	public class LoadRequest
	{
		AsyncOperation request;
		Object asset;
	
		public LoadRequest(AsyncOperation r)
		{
			request = r; asset = null;
		}
	
		public LoadRequest(Object o)
		{
			asset = o;
		}
	
		public AsyncOperation Operation { get => request;}
		public Object Asset
		{
			get
			{
				if (asset != null) return asset;
				if (request == null) return null;
			
				// Any operation that is not an AssetBundleRequest is cast to ResourceRequest, so
				// other operation types throw here.
				return request is AssetBundleRequest ? ((AssetBundleRequest)request).asset : ((ResourceRequest)request).asset;
			}
		}
	}
}
