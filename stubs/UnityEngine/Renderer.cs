// Stand-in for the Unity engine: Renderer and the renderers that draw nothing here but keep their
// values (materials, sorting, colours, line points); bounds and visibility are worked out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private static readonly Dictionary<int, string> s_SortingLayers = new Dictionary<int, string> { { 0, "Default" } };

		private bool m_Enabled = true;
		private Material[] m_SharedMaterials = new Material[0];
		private bool m_MaterialsCopied;
		private int m_SortingOrder;
		private string m_SortingLayerName = "Default";

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value ?? "Default"; }
		}

		// Layers are known by name only: a layer's id is its name's hash (0 for "Default"), and an id
		// that was handed out names its layer again.
		public int sortingLayerID
		{
			get
			{
				var id = m_SortingLayerName == "Default" ? 0 : Animator.StringToHash(m_SortingLayerName);
				s_SortingLayers[id] = m_SortingLayerName;
				return id;
			}
			set
			{
				string layerName;
				m_SortingLayerName = s_SortingLayers.TryGetValue(value, out layerName) ? layerName : "Default";
			}
		}

		public Material sharedMaterial
		{
			get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
			set
			{
				if (m_SharedMaterials.Length == 0)
					m_SharedMaterials = new Material[1];
				m_SharedMaterials[0] = value;
				m_MaterialsCopied = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_SharedMaterials.Clone(); }
			set
			{
				m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
				m_MaterialsCopied = false;
			}
		}

		// Reading material(s) gives this renderer its own copies, as the engine does.
		public Material material
		{
			get
			{
				var all = materials;
				return all.Length > 0 ? all[0] : null;
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_MaterialsCopied)
				{
					for (var i = 0; i < m_SharedMaterials.Length; i++)
						if (m_SharedMaterials[i] != null)
							m_SharedMaterials[i] = new Material(m_SharedMaterials[i]) { name = m_SharedMaterials[i].name + " (Instance)" };
					m_MaterialsCopied = true;
				}
				return (Material[])m_SharedMaterials.Clone();
			}
			set { sharedMaterials = value; }
		}

		// The world box of what the renderer shows; a renderer with nothing to show has an empty box at its position.
		public Bounds bounds
		{
			get
			{
				var local = LocalBounds();
				var t = transform;
				if (local.size == Vector3.zero)
					return new Bounds(t.position, Vector3.zero);
				var min = local.min;
				var max = local.max;
				var result = new Bounds(t.TransformPoint(min), Vector3.zero);
				for (var i = 1; i < 8; i++)
				{
					var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					result.Encapsulate(t.TransformPoint(corner));
				}
				return result;
			}
		}

		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		// Seen by a camera: enabled, active, and its box inside some active camera's view.
		public bool isVisible
		{
			get
			{
				if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy)
					return false;
				var box = bounds;
				foreach (var camera in Camera.allCameras)
					if (camera.Sees(box))
						return true;
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			var filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalBounds();
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private Mesh m_SharedMesh;

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; }
		}

		internal override Bounds LocalBounds()
		{
			return m_SharedMesh != null ? m_SharedMesh.bounds : base.LocalBounds();
		}
	}

	public class LineRenderer : Renderer
	{
		private List<Vector3> m_Positions = new List<Vector3>();
		private Color m_StartColor = Color.white;
		private Color m_EndColor = Color.white;

		public int positionCount
		{
			get { return m_Positions.Count; }
			set
			{
				while (m_Positions.Count < value)
					m_Positions.Add(Vector3.zero);
				if (m_Positions.Count > value)
					m_Positions.RemoveRange(value, m_Positions.Count - value);
			}
		}

		public Color startColor
		{
			get { return m_StartColor; }
			set { m_StartColor = value; }
		}

		public Color endColor
		{
			get { return m_EndColor; }
			set { m_EndColor = value; }
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			for (var i = 0; i < positions.Length && i < m_Positions.Count; i++)
				m_Positions[i] = positions[i];
		}
	}
}
