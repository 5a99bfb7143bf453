/*
 * Saves changed models through the scene's EditorGEManager and covers the GUI with a locker object
 * until the save callback arrives. The callback counts a null or empty message as success and
 * shows "success" or "fail" for two real-time seconds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class ModelsSaverWidget : MonoBehaviour
    {
        [SerializeField]
        private GameObject guiLocker;

        [SerializeField]
        private UILabel saveResultLabel;

        private System.Collections.IEnumerator hideSaveResultLabelEnumerator;

        public void _OnSaveButtonClick()
        {
            SaveModels();
        }

        private void SaveModels()
        {
            EditorGEManager editorManager = GameObject.FindObjectOfType<EditorGEManager>();
            LockGui();
            editorManager.SaveChangedModels(OnSavingComplete);
        }

        private void OnSavingComplete(string msg)
        {
            UpdateSaveResultLabel(string.IsNullOrEmpty(msg));
            UnlockGui();
        }

        private void LockGui()
        {
            guiLocker.SetActive(true);
        }

        private void UnlockGui()
        {
            guiLocker.SetActive(false);
        }

        private void UpdateSaveResultLabel(bool isSuccess)
        {
            saveResultLabel.text = isSuccess ? "success" : "fail";
            saveResultLabel.color = isSuccess ? Color.green : Color.red;
            saveResultLabel.enabled = true;

            // Stopping the previous hide coroutine lets a second result stay visible for its full
            // two seconds instead of vanishing when the first timer ends.
            if (hideSaveResultLabelEnumerator != null)
            {
                StopCoroutine(hideSaveResultLabelEnumerator);
            }
            hideSaveResultLabelEnumerator = HideSaveResultLabel();
            StartCoroutine(hideSaveResultLabelEnumerator);
        }

        private System.Collections.IEnumerator HideSaveResultLabel()
        {
            // Unscaled wait, so the delay holds even when Time.timeScale is changed.
            yield return new WaitForSecondsRealtime(2);
            saveResultLabel.enabled = false;
            // Clearing the field tells UpdateSaveResultLabel that there is no running hide to
            // stop.
            hideSaveResultLabelEnumerator = null;
        }
    }
}
