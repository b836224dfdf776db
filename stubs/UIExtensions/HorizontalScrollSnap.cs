// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions.HorizontalScrollSnap): a paged horizontal scroll that counts its pages.
namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour
	{
		public Transform _screensContainer;

		private int _screens;
		private int _currentPage;

		/// <summary>Counts the pages again (the children of the container) and keeps the current page among them.</summary>
		public void Refresh()
		{
			Transform container = _screensContainer != null ? _screensContainer : transform;
			_screens = container.childCount;
			_currentPage = _screens == 0 ? 0 : Mathf.Clamp(_currentPage, 0, _screens - 1);
		}
	}
}
