/*
 * Supplies icon indices for each reel. It takes the initial and spun reels as lists of icon lists,
 * returns icons by reel and enumeration index, and accepts win data set per reel and line.
 */
using System.Collections.Generic;

namespace ReelsEngine
{
	public interface IIconEnumerator
	{
		void SetInitialReels(List<List<int>> initialReels);
		void SetSpinedReels(List<List<int>> spinedReels);
		int GetNext(int reelIndex, uint entityEnumerationIndex);
		int GetInitial(int reelIndex, uint entityEnumerationIndex);
		void SetWinTapes(int reel, IEnumerable<int> tapes);
		void SetWinIndex(int reel, int line, int winIndex);
		void SetMappedWinIndex(int reel, int line, uint enumerationId);
	}
}
