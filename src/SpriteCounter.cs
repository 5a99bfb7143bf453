/*
 * Shows a non-negative integer as a row of digit sprites centred on this object, with an optional
 * outline row drawn behind it. Setting Count splits the number into digits, grows the child
 * renderer set when needed, assigns sprites and lays them out. Init applies startCount only if no
 * count has been set. Update copies animatableSprite's colour onto the digit renderers whenever
 * the two differ.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

public class SpriteCounter : MonoBehaviour 
{
    public SpriteRenderer animatableSprite;

    public Sprite[] digitsSprites;
    public float digitSpacing;
    public int startCount;
    public string sortingLayerName;
    public int sortingOrder;
    public bool isOutline;

    public Sprite[] digitOutineSprites;

    /// <summary>
    /// Null until Init or a Count assignment; Count reads it as 0 in the meantime.
    /// </summary>
    private int? _count = null;
    private SpriteRenderer[] digitSRs;
    private SpriteRenderer[] digitOutlineSRs;

    private Color _color = Color.white;

    public int Count
    {
        get
        {
            return _count != null ? _count.Value : 0;
        }
        set
        {
            // A null _count never equals an int, so the first assignment always lays out the
            // digits, even for 0.
            if (value == _count)
            {
                return;
            }
            _count = value;
            updateCounter();
        }
    }

    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            if (_color == value)
            {
                return;
            }
            _color = value;
            updateColor();
        }
    }

    public void Init()
    {
        if (_count == null)
        {
            _count = startCount;
            updateCounter();
        }
    }

    void OnDisable()
    {
    }

    SpriteRenderer createDigitSpriteRenderer(bool isOutline = false)
    {
        GameObject go = new GameObject("digit");
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sortingLayerName = this.sortingLayerName;
        // Outline renderers sit one sorting order below their digits, so they draw behind them.
        sr.sortingOrder = isOutline ? sortingOrder - 1 : sortingOrder;
        sr.color = _color;
        return sr;
    }
    void updateCounter()
    {
        int[] digits = getDigits(_count != null ? _count.Value : 0);

        UpdateSpriteRendererSet(digits.Length);
        
        for (int i = 0; i < digitSRs.Length; i++)
        {
			// Sprites are indexed by digit value, so both sprite arrays need entries for 0 to 9.
			// Renderers beyond the current digit count are blanked rather than removed, because
			// the set only grows.
			digitSRs [i].sprite = i < digits.Length ? digitsSprites [digits [i]] : null;
            if(isOutline)
                digitOutlineSRs[i].sprite = i < digits.Length ? digitOutineSprites[digits[i]] : null;

        }

        float totalWidth = 0;
        for (int i = 0; i < digits.Length; i++)
        {
            totalWidth += digitSRs[i].sprite.bounds.size.x;
        }
        if (digits.Length > 0)
        {
            // Two digits 1 unit wide with spacing 0.2 give 2 + 0.2 - 0.5 - 0.5 = 1.2, so the loop
            // below places them at -0.6 and 0.6.
            totalWidth += (digits.Length - 1) * digitSpacing;
            // remove left pad
            totalWidth -= digitSRs[0].sprite.bounds.size.x / 2;
            // remove right pad
            totalWidth -= digitSRs[digits.Length - 1].sprite.bounds.size.x / 2;
        }

		float currPos = -totalWidth / 2;
        for (int i = 0; i < digits.Length; i++)
        {
			var pos = new Vector3(currPos, 0, digitSRs [i].transform.localPosition.z);
			digitSRs[i].transform.localPosition = pos;
            if (isOutline)
                digitOutlineSRs[i].transform.localPosition = pos;
			currPos += digitSRs [i].sprite.bounds.size.x + digitSpacing;
        }
    }

    int[] getDigits(int count)
    {
        if (count < 0)
        {
            // A negative Count throws here during layout, after _count has already been assigned.
            throw new ArgumentException();
        }
        List<int> digitsReversed = new List<int>();
        int c = count;
        // Integer division already truncates, so Ceil changes nothing for non-negative values. For
        // 305 this collects 5, 0, 3, which reverses to 3, 0, 5.
        for (; c >= 10; c = (int)Mathf.Ceil(c / 10))
        {
            digitsReversed.Add(c - (int)Mathf.Ceil(c / 10) * 10);
        }
        digitsReversed.Add(c);
        digitsReversed.Reverse();
        return digitsReversed.ToArray();
    }

    void UpdateSpriteRendererSet(int requiredDigitCount)
    {
        if (digitSRs == null)
        {
            digitSRs = new SpriteRenderer[requiredDigitCount];
            if(isOutline)
                digitOutlineSRs = new SpriteRenderer[requiredDigitCount];

            for (int i = 0; i < requiredDigitCount; i++)
            {
                digitSRs[i] = createDigitSpriteRenderer();
                if(isOutline)
                    digitOutlineSRs[i] = createDigitSpriteRenderer(true);
            }
            return;
        }
        // Existing renderers are kept and only the missing ones are appended. A smaller count
        // leaves the array as it is.
        if (digitSRs.Length < requiredDigitCount)
        {
            SpriteRenderer[] arr = new SpriteRenderer[requiredDigitCount];
            SpriteRenderer[] arrOutLine = isOutline ? new SpriteRenderer[requiredDigitCount] : null;

            for (int i = 0; i < requiredDigitCount; i++)
            {
                if (i < digitSRs.Length)
                {
                    arr[i] = digitSRs[i];
                    if (isOutline)
                        arrOutLine[i] = digitOutlineSRs[i];
                }
                else
                {
                    arr[i] = createDigitSpriteRenderer();
                    if(isOutline)
                        arrOutLine[i] = createDigitSpriteRenderer(true);
                }
            }
            digitSRs = arr;
            digitOutlineSRs = arrOutLine;
        }
    }

    void updateColor()
    {
        // Only the main digit renderers are recoloured; outline renderers keep the colour they
        // were created with.
        for (int i = 0; i < digitSRs.Length; i++)
            digitSRs[i].color = color;
    }

    void updateColor(Color newColor)
    {
        for (int i = 0; i < digitSRs.Length; i++)
            digitSRs[i].color = newColor;
    }
    
    void Update()
    {
        if(animatableSprite == null || digitSRs == null || digitSRs.Length == 0 || digitSRs[0] == null)
            return;

        // This overload bypasses _color, so renderers created later still take the color
        // property's value.
        if(animatableSprite.color != digitSRs[0].color)
            updateColor(animatableSprite.color);
    }
}
