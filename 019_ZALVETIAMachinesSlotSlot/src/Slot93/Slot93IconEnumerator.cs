/*
 * Long-icon enumerator that rewrites every 12 in the spun reels to 3 before the base class
 * receives them. The rewrite happens in place, so the caller's lists are changed too, and the base
 * enumerator gets no 12 through this method.
 */
using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Core.Icons;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
	internal class Slot93IconEnumerator : LongIconEnumerator
	{
		public Slot93IconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons)
			: base(reelCount, lineCount, longIcons)
		{
		}

	    public override void SetSpinedReels(List<List<int>> spinedReels)
	    {
	        CorrectSpinnedReels(spinedReels);
            base.SetSpinedReels(spinedReels);
	    }

	    private void CorrectSpinnedReels(List<List<int>> spinedReels)
	    {
	        for (int reelIndex = 0; reelIndex < spinedReels.Count; reelIndex++)
	        {
	            for (int lineIndex = 0; lineIndex < spinedReels[reelIndex].Count; lineIndex++)
	            {
	                if (spinedReels[reelIndex][lineIndex] == 12)
	                    spinedReels[reelIndex][lineIndex] = 3;
	            }
	        }
	    }
	}
}
