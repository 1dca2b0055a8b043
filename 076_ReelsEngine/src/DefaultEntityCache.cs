using System.Collections.Generic;
using System.Linq;
using Evtero.Entities;

namespace ReelsEngine
{
	/// <summary>
	/// Entities by reel and line. Lines are the slots the symbols stop in, so a line above the
	/// window (-1) or below it is kept as well.
	/// </summary>
	public class DefaultEntityCache : IEntityCache
	{
		private readonly Dictionary<int, Entity>[] _reels;

		public DefaultEntityCache(int reelCount)
		{
			_reels = new Dictionary<int, Entity>[reelCount];
			for (int i = 0; i < reelCount; i++)
				_reels[i] = new Dictionary<int, Entity>();
		}

		/// <summary>
		/// Null for an empty slot; setting null empties it.
		/// </summary>
		public Entity this[int reelIndex, int lineIndex]
		{
			get
			{
				_reels[reelIndex].TryGetValue(lineIndex, out var entity);
				return entity;
			}
			set
			{
				if (value == null)
					_reels[reelIndex].Remove(lineIndex);
				else
					_reels[reelIndex][lineIndex] = value;
			}
		}

		/// <summary>
		/// A new array of the reel's entities, from the top line down.
		/// </summary>
		public Entity[] this[int reelIndex]
		{
			get { return _reels[reelIndex].OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray(); }
		}

		public bool TryGet(int reelIndex, int lineIndex, out Entity entity)
		{
			return _reels[reelIndex].TryGetValue(lineIndex, out entity);
		}

		public bool Remove(int reelIndex, int lineIndex)
		{
			return _reels[reelIndex].Remove(lineIndex);
		}
	}
}
