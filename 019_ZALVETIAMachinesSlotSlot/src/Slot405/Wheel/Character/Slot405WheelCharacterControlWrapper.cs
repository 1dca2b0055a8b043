/*
 * Behaves like the Slot369 wheel character wrapper except for the anticipation state name, which
 * is overridden to the Slot405 value.
 */
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Character;

namespace ZALVETIA.Machines.Slot.Slot.Slot405.Wheel.Character
{
    public class Slot405WheelCharacterControlWrapper : Slot369WheelCharacterControlWrapper
    {
        protected override string AnticipationState => "anticipation1";
        
        public Slot405WheelCharacterControlWrapper(ISlotSceneProvider sceneProvider) : base(sceneProvider)
        {
        }
    }
}
