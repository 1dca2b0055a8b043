/*
 * Shows either the regular slot or the respin slot by listening to respin start and end events. On
 * Initialize it builds the switcher and picks a slot from the restart response, so a game resumed
 * in the middle of respins opens on the respin slot. Index and mode numbers are fixed: 0 for
 * regular and 1 for respin.
 */
using System.Runtime.CompilerServices;
using ZALVETIA.Machines.Slot.Components;
using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class Slot197SlotSwitcherComponent : ListenerSlotComponent, 
        IListener<RespinEvents.Start>,
        IListener<RespinEvents.End>
    {
        #region Constants
	    private const int RegularSlotIndex = 0;
        private const int RespinSlotIndex = 1;
        private const int RegularSlotMode = 0;
        private const int RespinSlotMode = 1;
        #endregion

        #region Fields
	    private readonly IActivityEngineDetector _respinDetector;
        private ISlotSwitcher _slotSwitcher;
        #endregion

        #region Constructors
        public Slot197SlotSwitcherComponent(IActivityEngineDetector respinDetector)
        {
            _respinDetector = respinDetector;
        } 
        #endregion

        #region Override methods
        public override void Initialize()
        {
            base.Initialize();

            _slotSwitcher = CreateSlotSwitcher();

            var current = MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse;
            // The detector checks the restart spin's view reels, and no previous response is
            // passed.
            SetRespinSlot(_respinDetector.IsActive(current.ViewReels, current, null));
        } 
        #endregion

        #region Private methods
        protected ISlotSwitcher CreateSlotSwitcher()
        {
            // The cast throws if the environment is not multi-engine.
            var multiReelEngine = (MultiEngineMachineEnvironment) MachineEnvironment;

            // If the scene is not a SceneObject, the as cast passes null to the switcher.
            var switcher = new Slot197SlotSwitcher(multiReelEngine.MultiReelEngines.ReelEngines, multiReelEngine.SlotScene as SceneObject, RegularSlotIndex,
                RespinSlotIndex, RegularSlotMode, RespinSlotMode,  Slot197Constants.RespinEngineIndexes);
            switcher.Initialize();

            return switcher;
        }

        private void SetRespinSlot(bool value)
        {
            // true selects index 1, false selects index 0.
            _slotSwitcher.Switch(value ? RespinSlotIndex : RegularSlotIndex);
        }
        #endregion

        #region IListener implementation
        public void Handle(RespinEvents.Start message)
        {
            SetRespinSlot(true);
        }

        public void Handle(RespinEvents.End message)
        {
            SetRespinSlot(false);
        }
        #endregion
	}
}
