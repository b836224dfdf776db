// Stand-in for the Spine runtime (Spine.Skeleton): a skeleton's tint and skin.
namespace Spine
{
	public class Skeleton
	{
		private float _a = 1f;
		private string _skinName;

		public float A { get { return _a; } set { _a = value; } }

		public void SetSkin(string skinName)
		{
			_skinName = skinName;
		}
	}
}
