/*
 * Makes the extra free-spins background switch by posting state-machine events to a scene node,
 * not by toggling visibility. The base Initialize runs first so that the scene is available for
 * the search; the node found then replaces the base background.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122ColossalReelFreeSpinsBgComponent : AdditionalFreeSpinsBgComponent
    {
        private const string OrdinarySpinsState = "default";

        private const string FreeSpinsState = "show";

        #region COMPONENT METHODS

        public override void Initialize()
        {
            base.Initialize();

            // Breadth-first search for the node that receives the "show" and "default" events.
            _bg = _scene.BfSearch("fs_bg_1");
        }

        protected override void ShowFreeSpinsBg()
        {
            _bg.PostStateMachineEvent(FreeSpinsState);
        }

        protected override void HideFreeSpinsBg()
        {
            _bg.PostStateMachineEvent(OrdinarySpinsState);
        }

        #endregion
    }
}
