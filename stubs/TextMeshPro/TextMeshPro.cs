// Stand-in for TextMeshPro (TMPro.TextMeshPro): the text component drawn in the world.
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
