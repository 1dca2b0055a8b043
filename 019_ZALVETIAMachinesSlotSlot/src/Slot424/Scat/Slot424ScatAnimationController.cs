/*
 * Caches lazy lookups of the scene nodes used for scatter fly animations, one holder node per reel
 * height and one item node per grid position under it, and plays an item's animation on request.
 * Nothing is searched in the scene until an animation is first requested.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Scat
{
    public class Slot424ScatAnimationController
    {
        private readonly IDictionary<int, Dictionary<int, Lazy<ControlNode>>> _flyItemsBySize =
            new Dictionary<int, Dictionary<int, Lazy<ControlNode>>>();

        private readonly Dictionary<int, Lazy<ControlNode>> _flyHolderBySize =
            new Dictionary<int, Lazy<ControlNode>>();
        
        public Slot424ScatAnimationController(ISlotSceneProvider slotSceneProvider, DefaultParamsConfig paramsConfig, List<int> iconsCountOnReel)
        {
            foreach (var iconsCount in iconsCountOnReel)
            {
                var dict = new Dictionary<int, Lazy<ControlNode>>();
                _flyItemsBySize[iconsCount] = dict;
                var iconsCountCopy = iconsCount;

                _flyHolderBySize[iconsCount] = new Lazy<ControlNode>(()
                    => slotSceneProvider.SlotScene.FindById<ControlNode>($"travel_scat_holder_{iconsCountCopy}"));
                
                // There is one item per grid cell: with ReelCount 5 and iconsCount 3, keys 0 to 14
                // map to item_0 to item_14.
                for (var i = 0; i < paramsConfig.ReelCount * iconsCount; i++)
                {
                    var index = i;
                    dict[i] = new Lazy<ControlNode>(() => _flyHolderBySize[iconsCount].Value.FindById<ControlNode>($"item_{index}"));
                }
            }
        }

        public AbstractIntervalAction GetFlyAnimation(int iconsOnReel, int position)
        {
            // An iconsOnReel or position that the constructor did not register throws
            // KeyNotFoundException.
            return _flyItemsBySize[iconsOnReel][position].Value.PostStateMachineEventAndWait("anim");
        }
    }
}
