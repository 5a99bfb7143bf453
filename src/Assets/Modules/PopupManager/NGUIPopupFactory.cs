/*
 * Creates NGUI popups. CreatePopup starts a coroutine that loads the prefab through the
 * overridable LoadAsset, waits out any remaining instantiate delay, adds the prefab as a child of
 * the given parent and hands its Popup component to the success callback. Each failing step logs
 * an error and passes the prefab name to the failure callback instead. Created popups are counted
 * and watched through their DestroyedEvent. When the count falls to zero, a delayed coroutine is
 * started, replacing any one still pending.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Assets.modules.PopupManager
{
    public class NGUIPopupFactory : AbstractPopupFactory
    {
        [SerializeField]
        private float resourceUnloadingDelay = 1f;
        

        private int popupCount;
        private bool isQuitting;
        private IEnumerator UnloadAssetsEnumerator;

        public override void CreatePopup(string popupPrefabName, Transform parent, Action<Popup> onPopupSuccessCreatedCallback, Action<string> onPopupFailedCreatedCallback, float instantiateDelay)
        {
           StartCoroutine(LoadPopup(popupPrefabName, parent, onPopupSuccessCreatedCallback, onPopupFailedCreatedCallback, instantiateDelay)); 
        }
        private IEnumerator LoadPopup(string popupPrefabName, Transform parent, Action<Popup> onPopupSuccessCreatedCallback, Action<string> onPopupFailedCreatedCallback, float instantiateDelay)
        {
            // The captured scene name lets later checks drop a popup whose scene changed while it
            // loaded or waited. It is compared after loading, after the delay and after
            // instantiation.
            string startLevel = SceneManager.GetActiveScene().name;
            float startLoadTimeStamp = Time.unscaledTime;

            // Startt loading poup prefab
            CoroutineWithData cd = new CoroutineWithData(this, LoadAsset(popupPrefabName));
            // CoroutineWithData runs LoadAsset on this component, and its result is read once that
            // coroutine finishes.
            yield return cd.coroutine;

            if (startLevel != SceneManager.GetActiveScene().name)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"startLevel != Application.loadedLevel");
                yield break;
            }

            if (cd.result == null)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"can not load popup prefab {popupPrefabName}");
                yield break;
            }

            yield return null;//it helps fix strange rare bug

            GameObject popupPrefab = cd.result as GameObject;
            

            // A null result and a result that is not a GameObject are reported with different
            // messages.
            if (popupPrefab == null)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"loaded object is not GameObject {popupPrefabName}");
                yield break;
            }                


            // if we still need to somekind of delay, add it
            float passedTime = Time.unscaledTime - startLoadTimeStamp;
            // The delay counts from the request, not from the end of loading. With
            // instantiateDelay 0.5 and a 0.2 s load it waits 0.3 s; a load longer than the delay
            // adds no wait. Real time is used, so Time.timeScale does not stretch the wait.
            if ((instantiateDelay - passedTime) > 0f) yield return new WaitForSecondsRealtime(instantiateDelay - passedTime);

            if (startLevel != SceneManager.GetActiveScene().name)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"startLevel != Application.loadedLevel");
                yield break;
            }
            GameObject popupGO = NGUITools.AddChild(parent.gameObject, popupPrefab);

            

            if (popupGO == null)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"can not instantiate popup object {popupPrefabName}");
                yield break;
            }

            Popup popup = popupGO.GetComponent<Popup>();
            if (popup == null)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"instantiated object has not Popup script {popupPrefabName}");
                yield break;
            }

            if (startLevel != SceneManager.GetActiveScene().name)
            {
                OnPopupFailedCreated(onPopupFailedCreatedCallback, popupPrefabName, $"startLevel != Application.loadedLevel");
                yield break;
            }

            // Only popups that pass every check are counted and watched, so the count matches the
            // DestroyedEvent subscriptions.
            popup.DestroyedEvent += this.OnPopupDestroyedEvent;
            OnPopupSuccessCreated(onPopupSuccessCreatedCallback, popup);
        }

        protected virtual IEnumerator LoadAsset(string popupPrefabName)
        {
            // Yields the request so the caller waits for Resources.LoadAsync, then yields the
            // asset as the final value; a missing resource gives a null asset.
            ResourceRequest popupPrefabLoadingRequest = Resources.LoadAsync(popupPrefabName);   
            yield return popupPrefabLoadingRequest;
            
            yield return popupPrefabLoadingRequest.asset;
        }

        private void OnPopupSuccessCreated(Action<Popup> onPopupSuccessCreatedCallback, Popup popup)
        {
            popupCount++;

            if (onPopupSuccessCreatedCallback != null)
            {
                onPopupSuccessCreatedCallback(popup);
            }
        }

        private void OnPopupFailedCreated(Action<string> onPopupFailedCreatedCallback, string popupPrefabName, string errorMsg)
        {
            if (!string.IsNullOrEmpty(errorMsg)) Debug.LogError(errorMsg);

            if (onPopupFailedCreatedCallback != null)
            {
                onPopupFailedCreatedCallback(popupPrefabName);
            }
        }

        private void OnPopupDestroyedEvent(Popup sender)
        {
            OnPopupClosed(sender);
        }

        private void OnApplicationQuit()
        {
            // Zeroing the count and setting the flag keep popups destroyed during quit from
            // starting the delayed coroutine.
            popupCount = 0;
            isQuitting = true;
        }

        private void OnPopupClosed(Popup popup)
        {
            popup.DestroyedEvent -= this.OnPopupDestroyedEvent;

            popupCount--;

            // The less-or-equal test also covers values below zero, such as after the quit reset.
            if (popupCount <= 0 && !isQuitting)
            {
                // Stopping the pending coroutine first keeps only one running, so the delay
                // restarts from the latest close.
                if (UnloadAssetsEnumerator != null)
                    StopCoroutine(UnloadAssetsEnumerator);

                UnloadAssetsEnumerator = UnloadAssets();
                StartCoroutine(UnloadAssetsEnumerator);
            }
        }

        /// <summary>
        /// Waits one frame, then resourceUnloadingDelay seconds of scaled time, then clears the
        /// stored enumerator to mark that none is pending.
        /// </summary>
        private IEnumerator UnloadAssets()
        {
            yield return null;

            if (resourceUnloadingDelay > 0f)
            {
                yield return new WaitForSeconds(resourceUnloadingDelay);
            }

            UnloadAssetsEnumerator = null;
        }
    }
}
