/*
 * Switches the special icon's look between "collect" and "default". It posts the state name as a
 * state-machine event to the first child node of that icon, taken from the first reel engine's
 * icon model.
 */
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.Progress
{
    public class Slot343IconModifier
    {
        private const string CollectState = "collect";
        private const string DefaultState = "default";
        private readonly IMultiReelEngine _multiReelEngine;

        /// <summary>
        /// Overridable so a subclass can target another icon id.
        /// </summary>
        protected virtual int SpecialIconId => 17;

        public Slot343IconModifier(IMultiReelEngine multiReelEngine)
        {
            _multiReelEngine = multiReelEngine;
        }

        public void SetCollectState()
        {
            SetIconsState(SpecialIconId, CollectState);
        }

        public void SetDefaultState()
        {
            SetIconsState(SpecialIconId, DefaultState);
        }

        private void SetIconsState(int iconId, string state)
        {
            // Uses reel engine 0 only. The cast requires the icon to be an AbstractNode, and
            // Children[0] must exist. A null child just skips the event.
            var iconNode = ((AbstractNode)_multiReelEngine.ReelEngines[0].IconModel.Icon(iconId)).Children[0];
            iconNode?.PostStateMachineEvent(state);
        }
    }
}
