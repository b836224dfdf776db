// Stand-in for the Spine runtime (Spine.AtlasPage): one texture page of an atlas, handed to a TextureLoader.
namespace Spine
{
	public class AtlasPage
	{
		public string name;
	}
}
