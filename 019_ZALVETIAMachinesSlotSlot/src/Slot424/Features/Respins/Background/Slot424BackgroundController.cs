/*
 * Switches the reel background between its respins state and its base-game state by posting
 * state-machine events to one scene node, which is looked up lazily on first use.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Core.Conditions;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Background
{
    public class Slot424BackgroundController
    {
        private readonly Lazy<ControlNode> _background;
        private readonly ICondition _isReSpins;
        private readonly ICondition _isReSpinsEnd;
        private readonly ICondition _isFreeSpins;

        public Slot424BackgroundController(ISlotSceneProvider sceneProvider, IConditionProvider conditionProvider)
        {
            // Deferred, so the node is found in the slot scene only when the background first
            // changes, not when this controller is constructed.
            _background = new Lazy<ControlNode>(() => 
                sceneProvider.SlotScene.FindById<ControlNode>("reel_bg_0"));
            _isReSpins = conditionProvider.GetCondition<ICondition>("IsReSpins");
            _isReSpinsEnd = conditionProvider.GetCondition<ICondition>("IsReSpinsEnd");
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        }

        public void ChangeBackgroundToRespins()
        {
            // Nothing here records the current state, so calling either method twice simply posts
            // the same event again.
            _background.Value.PostStateMachineEvent("rs_1");
        }

        public void ChangeBackgroundToBaseGame()
        {
            _background.Value.PostStateMachineEvent("default");
        }
    }
}
