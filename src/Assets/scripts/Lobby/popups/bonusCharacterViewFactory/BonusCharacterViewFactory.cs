using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.lobby.popups.bonusCharacterViewFactory
{
    /// <summary>
    /// Makes the character view of a bonus level: the entry named after the level wins, then the
    /// one named after its episode.
    /// </summary>
    public class BonusCharacterViewFactory : MonoBehaviour
    {
        [Serializable]
        public class CharacterViewEntry
        {
            [Tooltip("Имя уровня или эпизода")]
            public string key;
            public BonusCharacterView prefab;
        }

        public List<CharacterViewEntry> characterViews = new List<CharacterViewEntry>();

        /// <summary>
        /// The view is made under parent, inactive as the prefab is; null when the level has no
        /// character.
        /// </summary>
        public BonusCharacterView CreateCharacterView(LvlModel lvl, Transform parent)
        {
            if (lvl == null)
            {
                return null;
            }

            CharacterViewEntry entry = characterViews.Find(e => e.key == lvl.Name);
            if (entry == null && lvl.Episode != null)
            {
                entry = characterViews.Find(e => e.key == lvl.Episode.Name);
            }
            if (entry == null || entry.prefab == null)
            {
                Debug.LogWarning("No bonus character view for level " + lvl.Name);
                return null;
            }

            GameObject view = NGUITools.AddChild(parent.gameObject, entry.prefab.gameObject);
            return view.GetComponent<BonusCharacterView>();
        }
    }
}
