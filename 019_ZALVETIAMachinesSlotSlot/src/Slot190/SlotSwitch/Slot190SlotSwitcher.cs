using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;

namespace ZALVETIA.Machines.Slot.Slot.Slot190.SlotSwitch
{
    /// <summary>
    /// Switches a lock-it-link slot between its regular slot (one engine) and its re-spin slot (its re-spin
    /// engines), each a scene part named by the slot's index.
    /// </summary>
    public class Slot190SlotSwitcher : MultiModeSlotSwitcherBase, ISlotSwitcher
    {
        /// <summary>The scene part of a slot: the pattern takes the slot's index (invented: no file gives it).</summary>
        protected const string SlotNamePattern = "slot_{0}";

        public Slot190SlotSwitcher(IReadOnlyList<ReelEngine> reelEngines, GameComponent slotScene, int regularSlotIndex,
            int respinSlotIndex, int regularSlotMode, int respinSlotMode, IReadOnlyList<int> respinEngineIndexes)
        {
            ReelEngines = reelEngines;
            SlotScene = slotScene;
            RegularSlotIndex = regularSlotIndex;
            RespinSlotIndex = respinSlotIndex;
            RegularSlotMode = regularSlotMode;
            RespinSlotMode = respinSlotMode;
            RespinEngineIndexes = respinEngineIndexes;
        }

        protected IReadOnlyList<ReelEngine> ReelEngines { get; }

        protected GameComponent SlotScene { get; }

        protected int RegularSlotIndex { get; }

        protected int RespinSlotIndex { get; }

        protected int RegularSlotMode { get; }

        protected int RespinSlotMode { get; }

        protected IReadOnlyList<int> RespinEngineIndexes { get; }

        /// <summary>The regular slot plays its engine, the re-spin slot its re-spin engines; each is shown or hidden.</summary>
        public override void Initialize()
        {
            ActivationControllers.Add(new SlotActivationController(RegularSlotMode,
                SlotScene.FindById(string.Format(SlotNamePattern, RegularSlotIndex)), ReelEngines[RegularSlotIndex], "show", "hide"));
            ActivationControllers.Add(new SlotActivationController(RespinSlotMode,
                SlotScene.FindById(string.Format(SlotNamePattern, RespinSlotIndex)),
                RespinEngineIndexes.Select(i => ReelEngines[i]).ToList(), "show", "hide"));
        }
    }
}
