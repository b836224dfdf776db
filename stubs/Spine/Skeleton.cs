// Stand-in for the Spine runtime (Spine.Skeleton): a skeleton's tint and skin.
namespace Spine
{
	public class Skeleton
	{
		private float _r = 1f, _g = 1f, _b = 1f, _a = 1f;
		private string _skinName;

		public float R { get { return _r; } set { _r = value; } }
		public float G { get { return _g; } set { _g = value; } }
		public float B { get { return _b; } set { _b = value; } }
		public float A { get { return _a; } set { _a = value; } }

		public void SetSkin(string skinName)
		{
			_skinName = skinName;
		}
	}
}
