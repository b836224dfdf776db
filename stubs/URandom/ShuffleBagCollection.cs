// Stand-in for the UnityRandom asset (URandom.ShuffleBagCollection): items handed out by weight without replacement until the bag is empty, then it refills.
using System.Collections.Generic;
using NPack;

namespace URandom
{
	public class ShuffleBagCollection<T>
	{
		private readonly MersenneTwister _rand;
		private readonly List<T> _data;
		private int _remaining;

		public ShuffleBagCollection(MersenneTwister rand) : this(0, rand)
		{
		}

		public ShuffleBagCollection(int initCapacity, MersenneTwister rand)
		{
			_rand = rand;
			_data = new List<T>(initCapacity > 0 ? initCapacity : 0);
		}

		/// <summary>All the items added, each counted as many times as its weight.</summary>
		public int Size
		{
			get { return _data.Count; }
		}

		public void Add(T item)
		{
			Add(item, 1);
		}

		/// <summary>Adds the item weight times; the bag is refilled, so every item is in it again.</summary>
		public void Add(T item, int weight)
		{
			for (int i = 0; i < weight; i++)
				_data.Add(item);
			_remaining = _data.Count;
		}

		/// <summary>
		/// Takes one item out of the bag at random. When the bag is empty it is refilled with every
		/// added item first. An empty collection gives default(T).
		/// </summary>
		public T Next()
		{
			if (_data.Count == 0)
				return default(T);
			if (_remaining <= 0)
				_remaining = _data.Count;

			int index = _rand.Next(_remaining);
			T item = _data[index];
			int last = _remaining - 1;
			_data[index] = _data[last];
			_data[last] = item;
			_remaining--;
			return item;
		}
	}
}
