/*
 * Runs once at start: draws the source sprite's texture through the material into an off-screen
 * render texture, copies the pixels into a new texture, and gives the renderer a sprite made from
 * it.
 */
using UnityEngine;

public class PrerenderEffect : MonoBehaviour
{
    [SerializeField] private Sprite source;
    [SerializeField] private Material mat;
    [SerializeField] private SpriteRenderer r;

    private Sprite result;

    // Use this for initialization
    void Start()
    {
        RenderTexture rt = new RenderTexture(source.texture.width, source.texture.height, 24);
        // Making rt active is what lets the clear and the later pixel read act on it.
        RenderTexture.active = rt;        
        GL.Clear(true, true, Color.black);
        Graphics.Blit(source.texture, rt, mat);
        Texture2D t = new Texture2D(source.texture.width, source.texture.height);
        t.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        t.Apply();
        // The pivot of (0.5, 0.5) centres the sprite on its own texture.
        result = Sprite.Create(t, new Rect(0, 0, rt.width, rt.height),new Vector2(0.5f,0.5f));
        r.sprite = result;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
