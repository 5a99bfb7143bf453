/*
 * Connects a Loader to optional progress-bar, label and error-label widgets. Start subscribes to
 * the loader's progress, success and failure events, then calls init and load. Each private
 * handler forwards to a protected virtual method, so subclasses can override the reaction while
 * the subscription plumbing stays here. Success and failure both unsubscribe from the loader.
 */
using UnityEngine;

namespace Assets.Scripts.gameModules
{
    public class LoaderView : MonoBehaviour
    {
        public Loader _loader;
        public UIProgressBar _loadingProgresBar;
        public UILabel _loadingProgressLabel;
        /// <summary>
        /// Format string whose {0} receives the rounded percentage; if it is null or empty, the
        /// label is never updated.
        /// </summary>
        public string _loadingProgressLabelStr;
        public UILabel _errorLabel;

        /// <summary>
        /// Called in Start before init and load, so that events raised during those calls reach
        /// this view.
        /// </summary>
        private void subscribeOnLoaderEvents(Loader loader)
        {
            loader.progressLoadingEventHandler += onProgressLoadingEvent;
            loader.successLoadingEventHandler += onSuccessLoadingEvent;
            loader.failedLoadingEventHandler += onFailedLoadingEvent;
        }

        private void unsubscribeOnLoaderEvents(Loader loader)
        {
            loader.progressLoadingEventHandler -= onProgressLoadingEvent;
            loader.successLoadingEventHandler -= onSuccessLoadingEvent;
            loader.failedLoadingEventHandler -= onFailedLoadingEvent;
        }

        private void onProgressLoadingEvent(float progress)
        {
            onProgressLoading(progress);
        }

        private void onSuccessLoadingEvent()
        {
            onSuccessLoading();
        }

        private void onFailedLoadingEvent(string errorMsg)
        {
            onFailedLoading(errorMsg);
        }

        protected virtual void Start()
        {
            subscribeOnLoaderEvents(_loader);
            _loader.init();
            _loader.load();
        }

        protected virtual void onProgressLoading(float progress)
        {
            // The bar only moves forward: a progress value at or below the current bar value is
            // ignored.
            if (_loadingProgresBar != null && progress > _loadingProgresBar.value)
            {
                _loadingProgresBar.value = progress;
            }

            if (_loadingProgressLabel != null && _loadingProgresBar != null && !string.IsNullOrEmpty(_loadingProgressLabelStr))
            {
                // The label shows the bar's value, not the raw argument; e.g. a bar value of 0.456
                // becomes 45.6, which rounds to 46.
                double progresPercent = System.Math.Round(_loadingProgresBar.value * 100f, 0);
                _loadingProgressLabel.text = string.Format(_loadingProgressLabelStr, progresPercent);
            }
        }

        protected virtual void onSuccessLoading()
        {
            unsubscribeOnLoaderEvents(_loader);

        }

        protected virtual void onFailedLoading(string errorMsg)
        {
            // Unsubscribing first means later events from this loader no longer reach the view.
            unsubscribeOnLoaderEvents(_loader);
            if (!string.IsNullOrEmpty(errorMsg))
                Debug.LogError(errorMsg);

            // Falls back to the literal "error" when no message was given.
            if (_errorLabel != null)
            {
                //установить текст Error
                _errorLabel.text = !string.IsNullOrEmpty(errorMsg) ? errorMsg : "error";

            }
        }
    }
}
