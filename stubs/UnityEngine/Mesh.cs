// Stand-in for the Unity engine: Mesh and MeshFilter, keeping vertices, triangles, normals and uvs.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector2[] m_UV = new Vector2[0];
		private int[] m_Triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
		}

		public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }
		/// <summary>
		/// Channels other than 0 are ignored in this stub, whereas Unity keeps them as the mesh's
		/// further uv sets.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_UV = uvs.ToArray(); }
		/// <summary>
		/// The submesh argument is ignored and these triangles replace the whole list, unlike
		/// Unity, which sets the triangles of that submesh only.
		/// </summary>
		public void SetTriangles(int[] inTriangles, int submesh) { m_Triangles = (int[])inTriangles.Clone(); }

		public Bounds bounds
		{
			get
			{
				if (m_Vertices.Length == 0)
					return new Bounds(Vector3.zero, Vector3.zero);
				var result = new Bounds(m_Vertices[0], Vector3.zero);
				foreach (var v in m_Vertices)
					result.Encapsulate(v);
				return result;
			}
		}

		internal override Object CloneObject()
		{
			var copy = (Mesh)base.CloneObject();
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_Normals = (Vector3[])m_Normals.Clone();
			copy.m_UV = (Vector2[])m_UV.Clone();
			copy.m_Triangles = (int[])m_Triangles.Clone();
			return copy;
		}
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_Mesh;
		private bool m_MeshCopied;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; m_MeshCopied = false; }
		}

		// Reading mesh gives this filter its own copy, as the engine does.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && !m_MeshCopied)
				{
					m_Mesh = (Mesh)m_Mesh.CloneObject();
					m_MeshCopied = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_MeshCopied = true; }
		}
	}
}
