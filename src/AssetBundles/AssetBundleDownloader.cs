/*
 * Runs a coroutine in the background that walks the configured bundle list in order. For each
 * bundle the manager does not already have, it downloads the file into the persistent folder and
 * checks its hash. Names that contain a dot are passed on to the manager as swap operations. Start
 * begins LoadAndCacheBundles, and a variant change or a Restart call sets shouldRestart so that
 * the running pass starts again from index 0. Downloading waits until the profile has won at least
 * two levels, unless it is forced or the Downloading scene is active. The progress methods read
 * currentRequest and currentOperationIndex, which the coroutine updates while it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using FocusGroups;
using GameSettingsModule;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace AssetBundles {
	public class AssetBundleDownloader : Singleton<AssetBundleDownloader> {
		/// <summary>
		/// A request is aborted once its downloaded byte count has stayed the same for longer than
		/// this many real-time seconds.
		/// </summary>
		private const float HANG_REQUEST_TIMEOUT = 10.0f;
		private const int DOWNLOAD_BUFFER_SIZE = 1024 * 640;
		/// <summary>
		/// CurrentOperationProgress reports 0 until the estimated bundle size reaches this many
		/// bytes (128 KiB).
		/// </summary>
		private const int MIN_BUNDLE_SIZE = 1024 * 128;

		[SerializeField]
		private AssetBundleDownloadOrder downloadOrder;
		
		/// <summary>
		/// True while LoadAndCacheBundles is running. Restart uses it to choose between starting a
		/// new coroutine and flagging the running one.
		/// </summary>
		private bool isDownloading = false;
		/// <summary>
		/// Cleared at the start of each pass. It is checked after each finished request, after a
		/// failed request and at the end of a pass, and when set it makes the pass repeat from the
		/// first bundle.
		/// </summary>
		private bool shouldRestart = false;
		/// <summary>
		/// Lets WaitForCompletedLevels skip the won-levels gate. It does not affect
		/// PauseDownloadIfNeeded.
		/// </summary>
		private bool shouldDownloadForced = false;
		
		/// <summary>
		/// The request that is currently in flight. It is null between downloads, and it is also
		/// set to null once the request has been handed to a swap operation.
		/// </summary>
		private UnityWebRequest currentRequest = null;
		/// <summary>
		/// The index into downloadOrder.assetBundles that is being processed. It is set to the
		/// array length after a completed pass.
		/// </summary>
		private int currentOperationIndex;
		/// <summary>
		/// The largest total-size estimate seen for the current request. It is reset to 0 for each
		/// bundle.
		/// </summary>
		private float currentOperationTotal = 0.0f;

		/// <summary>
		/// Takes effect only while WaitForCompletedLevels is still waiting; it checks the flag on
		/// each of its 5-second polls.
		/// </summary>
		public void ForceDownload() {
			this.shouldDownloadForced = true;
		}

		// Use this for initialization
		void Start () {
			this.currentOperationIndex = 0;
			// Downloading is forced when the build settings flag for the chosen variant is set,
			// either "hd" or "md".
			if (CustomBuildSettings.Instance.forceHDBundlesDownload && AssetBundleChooser.Instance.ChosenVariant == "hd") {
				this.shouldDownloadForced = true;
			}
			if (CustomBuildSettings.Instance.forceMDBundlesDownload && AssetBundleChooser.Instance.ChosenVariant == "md")
			{
				this.shouldDownloadForced = true;
			}
			StartCoroutine(LoadAndCacheBundles());
			CommonAssetBundleManager manager = CommonAssetBundleManager.Instance;
			// Any change of the active variant restarts the download pass so that bundles of the
			// new variant are fetched.
			manager.ActiveVariantChanged += this.OnActiveVariantChanged;
		}

		/// <summary>
		/// If a pass is already running, only the flag is set, and that pass starts over at its
		/// next shouldRestart check. Otherwise a new coroutine is started.
		/// </summary>
		public void Restart() {
			if (!this.isDownloading) {
				StartCoroutine(LoadAndCacheBundles());	
			} else {
				this.shouldRestart = true;
			}
		}

		private void OnActiveVariantChanged(string oldVariant, string newVariant) {
			Restart();
		}

		/// <summary>
		/// Waits for the level gate, then makes passes over the order list until a pass finishes
		/// without a restart request. After that it clears Unity's cache and deletes stale bundle
		/// files.
		/// </summary>
		private IEnumerator LoadAndCacheBundles () {
			this.isDownloading = true;
			
			yield return WaitForCompletedLevels();
			
			CommonAssetBundleManager manager = CommonAssetBundleManager.Instance;
			this.currentOperationTotal = 0.0f;
			
			do {
				this.shouldRestart = false;
				for (int i = 0; i < this.downloadOrder.assetBundles.Length; i++) {
					yield return this.PauseDownloadIfNeeded();
					this.currentOperationIndex = i;
					this.currentOperationTotal = 0.0f;
					var name = this.downloadOrder.assetBundles[i];
					// A name that StripVariantName changes is treated as varianted and is rebuilt
					// from its stripped name, a dot and the manager's active variant.
					if (name != CommonAssetBundleManager.StripVariantName(name)) {
						name = CommonAssetBundleManager.StripVariantName(name) + "." + manager.ActiveVariant;
					}
					if (!manager.ExistsDownloadedBundle(name)) {
						var url = manager.GetBundleUrl(name);
						// The on-disk name is the bundle name, '_' and the hash. This is the same
						// shape as AssetBundlesMap's fullName, which RemoveUnusedBundles uses to
						// decide which files to keep.
						string path = CommonAssetBundleManager.PersistentBundleFolder + name + '_' + manager.GetBundleHash(name);
						var crc = manager.GetBundleCrc(name);
						DebugConsole.Log("Downloading bundle: " + name + " from url " + url);
						currentRequest = UnityWebRequest.Get(url);
						this.currentOperationTotal = 0;
						// DownloadHandlerFile writes the response straight to the path, using a
						// preallocated 640 KiB buffer.
						currentRequest.downloadHandler = new DownloadHandlerFile(path, new byte[AssetBundleDownloader.DOWNLOAD_BUFFER_SIZE]);
						currentRequest.SendWebRequest();
						// Aborts only when downloadedBytes has not changed for more than 10 s.
						var bytes = currentRequest.downloadedBytes;
						var time = Time.realtimeSinceStartup;
						var aborted = false;
						// The stall timer restarts whenever the byte count changes. A download
						// that sits at, for example, 50,000 bytes for more than 10 seconds is
						// aborted, while a slow download that keeps moving is not.
						while (!currentRequest.isDone) {
							yield return null;
							if (currentRequest.downloadedBytes == bytes &&
								Time.realtimeSinceStartup - time > AssetBundleDownloader.HANG_REQUEST_TIMEOUT) {
								DebugConsole.Log("Aborting request due to timeout, downloaded " + currentRequest.downloadedBytes, LogType.Error);
								currentRequest.Abort();
								aborted = true;
								break;
							}

							if (bytes != currentRequest.downloadedBytes) {
								bytes = currentRequest.downloadedBytes;
								time = Time.realtimeSinceStartup;
							}
						}

						// Leaving the for loop here goes to the end-of-pass check, which repeats
						// the pass from index 0 with the new variant.
						if (this.shouldRestart) {
							break;
						}
						// An abort, a network error or any status other than 200 retries the same
						// bundle. After a one-frame chance to restart and a one-second wait, i is
						// decremented so that the loop's i++ lands on the same index again. There
						// is no retry limit.
						if (aborted || currentRequest.isNetworkError || currentRequest.responseCode != 200) {
							DebugConsole.Log("Error downloading " + name +
							                 " responseCode = " + currentRequest.responseCode + " error " + currentRequest.error);
							this.currentRequest.Dispose();
							this.currentRequest = null;
							yield return null;
							if (this.shouldRestart) {
								break;
							}
							yield return new WaitForSeconds(1.0f);
							i -= 1;
						} else {
							DebugConsole.Log("Downloaded bundle " + name);
							DownloadHandlerFile handler = this.currentRequest.downloadHandler as DownloadHandlerFile;
							if (handler.GetHash() != crc) {
								DebugConsole.Log("Error in CRC: downloaded has " + handler.GetHash() + " expected " + crc);
							}
							// On a hash mismatch the written file is deleted and the same index is
							// retried after one second. A failure to delete is logged and does not
							// stop the retry.
							if (handler == null || handler.GetHash() != crc) {
								DebugConsole.Log("Downloaded " + currentRequest.downloadedBytes + " bytes, will repeat download");
								try {
									File.Delete(path);
								} catch (Exception e) {
									DebugConsole.Log("Unable to delete wrong downloaded bundle");
									DebugConsole.Log(e, false, null, LogType.Exception);
								}

								currentRequest.Dispose();
								this.currentRequest = null;
								yield return new WaitForSeconds(1.0f);
								i -= 1;
								continue;
							}
							// Names without a dot are finished once their file is on disk, so the
							// request is simply disposed.
							if (name.IndexOf('.') == -1) {
								this.currentRequest.Dispose();
								this.currentRequest = null;
								continue;
							}
							// The swap operation takes over the request. currentRequest is cleared
							// first so that this class does not dispose it, and the progress
							// methods then report 0.
							AssetBundleSwapOperation op = new AssetBundleSwapOperation();
							op.request = this.currentRequest;
							op.bundleName = name;
							this.currentRequest = null;
							manager.AddSwapOperation(op);
						}
					}
				}
				
				if (!this.shouldRestart) {
					// Setting the index to the array length makes CompletedOperations report every
					// bundle as done, and makes NumOperationsUpTo find nothing left.
					this.currentOperationIndex = this.downloadOrder.assetBundles.Length;
					break;
				}
			} while (true);
			// This clears Unity's built-in bundle cache. The bundle files in the persistent folder
			// are handled separately by RemoveUnusedBundles.
			Caching.ClearCache();
			
			this.isDownloading = false;
			RemoveUnusedBundles();
			// End of coroutine
		}

		/// <summary>
		/// Does nothing if the profile controller is missing or its model is not loaded. Otherwise,
		/// while fewer than two levels are won, it waits frame by frame as long as the active scene
		/// maps to Lobby, Cafe or InGame, and ends the pause in any other scene. A scene name that
		/// SceneGameSettings does not know maps to Preloader, so it does not pause.
		/// </summary>
		private IEnumerator PauseDownloadIfNeeded() {
			var profileController = Singleton<Assets.scripts.Controllers.UserProfileControllers.UserProfileController>.Instance;
			if (profileController == null) yield break;
			if (!profileController.UserProfile.ModelLoaded) yield break;
			
			while (profileController.UserProfile.MaximalWonLevel < 2) {
				if (SceneGameSettings.Instance[SceneManager.GetActiveScene().name] != GameSettingsModule.GameScenes.Lobby
				    && SceneGameSettings.Instance[SceneManager.GetActiveScene().name] != GameSettingsModule.GameScenes.Cafe
				    && SceneGameSettings.Instance[SceneManager.GetActiveScene().name] != GameSettingsModule.GameScenes.InGame) {
					yield break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Waits one frame, then returns at once if downloading is forced. Otherwise it waits for
		/// the profile controller and its loaded model, then polls every 5 seconds until two levels
		/// are won, the Downloading scene is active, or downloading is forced.
		/// </summary>
		private IEnumerator WaitForCompletedLevels() {
			yield return null;
			if (shouldDownloadForced) {
				yield break;
			}
			var profileController = Singleton<Assets.scripts.Controllers.UserProfileControllers.UserProfileController>.Instance;
			while (profileController == null) {
				yield return null;
				profileController = Singleton<Assets.scripts.Controllers.UserProfileControllers.UserProfileController>.Instance;
			}

			while (!profileController.UserProfile.ModelLoaded) yield return null;
			while (profileController.UserProfile.MaximalWonLevel < 2) {
				if (SceneGameSettings.Instance[SceneManager.GetActiveScene().name] == GameSettingsModule.GameScenes.Downloading ||
				    this.shouldDownloadForced) {
					yield break;
				}
				yield return new WaitForSeconds(5.0f);
			}
		}

		/// <summary>
		/// Deletes every file in the persistent folder whose name is not in the build settings'
		/// FullNamesSet. This includes files for other variants and for older hashes.
		/// </summary>
		private void RemoveUnusedBundles() {
			if (!System.IO.Directory.Exists(CommonAssetBundleManager.PersistentBundleFolder)) {
				return;
			}
			DirectoryInfo info = new DirectoryInfo(CommonAssetBundleManager.PersistentBundleFolder);
			FileInfo[] fileInfo = info.GetFiles("*.*");
			HashSet<string> set = CustomBuildSettings.Instance.bundlesSources.FullNamesSet;
			for (int i = 0; i < fileInfo.Length; i++) {
				if (!set.Contains(fileInfo[i].Name)) {
					fileInfo[i].Delete();
				}
			}
		}

		/// <summary>
		/// Returns the bytes downloaded so far, measured against the estimated total. For example,
		/// an estimate of 1,000,000 bytes at progress 0.4 gives 400,000. It returns 0 when there is
		/// no request or the estimate is below 131,072 bytes.
		/// </summary>
		public float CurrentOperationProgress() {
			if (this.currentRequest == null) {
				return 0.0f;
			}
			float total = CurrentOperationTotal();
			if (total < MIN_BUNDLE_SIZE) {
				return 0.0f;
			}
			return total * this.currentRequest.downloadProgress;
		}

		/// <summary>
		/// Estimates the total size as downloadedBytes divided by downloadProgress; for example,
		/// 300,000 bytes at progress 0.25 gives 1,200,000. Near-zero progress returns 0 so that no
		/// division by zero happens, and the running maximum keeps the estimate from shrinking
		/// during one bundle.
		/// </summary>
		public float CurrentOperationTotal() {
			if (this.currentRequest == null) {
				return 0.0f;
			}

			if (Mathf.Abs(this.currentRequest.downloadProgress) < 0.00001f) {
				return 0.0f;
			}
			currentOperationTotal = Mathf.Max(currentOperationTotal,
				(float)this.currentRequest.downloadedBytes / this.currentRequest.downloadProgress);
			return currentOperationTotal;
		}

		/// <summary>
		/// Returns the number of order entries already passed. It returns the full count when no
		/// pass is running.
		/// </summary>
		public int CompletedOperations() {
			if (!this.isDownloading) {
				return this.downloadOrder.assetBundles.Length;
			}
			return this.currentOperationIndex;
		}

		/// <summary>
		/// Counts the positions from the current index up to and including the first entry whose
		/// stripped name matches. For example, a current index of 2 and a match at index 4 gives 3.
		/// It returns 0 for an empty name, for a bundle that is already downloaded, or when there
		/// is no match at or after the current index.
		/// </summary>
		public int NumOperationsUpTo(string bundleName) {
			if (bundleName == string.Empty || CommonAssetBundleManager.Instance.ExistsDownloadedBundle(bundleName)) {
				return 0;
			}

			int numOps = 0;
			for (int i = this.currentOperationIndex; i < this.downloadOrder.assetBundles.Length; i++) { 
				numOps++;
				if (CommonAssetBundleManager.StripVariantName(bundleName) == 
				    CommonAssetBundleManager.StripVariantName(this.downloadOrder.assetBundles[i])) {
					return numOps;
				}
			}
			return 0;
		}
	}
}
