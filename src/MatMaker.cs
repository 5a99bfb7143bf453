/*
 * Builds a Mesh from this object's SpriteRenderer sprite at start, copying its vertices, triangles
 * and UVs and adding a normal for each vertex. It assigns the mesh to the given MeshFilter and
 * puts the sprite's texture on the MeshRenderer's material, so that the sprite shape is drawn as a
 * regular mesh.
 */
using UnityEngine;

public class MatMaker : MonoBehaviour
{
    public MeshFilter filter;
    public MeshRenderer meshRenderer;
    [SerializeField]
    public Texture2D tex;
    // Use this for initialization
    void Start () {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        var spr = spriteRenderer.sprite;
        tex = GetComponent<SpriteRenderer>().sprite.texture;
        var mesh = new Mesh();
        var verts = new System.Collections.Generic.List<Vector3>();
        foreach (var item in spr.vertices)
        {
            // Sprite vertices are 2D, so each vertex lies on the z = 0 plane.
            verts.Add(new Vector3(item.x, item.y));
        }
        mesh.SetVertices(verts);
        var tr = new System.Collections.Generic.List<int>();
        foreach (var item in spr.triangles)
        {
            tr.Add(item);
        }
        mesh.SetTriangles(tr.ToArray(), 0);
        var norms = new System.Collections.Generic.List<Vector3>();
        foreach (var item in verts)
        {
            // Every normal points along -Z, the side of the flat mesh that faces a camera looking
            // down +Z.
            norms.Add(Vector3.back);
        }
        mesh.SetNormals(norms);
        
        // Sprite UVs already index into the atlas texture, so packed sprites map onto the correct
        // region.
        var uvs = new System.Collections.Generic.List<Vector2>(spr.uv);
        mesh.SetUVs(0, uvs);
        filter.mesh = mesh;
        // Reading .material gives this renderer its own material instance, so other renderers
        // sharing the material keep their texture.
        meshRenderer.material.mainTexture = tex;
    }


}
