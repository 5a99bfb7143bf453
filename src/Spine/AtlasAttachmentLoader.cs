/*
 * Builds Spine attachments from Unity sprites held by a set of sprite link atlases. The
 * constructor first runs OnValidate on every atlas. FindSprite then resolves a path by asking each
 * atlas in array order, and takes the first sprite found together with that atlas's material for
 * it. Region attachments copy the sprite's UVs, vertices and triangles, and mesh attachments get
 * only a UV region and a material. The remaining kinds are created with just a name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
	public class AtlasAttachmentLoader : AttachmentLoader {
	    private SpriteLinksAtlas[] spriteLinks;
        public AtlasAttachmentLoader (SpriteLinksAtlas[] spriteLinks) {
            this.spriteLinks = spriteLinks;
		    foreach (var spriteLink in spriteLinks)
      	    {
       		    spriteLink.OnValidate();
       	    }

        }

        public RegionAttachment NewRegionAttachment (Skin skin, string name, string path) {

			RegionAttachment attachment = new RegionAttachment(name);
			Material material;
		    // A null sprite means no atlas knows the path, and the method then returns null
		    // instead of an attachment.
		    var sprite = FindSprite(path, out material);
            
			if (sprite != null) {
				attachment.mat = material;
				attachment.UVcoords = new List<float>();
		        // UVs are flattened into x, y pairs, so a quad's four UVs become eight floats.
		        for (int i = 0; i < sprite.uv.Length; i++)
		        {
		            attachment.UVcoords.Add(sprite.uv[i].x);
                    attachment.UVcoords.Add(sprite.uv[i].y);
		        }
		        
		        attachment.vertices = new List<Vector3>();
				attachment.meshOffsets = new float[sprite.vertices.Length];
		        for (int i = 0; i < sprite.vertices.Length; i++)
		        {
		            // Sprite vertices are 2D, so z is 0. Each vertex is rotated about the Z axis
		            // by the negative of the attachment's Rotation, in degrees.
		            Vector3 tempForRot = new Vector3(sprite.vertices[i].x,sprite.vertices[i].y);

					tempForRot = Quaternion.Euler(0, 0, -attachment.Rotation) * tempForRot;

					attachment.vertices.Add(tempForRot);
		        }

				attachment.triangles = new List<int>();
		        for (int i = 0; i < sprite.triangles.Length; i++)
		        {
		            // Sprite triangle indices are unsigned shorts widened to int.
		            attachment.triangles.Add((int)sprite.triangles[i]);
		        }
			} else {
				return null;
			}
            
			return attachment;
		}

	    public MeshAttachment NewMeshAttachment(Skin skin, string name, string path)
	    {
            MeshAttachment attachment = new MeshAttachment(name);

            Material material;
            var sprite = FindSprite(path, out material);
            if (sprite == null) return null;

            var tex = sprite.texture;

            var sizeX = tex.width;
            var sizeY = tex.height;

            var rect = sprite.rect;
            var meshCenterPosition = Vector2.zero;
            for (int i = 0; i < sprite.uv.Length; i++)
            {
                meshCenterPosition += sprite.uv[i];
            }

            // The region is centred on the average UV converted to texels and is sized by the
            // sprite rect. For a 512 by 256 texture, average UV (0.5, 0.5) and a 100 by 50 rect, U
            // is 206/512, V is 153/256, U2 is 306/512 and V2 is 103/256. A sprite with no UVs
            // divides zero by zero here, which gives NaN coordinates.
            meshCenterPosition /= sprite.uv.Length;

            meshCenterPosition.x *= sizeX;
            meshCenterPosition.y *= sizeY;

            float currX = ((meshCenterPosition.x - rect.width*0.5f)/sizeX);
            float currY = ((meshCenterPosition.y + rect.height*0.5f)/sizeY);

            float currX2 = ((meshCenterPosition.x + rect.width*0.5f)/sizeX);
            float currY2 = ((meshCenterPosition.y - rect.height*0.5f)/sizeY);

            attachment.RegionU = currX;
            attachment.RegionV = currY;
            attachment.RegionU2 = currX2;
            attachment.RegionV2 = currY2;
            attachment.mat = material;
            return attachment;
	    }

        public BoundingBoxAttachment NewBoundingBoxAttachment(Skin skin, string name) {
			return new BoundingBoxAttachment(name);
		}

		public PathAttachment NewPathAttachment(Skin skin, string name) {
			return new PathAttachment(name);
		}

		public PointAttachment NewPointAttachment(Skin skin, string name) {
			return new PointAttachment(name);
		}

		public ClippingAttachment NewClippingAttachment(Skin skin, string name) {
			return new ClippingAttachment(name);
		}

	    public Sprite FindSprite(string name, out Material mat)
	    {
	        Sprite outSprite = null;
	        Material outMaterial = null;
	        // With an empty array, or when no atlas has the path, both outputs are null.
	        for (int i = 0; i < spriteLinks.Length; i++)
	        {
                var spriteLink = spriteLinks[i];
                outSprite = spriteLink.LoadSprite(name);
	            if (outSprite != null)
	            {
                    // The matching atlas must hold a materials entry for the sprite, or the
                    // dictionary indexer throws.
                    outMaterial = spriteLink.materials[outSprite];
                    break;
                }
	        }
	        mat = outMaterial;
	        return outSprite;

        }
    }

}
