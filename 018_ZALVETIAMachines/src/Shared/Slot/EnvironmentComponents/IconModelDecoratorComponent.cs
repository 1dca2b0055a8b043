/*
 * Every member reads MachineEnvironment.IconModel afresh on each call, so the component keeps no
 * state and answers for whichever icon model the environment holds at that moment.
 */
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>Passes the slot's icon model on as IIconModel.</summary>
    public class IconModelDecoratorComponent : SlotComponent, IIconModel
    {
        public int IconCount(int reelIndex) => MachineEnvironment.IconModel.IconCount(reelIndex);

        /// <summary>
        /// reelIndex defaults to 0, so a caller that leaves it out gets reel 0's icon.
        /// </summary>
        public GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0) =>
            MachineEnvironment.IconModel.Icon(iconIndex, animated, reelIndex);

        public ISoundPlayerWrapper GetIconSound(int iconIndex) => MachineEnvironment.IconModel.GetIconSound(iconIndex);
    }
}
