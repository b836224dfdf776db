// Stand-in for TextMeshPro (TMPro.TMP_Text): the text component base keeping text, size and sprite asset, with a plain one-quad-per-character layout.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected TMP_SpriteAsset m_spriteAsset;

		private TMP_TextInfo m_textInfo;
		private TextRenderFlags m_renderMode = TextRenderFlags.Render;
		private Bounds m_bounds;

		public bool havePropertiesChanged = true;
		public bool enableAutoSizing;
		public float fontSizeMax = 72f;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value)
					return;
				m_text = value;
				havePropertiesChanged = true;
				SetVerticesDirty();
			}
		}

		public override Color color
		{
			get { return base.color; }
			set
			{
				if (base.color == value)
					return;
				havePropertiesChanged = true;
				base.color = value;
			}
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set
			{
				if (m_fontSize == value)
					return;
				m_fontSize = value;
				havePropertiesChanged = true;
				SetVerticesDirty();
			}
		}

		public TMP_SpriteAsset spriteAsset
		{
			get { return m_spriteAsset; }
			set
			{
				m_spriteAsset = value;
				havePropertiesChanged = true;
			}
		}

		public TextRenderFlags renderMode
		{
			get { return m_renderMode; }
			set { m_renderMode = value; }
		}

		/// <summary>The layout of the last mesh update; built on first use.</summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				if (m_textInfo == null)
					ForceMeshUpdate();
				return m_textInfo;
			}
		}

		/// <summary>The box around the visible characters, in local space.</summary>
		public Bounds bounds
		{
			get
			{
				if (m_textInfo == null || havePropertiesChanged)
					ForceMeshUpdate();
				return m_bounds;
			}
		}

		/// <summary>The canvas gets the text's own mesh (laid out again when something changed), not the graphic's quad.</summary>
		protected override void UpdateGeometry()
		{
			if (m_textInfo == null || havePropertiesChanged)
				ForceMeshUpdate();
			canvasRenderer.SetMesh(m_textInfo.meshInfo[0].mesh);
		}

		/// <summary>The centre of the character's quad in local space; zero for an index outside the text.</summary>
		public Vector3 GetOffsetForCharacter(int index)
		{
			if (m_textInfo == null || havePropertiesChanged)
				ForceMeshUpdate();
			if (index < 0 || index >= m_textInfo.characterCount)
				return Vector3.zero;
			Vector3[] vertices = m_textInfo.meshInfo[0].vertices;
			int v = m_textInfo.characterInfo[index].vertexIndex;
			return (vertices[v] + vertices[v + 2]) * 0.5f;
		}

		/// <summary>
		/// Lays the text out again: every character gets a quad half the font size wide and the font
		/// size high on one line centred on the origin (vertices bottom-left, top-left, top-right,
		/// bottom-right); white space is laid out but not visible. Nothing is drawn.
		/// </summary>
		public void ForceMeshUpdate()
		{
			string value = m_text ?? "";
			int count = value.Length;
			float width = m_fontSize * 0.5f;
			float height = m_fontSize;
			float left = -count * width * 0.5f;

			if (m_textInfo == null)
				m_textInfo = new TMP_TextInfo();
			TMP_TextInfo info = m_textInfo;
			info.characterCount = count;
			info.characterInfo = new TMP_CharacterInfo[count];

			TMP_MeshInfo meshInfo = info.meshInfo[0];
			if (meshInfo.mesh == null)
				meshInfo.mesh = new Mesh();
			meshInfo.vertices = new Vector3[count * 4];
			meshInfo.uvs0 = new Vector2[count * 4];
			meshInfo.uvs2 = new Vector2[count * 4];
			meshInfo.colors32 = new Color32[count * 4];

			Color32 vertexColor = color;
			bool any = false;
			Vector3 min = Vector3.zero;
			Vector3 max = Vector3.zero;
			for (int i = 0; i < count; i++)
			{
				int v = i * 4;
				float x = left + i * width;
				bool visible = !char.IsWhiteSpace(value[i]);
				info.characterInfo[i].character = value[i];
				info.characterInfo[i].vertexIndex = v;
				info.characterInfo[i].isVisible = visible;
				info.characterInfo[i].baseLine = 0f;

				meshInfo.vertices[v + 0] = new Vector3(x, 0f, 0f);
				meshInfo.vertices[v + 1] = new Vector3(x, height, 0f);
				meshInfo.vertices[v + 2] = new Vector3(x + width, height, 0f);
				meshInfo.vertices[v + 3] = new Vector3(x + width, 0f, 0f);
				meshInfo.uvs0[v + 0] = new Vector2(0f, 0f);
				meshInfo.uvs0[v + 1] = new Vector2(0f, 1f);
				meshInfo.uvs0[v + 2] = new Vector2(1f, 1f);
				meshInfo.uvs0[v + 3] = new Vector2(1f, 0f);
				for (int k = 0; k < 4; k++)
					meshInfo.colors32[v + k] = vertexColor;

				if (!visible)
					continue;
				if (!any)
				{
					min = new Vector3(x, 0f, 0f);
					max = new Vector3(x + width, height, 0f);
					any = true;
				}
				else
				{
					min.x = Mathf.Min(min.x, x);
					max.x = Mathf.Max(max.x, x + width);
				}
			}

			if (m_renderMode != TextRenderFlags.DontRender)
			{
				meshInfo.mesh.vertices = meshInfo.vertices;
				meshInfo.mesh.uv = meshInfo.uvs0;
				meshInfo.mesh.uv2 = meshInfo.uvs2;
				meshInfo.mesh.colors32 = meshInfo.colors32;
			}
			info.meshInfo[0] = meshInfo;

			m_bounds = new Bounds((min + max) * 0.5f, max - min);
			havePropertiesChanged = false;
		}
	}
}
