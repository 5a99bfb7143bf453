/*
 * Struct bundling a vertex count with vertex, UV and color arrays and a MeshGenerator, and passed
 * to MeshGeneratorDelegate. Copying the struct copies the array references, not their contents.
 */
using UnityEngine;

namespace Spine.Unity {
	public struct MeshGeneratorBuffers
	{
		public int vertexCount;
		public Vector3[] vertexBuffer;
		public Vector2[] uvBuffer;
		public Color32[] colorBuffer;
		public MeshGenerator meshGenerator;
	}

	public delegate void MeshGeneratorDelegate (MeshGeneratorBuffers buffers);
}
