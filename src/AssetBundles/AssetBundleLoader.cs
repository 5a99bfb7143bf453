/*
 * Loads a list of bundles one at a time through the manager, skipping any that are not yet
 * downloaded. Then it invokes the callback and starts a coroutine that waits for the skipped
 * bundles and loads them. Load and OnBundleLoaded drive each other: Load subscribes to
 * BundleLoaded and requests the bundle at position. The handler unsubscribes and advances once a
 * loaded bundle matches that name, with variants ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

namespace AssetBundles {
	public class AssetBundleLoader {
		private string[] names;
		private Action cb;

		private int position = 0;
		
		public AssetBundleLoader(string[] names, Action callback) {
			this.names = names;
			this.cb = callback;
		}

		public void Load() {
			// The callback runs as soon as the preload coroutine has been started, not after it
			// finishes.
			if (position == names.Length) {
				CoroutineRunner.ImmortalInstance.StartCoroutine(PreloadDownloadableBundles());
				cb();
				return;
			}

            CommonAssetBundleManager manager = CommonAssetBundleManager.Instance;
			// A bundle that has not been downloaded is skipped by recursing with the next
			// position. The preload coroutine picks it up later.
			if (!manager.ExistsDownloadedBundle(names[position])) {
				position += 1;
				this.Load();
				return;
			}
			manager.BundleLoaded += this.OnBundleLoaded;
			DebugConsole.Log("AssetBundleLoader::Load bundle at position " + position + " name " + names[position]);
			manager.LoadBundle(names[position]);
		}

        //Only for updated (downloaded) assetbundles
		private IEnumerator PreloadDownloadableBundles() {
			DebugConsole.Log("AssetBundleLoader::PreloadDownloadableBundles");
			CommonAssetBundleManager manager = CommonAssetBundleManager.Instance;
			for (int i = 0; i < this.names.Length; i++) {
				if (manager.IsBundleLoaded(this.names[i])) {
					continue;
				}
				var name = this.names[i];

				if (CommonAssetBundleManager.Instance.IsBundleVarianted(name)) {
					name = CommonAssetBundleManager.StripVariantName(name) + "." + CommonAssetBundleManager.Instance.ActiveVariant;
				}
				DebugConsole.Log("AssetBundleLoader::Waiting for " + name + " to be downloaded");                
				// Bundles are handled strictly in list order. A missing file is polled every 30
				// real-time seconds, so one absent bundle holds back every bundle after it.
				while (!manager.ExistsDownloadedBundle(name)) {                    
					yield return new WaitForSecondsRealtime(30.0f);                                    
				}

				DebugConsole.Log("AssetBundleLoader::Bundle " + name + " is downloaded");
				manager.LoadBundle(name);
				while (!manager.IsBundleLoaded(name)) {
					yield return new WaitForSecondsRealtime(5.0f); 
				}				
			}
			DebugConsole.Log("AssetBundleLoader::PreloadDownloadableBundles finished");

		}

		private void OnBundleLoaded(AssetBundle bundle) {
           	// Load events for bundles with other names, and null bundles, are ignored. The
           	// subscription stays in place until the expected bundle arrives.
           	if (bundle == null) return;
            CommonAssetBundleManager manager = CommonAssetBundleManager.Instance;
			if (position >= this.names.Length) {
				manager.BundleLoaded -= this.OnBundleLoaded;
				return;
			}

			if (CommonAssetBundleManager.StripVariantName(bundle.name) == CommonAssetBundleManager.StripVariantName(this.names[this.position])) {
				manager.BundleLoaded -= this.OnBundleLoaded;
				this.position += 1;
                this.Load();
			}
		}
	}
}
