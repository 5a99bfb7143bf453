/*
 * Resizes sprites to the target sizes in sizes, matched to renderers by index, by scaling each
 * renderer's transform once at Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteRenderersScaler : MonoBehaviour {
    public List<SpriteRenderer> renderers = new List<SpriteRenderer>();
    public List<Vector2> sizes = new List<Vector2>();

    void Start() {
        ScaleRenderers();
    }

    public void ScaleRenderers() {
        for(int i = 0; i < renderers.Count; i++) {
            if(renderers[i] == null || renderers[i].sprite == null)
                continue;

            // The factor is target size over sprite bounds and multiplies the current localScale:
            // bounds 2x1, target 4x4 and scale 1 give a scale of 2x4.
            Vector3 origSize = renderers[i].sprite.bounds.size;

            Vector3 scale = renderers[i].transform.localScale;
            scale.x *= sizes[i].x / origSize.x;
            scale.y *= sizes[i].y / origSize.y;

            renderers[i].transform.localScale = scale;
        }
    }
}
