/*
 * Pairs one language with one game object, both set through Unity serialization in the inspector
 * and exposed to code only through read-only properties.
 */
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.Components
{
    /// <summary>
    /// The object LocalizationToggle shows for one language.
    /// </summary>
    [Serializable]
    public class LocalizedObject
    {
        /// <summary>
        /// Serialized only; with no setters, code can read the pairing but never change it.
        /// </summary>
        [SerializeField]
        private SystemLanguage _language;

        [SerializeField]
        private GameObject _gameObject;

        public SystemLanguage Language
        {
            get { return _language; }
        }

        public GameObject GameObject
        {
            get { return _gameObject; }
        }
    }
}
