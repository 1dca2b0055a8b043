/*
 * Sets up switching between two slot scene objects, each named by formatting SlotNamePattern with
 * its slot index. The regular slot drives a single reel engine and uses the default and hide
 * states. The respin slot drives the engines listed in the respin index list and uses the show and
 * hide states.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot190.SlotSwitch;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    public class Slot197SlotSwitcher : Slot190SlotSwitcher
    {
        #region Constructors
        public Slot197SlotSwitcher(IReadOnlyList<ReelEngine> reelEngines, 
            GameComponent slotScene, 
            int regularSlotIndex, 
            int respinSlotIndex, 
            int regularSlotMode, 
            int respinSlotMode, 
            IReadOnlyList<int> respinEngineIndexes)
            : base(reelEngines, slotScene, regularSlotIndex, respinSlotIndex, regularSlotMode, respinSlotMode, respinEngineIndexes)
        {
        } 
        #endregion

        #region Override methods
        public override void Initialize()
        {
            var regularSlot = SlotScene.FindById(string.Format(SlotNamePattern, RegularSlotIndex));
            var reSpinSlot = SlotScene.FindById(string.Format(SlotNamePattern, RespinSlotIndex));

            ActivationControllers.Add(new SlotActivationController(RegularSlotMode, regularSlot, ReelEngines[RegularSlotIndex], "default", "hide"));
            // Engines are gathered in the order of RespinEngineIndexes, e.g. indexes 1 and 2 give
            // the second and third engines.
            ActivationControllers.Add(new SlotActivationController(RespinSlotMode, reSpinSlot,
                RespinEngineIndexes.Select(i => ReelEngines[i]).ToList(), "show", "hide"));
        }
        #endregion
    }
}
