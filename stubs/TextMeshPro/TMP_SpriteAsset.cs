// Stand-in for TextMeshPro (TMPro.TMP_SpriteAsset): a named sprite sheet asset for inline sprites in text.
using UnityEngine;

namespace TMPro
{
	public class TMP_SpriteAsset : ScriptableObject
	{
	}
}
