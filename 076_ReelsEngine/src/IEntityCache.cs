/*
 * A store of entities addressed by reel and line index, readable one cell at a time or one whole
 * reel at a time.
 */
using Evtero.Entities;
using System;

namespace ReelsEngine
{
	public interface IEntityCache
	{
		Entity this[int reelIndex, int lineIndex] { get; set; }
		Entity[] this [int reelIndex] { get; }

		Boolean TryGet( int reelIndex, int lineIndex, out Entity entity );
		Boolean Remove( int reelIndex, int lineIndex );
	}
}
