/*
 * Shows only the listed object whose language matches the current localization language, falling
 * back to the default language when none matches. At start every listed object is hidden first,
 * and the callbacks run only when one of them was shown.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.JewelBay.Helpers;
using UnityEngine;

namespace Assets.scripts.JewelBay.Components
{
    public class LocalizationToggle : MonoBehaviour
    {
        [SerializeField]
        private SystemLanguage _defaultLanguage;

        [Header("Callbacks")]
        [SerializeField]
        protected List<EventDelegate> OnToggleActions = new List<EventDelegate>();

        [SerializeField]
        private List<LocalizedObject> _localizedObjects = new List<LocalizedObject>();

        private void Start()
        {
            // An empty list leaves everything untouched and fires no callbacks.
            if (_localizedObjects.Count == 0) return;

            _localizedObjects.ForEach(x => x.GameObject.SetActive(false));

            // The language string must be the exact name of a SystemLanguage member, or Enum.Parse
            // throws.
            var systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), Localization.language);
            var localizedObj = this.GetLocalizedObject(systemLanguage);
            if (localizedObj == null)
            {
                localizedObj = this.GetLocalizedObject(this._defaultLanguage);
                if (localizedObj == null)
                {
                    // With no match for either language, all objects stay hidden and no callbacks
                    // run.
                    return;
                }
            }

            localizedObj.SetActive(true);
            ActionInvoker.InvokeCallbacks(this.OnToggleActions);
        }

        /// <summary>
        /// Returns the first entry with this language, so later duplicates are ignored, or null
        /// when none matches.
        /// </summary>
        private GameObject GetLocalizedObject(SystemLanguage systemLanguage)
        {
            LocalizedObject localizedObj = null;
            for (var i = 0; i < _localizedObjects.Count; i++)
            {
                var _localizedObject = this._localizedObjects[i];
                if (_localizedObject.Language == systemLanguage)
                {
                    localizedObj = _localizedObject;
                    break;
                }
            }

            return localizedObj == null ? null : localizedObj.GameObject;
        }
    }
}
