/*
 * Supplies the reels shown before the first spin by taking the base configured reels and replacing
 * each bonus icon with a custom free-spins icon picked at random.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
    internal class RhinoIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        public RhinoIconEnumeratorComponent()
            : base(new ShiftIconsConfigReelsPreparer())
        {
        }

        protected override List<List<int>> GetInitialReels
        {
            get
            {
                // A new generator is made on each read, so every read of the property draws fresh
                // picks.
                var rnd = new System.Random();
                var initialReels = base.GetInitialReels; 
                for (var i = 0; i < initialReels.Count; i++)
                {
                    for (var j = 0; j < initialReels[i].Count; j++)
                    {
                        // Next(Count) returns 0 to Count-1, so with three custom icons the pick is
                        // index 0, 1 or 2; the custom list must not be empty.
                        if(RhinoConstants.BONUS_ICONS.Contains(initialReels[i][j]))
                            initialReels[i][j] = RhinoConstants.CUSTOM_ON_FS_ICONS[rnd.Next(RhinoConstants.CUSTOM_ON_FS_ICONS.Count)];
                    }
                }
                return initialReels;
            }
        }
    }
}
