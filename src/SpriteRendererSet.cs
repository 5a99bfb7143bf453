/*
 * Applies color, sorting layer and order-in-layer changes to a hand-picked group of renderers at
 * once. _spriteRendereres holds SpriteRenderers and Rendereres any other Renderer; only the sprite
 * list takes color and the min/max queries. Awake records each renderer's layer ID and order so
 * setDefaultSortingLayer and setDefaultSortingOrders can restore them. AnimatableSpriteRendererSet
 * adds a public spritesColor that is pushed to the sprites whenever its value changes, so it can
 * be driven from the inspector or an animation.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AnimatableSpriteRendererSet : SpriteRendererSet {
    public Color spritesColor;
    protected Color _prevColor;

    /// <summary>
    /// Polls once per frame and writes only when the color differs from the last applied one, so
    /// unchanged frames cost only a comparison.
    /// </summary>
    protected void Update()
    {
        if (spritesColor != _prevColor){
            setColor(spritesColor);
            _prevColor = spritesColor;
        }
    }

    /// <summary>
    /// Base Awake runs first to capture the default sorting data. The initial color is applied and
    /// remembered so the first Update does not apply it again.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _prevColor = spritesColor;
        setColor(spritesColor);
    }
}

public class SpriteRendererSet : MonoBehaviour {
    public List<SpriteRenderer> _spriteRendereres;
    public List<Renderer> Rendereres;

    /// <summary>
    /// Defaults captured in Awake and keyed by renderer; only renderers present in the lists at
    /// that time can be restored.
    /// </summary>
    Dictionary<SpriteRenderer, int> defaultSortingLayers = new Dictionary<SpriteRenderer, int>();
    Dictionary<Renderer, int> defaultRendereresSortingLayers = new Dictionary<Renderer, int>();

    Dictionary<SpriteRenderer, int> defaultSortingOrders = new Dictionary<SpriteRenderer, int>();
    Dictionary<Renderer, int> defaultRendereresSortingOrders = new Dictionary<Renderer, int>();

    public void setColor(Color color) {
        for(int i = 0; i < _spriteRendereres.Count; i++) {
            if(_spriteRendereres[i] == null)
                continue;
            _spriteRendereres[i].color = color;
        }
    }

    /// <summary>
    /// Sets the layer by name on every non-null renderer in both lists; setDefaultSortingLayer
    /// undoes it using the IDs recorded in Awake.
    /// </summary>
    public void setSortingLayer(string sortingLayerName) {
        for(int i = 0; i < _spriteRendereres.Count; i++)
        {
            if (_spriteRendereres[i] == null)
                continue;
            _spriteRendereres[i].sortingLayerName = sortingLayerName;
        }
        for(int i = 0; i < Rendereres.Count; i++)
        {
            if (Rendereres[i] == null)
                continue;
            Rendereres[i].sortingLayerName = sortingLayerName;
        }
    }

    public void setDefaultSortingLayer() {
        foreach(var el in defaultSortingLayers)
            el.Key.sortingLayerID = el.Value;
        foreach(var el in defaultRendereresSortingLayers)
            el.Key.sortingLayerID = el.Value;
    }

    public void setDefaultSortingOrders() {
        foreach(var el in defaultSortingOrders)
            el.Key.sortingOrder = el.Value;
        foreach(var el in defaultRendereresSortingOrders)
            el.Key.sortingOrder = el.Value;
    }

    public void setOrderInLayer(int orderInLayer) {
        _spriteRendereres.ForEach(delegate(SpriteRenderer sr) {
            sr.sortingOrder = orderInLayer;
        });
        Rendereres.ForEach(delegate(Renderer sr) {
            sr.sortingOrder = orderInLayer;
        });
    }

    /// <summary>
    /// Shifts every renderer by the same delta and keeps their relative order: orders 2 and 5 with
    /// a delta of 10 become 12 and 15.
    /// </summary>
    public void increaseOrderInLayer(int dOrderInLayer) {
        _spriteRendereres.ForEach(delegate(SpriteRenderer sr) {
            sr.sortingOrder += dOrderInLayer;
        });
        Rendereres.ForEach(delegate(Renderer sr) {
            sr.sortingOrder += dOrderInLayer;
        });
    }

    /// <summary>
    /// Considers only _spriteRendereres and throws when it is empty. For orders 3, 7 and 5 it
    /// returns 3, and calcMaxOrderInLayer returns 7.
    /// </summary>
    public int calcMinOrderInLayer() {
        if(_spriteRendereres.Count <= 0)
            throw new Exception("_spriteRendereres.Count <= 0");

        int minOrderInLayer = Int32.MaxValue;
        _spriteRendereres.ForEach(delegate(SpriteRenderer sr) {
            minOrderInLayer = Mathf.Min(minOrderInLayer, sr.sortingOrder);
        });
        return minOrderInLayer;
    }

    public int calcMaxOrderInLayer() {
        if(_spriteRendereres.Count <= 0)
            throw new Exception("_spriteRendereres.Count <= 0");

        int maxOrderInLayer = Int32.MinValue;
        _spriteRendereres.ForEach(delegate(SpriteRenderer sr) {
            maxOrderInLayer = Mathf.Max(maxOrderInLayer, sr.sortingOrder);
        });
        return maxOrderInLayer;
    }

    /// <summary>
    /// Null entries are skipped, and the ContainsKey checks record a renderer listed twice only
    /// once instead of letting Dictionary.Add throw.
    /// </summary>
    protected virtual void Awake() {
        for(int i = 0; i < _spriteRendereres.Count; i++) {
            SpriteRenderer sr = _spriteRendereres[i];
            if(sr == null)
                continue;

            if(!defaultSortingLayers.ContainsKey(sr))
                defaultSortingLayers.Add(sr, sr.sortingLayerID);
            if(!defaultSortingOrders.ContainsKey(sr))
                defaultSortingOrders.Add(sr, sr.sortingOrder);
        }

        for(int i = 0; i < Rendereres.Count; i++) {
            Renderer sr = Rendereres[i];
            if(sr == null)
                continue;

            if(!defaultRendereresSortingLayers.ContainsKey(sr))
                defaultRendereresSortingLayers.Add(sr, sr.sortingLayerID);
            if(!defaultRendereresSortingOrders.ContainsKey(sr))
                defaultRendereresSortingOrders.Add(sr, sr.sortingOrder);
        }
    }
}
