// Stand-in for UnityEngine.Material (Unity engine material): a shader and named properties, kept (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Shader m_Shader;
		private Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		private List<string> m_Keywords = new List<string>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			m_Keywords = new List<string>(source.m_Keywords);
			renderQueue = source.renderQueue;
			name = source.name;
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		/// <summary>
		/// Fixed at 3000 whatever the shader is. In Unity the default render queue comes from the
		/// shader, for example 2000 for opaque geometry.
		/// </summary>
		public int renderQueue { get; set; } = 3000;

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

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		private T Get<T>(string name, T fallback)
		{
			return name != null && m_Properties.TryGetValue(name, out object v) && v is T t ? t : fallback;
		}
		public void SetFloat(string name, float value) { m_Properties[name] = value; }
		public void SetColor(string name, Color value) { m_Properties[name] = value; }
		public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : Color.clear); }
		public void SetTexture(string name, Texture value) { m_Properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { m_Properties[name + "_ST_offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { m_Properties[name + "_ST_scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST_scale", Vector2.one); }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Properties = new Dictionary<string, object>(mat.m_Properties);
			m_Keywords = new List<string>(mat.m_Keywords);
		}
	}
}
