/*
 * Gives a wild's size and maps lines and icons, given the view reels, to wild positions and
 * indices.
 */
using System.Collections.Generic;

namespace ReelsEngine
{
	public interface IWildEnumerator
	{
		int WildSize { get; }
		int GetIconPosition(int lineIndex, int wildCount);
		int GetIconIndex(int icon,int reelIndex,List<List<int>> viewReels);
	}
}
