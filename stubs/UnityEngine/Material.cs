// Stand-in for the Unity engine: Material and Shader. Nothing is drawn; a material keeps its shader,
// colour, texture and named properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Shader m_Shader;
		private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			name = source.name;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color value) { m_Colors[propertyName] = value; }

		public Color GetColor(string propertyName)
		{
			Color value;
			return m_Colors.TryGetValue(propertyName, out value) ? value : Color.white;
		}

		public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			float value;
			return m_Floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetTexture(string propertyName, Texture value) { m_Textures[propertyName] = value; }

		/// <summary>
		/// Private in this stub, while Unity's Material.GetTexture is public, so game code can read
		/// a texture here only through mainTexture.
		/// </summary>
		private Texture GetTexture(string propertyName)
		{
			Texture value;
			return m_Textures.TryGetValue(propertyName, out value) ? value : null;
		}

		internal override Object CloneObject()
		{
			var copy = (Material)base.CloneObject();
			copy.m_Colors = new Dictionary<string, Color>(m_Colors);
			copy.m_Floats = new Dictionary<string, float>(m_Floats);
			copy.m_Textures = new Dictionary<string, Texture>(m_Textures);
			return copy;
		}
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		// Every shader the game names is known here by its name (one instance a name).
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Shader shader;
			// Unlike Unity, which returns null for a shader name it does not have, this stub makes
			// and keeps a new Shader for any non-empty name.
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader { name = name };
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}
}
