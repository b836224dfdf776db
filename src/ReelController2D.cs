using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A reel drawn with sprites, with an optional scrolling background behind it that switches to
/// its free-spins art while any requester wants it.
/// </summary>
public class ReelController2D : ReelController
{
	/// <summary>
	/// The background behind the reel: it fades between the normal and the free-spins renderer.
	/// </summary>
	public class ScrollingBackground : MonoBehaviour
	{
		public SpriteRenderer _normal;
		public SpriteRenderer _freeSpins;

		private HashSet<int> _requesters = new HashSet<int>();

		/// <summary>
		/// Each requester (by id) switches its wish on or off; the free-spins art shows while at
		/// least one wants it.
		/// </summary>
		public void SetFreeSpins(bool freeSpins, float time, int requesterId)
		{
			if (freeSpins)
			{
				_requesters.Add(requesterId);
			}
			else
			{
				_requesters.Remove(requesterId);
			}
			bool show = _requesters.Count > 0;
			Fade(_freeSpins, show ? 1f : 0f, time);
			Fade(_normal, show ? 0f : 1f, time);
		}

		private static void Fade(SpriteRenderer renderer, float alpha, float time)
		{
			if (renderer == null)
			{
				return;
			}
			renderer.DOKill();
			if (time <= 0f)
			{
				Color c = renderer.color;
				c.a = alpha;
				renderer.color = c;
				return;
			}
			renderer.DOFade(alpha, time);
		}
	}

	public ScrollingBackground _scrollingBg;
}
