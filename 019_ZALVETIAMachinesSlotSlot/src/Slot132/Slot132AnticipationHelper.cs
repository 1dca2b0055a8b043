/*
 * Builds one flag per reel for each anticipation icon set, showing whether that reel's visible
 * symbols meet the set's condition, and appends each array to the list held by the base helper.
 * Set index 1 needs every visible symbol to be in the set; any other set needs just one shared
 * symbol.
 */
using System.Linq;
using System.Collections.Generic;

using ZALVETIA.Machines.Slot.Slot.Slot118;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot132
{
    internal class Slot132AnticipationHelper : Slot118AnticipationHelper
    {
        private const int IconSetWithFullReel = 1;
        
        public Slot132AnticipationHelper(int reelCount, Slot118Config customGameConfig) : base(reelCount, customGameConfig)
        {
        }

        public override void CollectAnticipatedReels(List<List<int>> viewReels)
        {
            for (int i = 0; i < _differentAnticipationIconCount; i++)
            {
                var hasConditions = new bool[_reelCount];
                for (int r = 0; r < _reelCount; r++)
                {
                    if (i == IconSetWithFullReel)
                    {
                        hasConditions[r] = viewReels[r].All(x => _mixedAnticipationIcons[i].Contains(x));
                        continue;
                    }
                    
                    hasConditions[r] = viewReels[r].HasIntersection(_mixedAnticipationIcons[i]);
                }
                
                // Arrays are appended in set order, so list index i matches set i only when the
                // list starts empty.
                _commonReelHasAnticipationIcons.Add(hasConditions);
            }
        }
    }
}
