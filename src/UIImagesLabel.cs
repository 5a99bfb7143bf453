/*
 * Draws a string as a row of sprites. Awake builds a character-to-sprite map from the serialized
 * pairs. Each labelText assignment first clears every existing slot's sprite. It then gives each
 * mapped character the slot at its index, or a new child made from the prefab, sized to the
 * sprite's rect. The grid is repositioned last. Characters with no sprite are logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIImagesLabel : MonoBehaviour {
    public Transform coins;
    public UI2DSprite labelPrefab;
    public UIGrid textGrid;

    private string _labelText;
    public string labelText {
        get { return _labelText; }
        // Every assignment rebuilds the label, and it uses the map, so it must come after Awake.
        set { _labelText = value; MakeLabel(); }
    }


    private Dictionary<char, Sprite> _dictionary;
    public List<CharSpritePair> Dictionary;
    public List<UI2DSprite> letters = new List<UI2DSprite>();

    protected void Awake() {
        _dictionary = new Dictionary<char, Sprite>();
        foreach(CharSpritePair pair in Dictionary) {
            // Dictionary.Add throws if two pairs share a letter.
            _dictionary.Add(pair.letter, pair.sprite);
        }
    }

    private void MakeLabel() {
        for(int i = 0; i < letters.Count; i++) {
            // Slots left over from a longer previous text keep no sprite but are neither removed
            // nor destroyed.
            letters[i].sprite2D = null;
        }

        for(int i = 0; i < _labelText.Length; i++) {
            if(!_dictionary.ContainsKey(_labelText[i])) {
                Debug.LogErrorFormat("Symbol {0} doesn't exist in images Dictionary", _labelText[i]);
                continue;
            }
            // Existing slots are reused by index; setting "abc" after "ab" reuses slots 0 and 1
            // and creates slot 2.
            if(letters.Count <= i) {
                GameObject letterObject = NGUITools.AddChild(textGrid.gameObject, labelPrefab.gameObject);
                UI2DSprite letterSprite = letterObject.GetComponent<UI2DSprite>();
                letterSprite.sprite2D = _dictionary[_labelText[i]];
                // The widget's rect is set from the sprite's own x, y, width and height.
                letterSprite.SetRect(letterSprite.sprite2D.rect.x, letterSprite.sprite2D.rect.y, letterSprite.sprite2D.rect.width, letterSprite.sprite2D.rect.height);
                letters.Add(letterSprite);
                letterObject.gameObject.SetActive(true);
                continue;
            }
            letters[i].sprite2D = _dictionary[_labelText[i]];
            letters[i].SetRect(letters[i].sprite2D.rect.x, letters[i].sprite2D.rect.y, letters[i].sprite2D.rect.width, letters[i].sprite2D.rect.height);
        }
        textGrid.Reposition();
    }

    /// <summary>
    /// Serializable so that the letter-sprite pairs can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class CharSpritePair {
        public char letter;
        public Sprite sprite;
    }
}
