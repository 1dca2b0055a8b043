/*
 * Reels touch area for a multi-engine machine that builds a MultiEngineCheatArea covering every
 * engine. Its placeholder is named from the main icon-holder pattern filled with a chosen index.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Input;

namespace ZALVETIA.Machines.Slot.CheatArea
{
    using System.Runtime.CompilerServices;

    class MultiEngineReelsTouchAreaComponent : ReelsTouchAreaComponent
    {
        /// <summary>
        /// Index put into the main IconsHolderName pattern to name the placeholder.
        /// </summary>
        protected readonly int _cheatIconHolderIndex;

        public MultiEngineReelsTouchAreaComponent(int cheatIconHolderIndex)
        {
            this._cheatIconHolderIndex = cheatIconHolderIndex;
        }

        protected override AbstractCheatArea CreateCheatArea(MachineEnvironment environment)
        {
            // The as-cast gives null for any other environment, and the MultiEngineCheatArea
            // constructor then fails on its first member read.
            var multiEnvironment = environment as MultiEngineMachineEnvironment;

            return new MultiEngineCheatArea(MachineEnvironment.Game, multiEnvironment, MachineEnvironment.EventAggregator);
        }

        protected override string CheatAreaPlaceholderTemplate => string.Format(MachineEnvironment.SlotParams.ResourceConvention.IconsHolderName, _cheatIconHolderIndex);
    }
}
