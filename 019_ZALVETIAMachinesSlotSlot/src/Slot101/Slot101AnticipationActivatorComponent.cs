using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot94;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// Machine 101's mystery icons anticipate with the reels: each of the slot's anticipators (the common composites)
    /// also plays the mystery icons' `anticipation` where they stand, as 94's anticipating icon does.
    /// </summary>
    internal class Slot101AnticipationActivatorComponent : EnvironmentComponent
    {
        private const string AnticipationAnimation = "anticipation";

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            foreach (var activator in MachineEnvironment.AnticipatorActivator)
            {
                if (activator is CompositeReelAnimationActivator composite)
                {
                    foreach (var icon in Slot101Constants.MysteryIconIds)
                    {
                        composite.WrapedActivators.Add(new AnticipateIconActivator(icon, MachineEnvironment, AnticipationAnimation));
                    }
                }
            }
        }
    }
}
