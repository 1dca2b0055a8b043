/*
 * A reel engine that changes the stop tapes while the slot state reports regular free spins. Each
 * custom free-spins icon id is raised by 14 before the base Stop runs, and outside regular free
 * spins the tapes pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Common.Infra;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
    class RhinoReelEngine : ReelEngine
    {
        private readonly SlotStateProvider _slotState;

        public RhinoReelEngine(
            Game game, 
            IReelsIconsObject iconRenderObject, 
            IReelsIconsObject animIconRenderObject, 
            IIconModel iconModel, 
            IReelsConfig config, 
            IIconEnumerator iconEnumerator,
            SlotStateProvider slotState,
            bool fixFirstLineShift = false)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
            _slotState = slotState;
        }
        
        public override void Stop(int reelIndex, IEnumerable<int> winTapes)
        {
            // The state is read on every Stop call, so each reel uses the mode in effect at the
            // moment it stops.
            base.Stop(reelIndex, _slotState.IsRegularFreespins ? PrepareWinTapes(winTapes): winTapes);   
        }

        private IEnumerable<int> PrepareWinTapes(IEnumerable<int> winTapes)
        {
            // The tapes are copied into a new list, so the caller's sequence is left as it was.
            var preparedTapes = new List<int>(winTapes);
            for (var i = 0; i < preparedTapes.Count; i++)
            {
                // If id 5 is in the custom list it becomes 19, and ids not in the list keep their
                // value.
                if (RhinoConstants.CUSTOM_ON_FS_ICONS.Contains(preparedTapes[i]))
                    preparedTapes[i] += 14;                
            }
            return preparedTapes;
        }
    }
}
