// Stand-in for TextMeshPro (TMPro.TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo): the layout of a text's characters and its mesh buffers.
using UnityEngine;

namespace TMPro
{
	public class TMP_TextInfo
	{
		public int characterCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int vertexIndex;
		public bool isVisible;
		public float baseLine;
	}

	public struct TMP_MeshInfo
	{
		public Mesh mesh;
		public Vector3[] vertices;
		public Vector2[] uvs0;
		public Vector2[] uvs2;
		public Color32[] colors32;
	}
}
